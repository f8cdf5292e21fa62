/*
 * Radial chat menu: ShowChatwheel opens it with a phrase for each option, SelectChatwheelOption
 * maps the drag from the press point to an option by angle while moving an indicator, and
 * HideChatwheel raises onSelect with the chosen index, if any, before closing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class GUIChatwheelButton : MonoBehaviour
{
    [SerializeField]
    private float selectIndicatorTravel;
    [SerializeField]
    private float selectTreshold;
    [SerializeField]
    private RectTransform chatwheelIndicator;
	[SerializeField]
	private GUIChatwheelOption[] options;
    [SerializeField]
    private Animator chatwheelAnimator;

    private int selectedOptionIndex;
    /// <summary>
    /// Half of one option's sector, so option 0 is centered on straight up.
    /// </summary>
    private float startAngleOffset = 0;
    public ChatWheelSelectEvent onSelect;

	// Use this for initialization
	private void Start ()
	{
        startAngleOffset = 360f / options.Length / 2f;
	}
	
	// Update is called once per frame
	private void Update ()
	{
		
	}

	public void ShowChatwheel()
	{
        gameObject.SetActive(true);
        chatwheelAnimator.Play("ChatWheelShow");
        chatwheelIndicator.anchoredPosition = Vector3.zero;

        for (int i = 0; i < options.Length; i++)
        {
            options[i].SetText(GameManager.ChatPhrases.GetPhrase(i));
        }
        selectedOptionIndex = -1;
	}

    public void HideChatwheel()
    {
        if (selectedOptionIndex > -1)
        {
            onSelect.Invoke(selectedOptionIndex);
        }
        gameObject.SetActive(false);
    }

    public void SelectChatwheelOption(BaseEventData eventData)
    {
        PointerEventData currentEvent = (PointerEventData)eventData;
        Vector2 dragOffset = currentEvent.position - currentEvent.pressPosition;
        float distance = dragOffset.magnitude;

        if (distance > selectIndicatorTravel)
        {
            // Only the indicator is clamped to selectIndicatorTravel; distance keeps the full drag
            // length for the threshold test below.
            dragOffset = dragOffset.normalized * selectIndicatorTravel;
        }

        chatwheelIndicator.anchoredPosition = dragOffset;
        
        // Drags inside selectTreshold clear the selection, so letting go near the center sends
        // nothing.
        if (distance > selectTreshold)
        {
            float angle = 360f / options.Length;
            float wheelAngle = Vector2.Angle(Vector2.up, dragOffset);

            // Vector2.Angle gives 0 to 180, so drags to the left are mirrored into 180 to 360 and
            // the angle runs clockwise from up; left drags within half a sector of up are kept
            // small so they land in option 0.
            if (Vector2.Dot(Vector2.right, dragOffset) < 0 && wheelAngle > startAngleOffset)
            {
                wheelAngle =  360 - wheelAngle;
            }
            Debug.Log(wheelAngle);
            // With 4 options the sector is 90 and the offset 45: a drag right gives (90+45)/90 =
            // 1, and a drag 60 degrees left of up becomes 300, giving (300+45)/90 = 3.
            int optionIndex = (int)((wheelAngle + startAngleOffset) / angle);

            if(optionIndex != selectedOptionIndex)
            {
                Debug.Log(selectedOptionIndex);
                if (selectedOptionIndex > -1)
                {
                    options[selectedOptionIndex].UnSelect();
                }
                options[optionIndex].Select();
                selectedOptionIndex = optionIndex;
            }
        }
        else
        {
            if (selectedOptionIndex > -1)
            {
                options[selectedOptionIndex].UnSelect();
            }
            selectedOptionIndex = -1;
        }
    }
}

/// <summary>
/// Serializable so the index event can be wired up in the Inspector.
/// </summary>
[System.Serializable]
public class ChatWheelSelectEvent : UnityEvent<int> { }
