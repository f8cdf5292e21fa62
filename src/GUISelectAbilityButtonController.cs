/*
 * Drives one ability button for the ability type set in abilityTypeButton. FixedUpdate binds the
 * title, mana cost and icon from AbilityLoadoutManager once its Instance exists. In legacy mode it
 * keeps the selected icon in step with GUILoadoutController; otherwise it keeps that icon hidden.
 * PreviewAbility either previews and selects the ability through the legacy controllers or raises
 * onAbilitySelection. BanAbility disables the button and shows the ban image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Serializable so the event, with its ability type argument, can be wired in the inspector.
/// </summary>
[System.Serializable]
public class AbilitySelectionUnityEvent: UnityEvent<BaseAbility.AbilityTypes> 
{

}

public class GUISelectAbilityButtonController : MonoBehaviour
{
    public Text title;
    public Text manaCost;
    public Image abilityIcon;
    public Image selectedIcon;
    public Image banImage;

    public BaseAbility.AbilityTypes abilityTypeButton;
    public bool useLegacy;

    public Button abilityButton;

    [SerializeField]
    public AbilitySelectionUnityEvent onAbilitySelection;

    /// <summary>
    /// Set once BindData has run, so the labels are bound only a single time.
    /// </summary>
    bool loaded = false;

    private void BindData()
    {
        if (this.title != null)
            this.title.text = AbilityLoadoutManager.Instance[this.abilityTypeButton].abilityTitle;    

        if (this.manaCost != null)
            this.manaCost.text = AbilityLoadoutManager.Instance[this.abilityTypeButton].manaCost.ToString();    
        
        if (this.abilityIcon != null)
            this.abilityIcon.sprite = AbilityLoadoutManager.Instance[this.abilityTypeButton].abilityIcon;
    }

    void FixedUpdate()
    {
        // Binding is retried each fixed step until the loadout manager exists.
        if (loaded == false && AbilityLoadoutManager.Instance != null)
        {
            BindData();
            this.loaded = true;
        }

        // SetActive is called only when the icon's state differs from the selection, not every
        // step.
        if (useLegacy && this.selectedIcon != null && this.selectedIcon.gameObject.activeSelf != GUILoadoutController.IsAbilitySelected(this.abilityTypeButton)) 
        {
            this.selectedIcon.gameObject.SetActive(GUILoadoutController.IsAbilitySelected(this.abilityTypeButton));    
        }
        else if (!useLegacy && this.selectedIcon != null && this.selectedIcon.gameObject.activeSelf)
        {
            this.selectedIcon.gameObject.SetActive(false); 
        }
    }

    public void PreviewAbility()
    {
        if (this.useLegacy)
        {
            GUIPreviewController.PreviewAbility(this.abilityTypeButton);
            GUILoadoutAbilityController.Instance.SelectAbility(abilityTypeButton);
        }
        else
        {
            this.onAbilitySelection.Invoke(this.abilityTypeButton);
        }
    }

    public void BanAbility(bool isBanned)
    {
        this.abilityButton.interactable = !isBanned;
        this.banImage.gameObject.SetActive(isBanned);
    } 
}
