/*
 * Shows one pick or ban turn as a mode label, one icon per player slot, arrows and a countdown.
 * Initialize binds a PickBanTurn and resets the widgets to an idle look. SetSpellIcon turns the
 * turn's per-player value into a hidden icon, a placeholder or an ability icon, and
 * ReloadSpellIcon and SetIconForPlayer use it or a direct sprite to update one slot later.
 * FixedUpdate polls the turn on each physics step and switches between the active and idle looks.
 * It uses the timer object's active state to tell which look is showing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIPickBanTurnController : MonoBehaviour {

    [SerializeField]
    private Sprite unselectedSprite;
    [SerializeField]
    private Color unselectedColor;
    [SerializeField]
    private Color unselectedTextColor;

    [SerializeField]
    private Image spellIconLeft;
    [SerializeField]
    private Image spellIconRight;
    [SerializeField]
    private Animation arrowLeft;
    [SerializeField]
    private Animation arrowRight;
    [SerializeField]
    private Text turnModeText;
    [SerializeField]
    private Text timerText;

    /// <summary>
    /// Null until Initialize runs; FixedUpdate does nothing while it is null.
    /// </summary>
    private PickBanTurn turn;

    #region UNITY_METHODS

    void Start () {
        
    }

    #endregion

    #region PUBLIC_METHODS


    public void Initialize(PickBanTurn turn) {
        this.turn = turn;
        this.turnModeText.text = (turn.Type == PickBanTurn.TurnType.Ban) ? "Ban" : "Pick";
        this.turnModeText.color = unselectedTextColor;
        // The timer starts hidden, so the first FixedUpdate that sees an active turn switches on
        // the active look.
        this.timerText.gameObject.SetActive(false);

        arrowLeft.gameObject.SetActive(false);
        // Rewind returns the arrow animations to their first frame before they are hidden.
        arrowLeft.Rewind();
        arrowRight.gameObject.SetActive(false);
        arrowRight.Rewind();

        // Slot 0 is drawn on the left icon and slot 1 on the right.
        SetSpellIcon(spellIconLeft, GameManager.PlayerSlots[0]);
        SetSpellIcon(spellIconRight, GameManager.PlayerSlots[1]);
    }

    private void SetSpellIcon(Image spellIcon, string playerId) {
        // The value is either one of the two sentinel constants or an ability type cast to int.
        int playerValue = turn.GetPlayerValue(playerId);
        // A player with no value for this turn gets no icon at all; the early return leaves the
        // object inactive.
        if (playerValue == PickBanTurn.PLAYERVALUE_UNAVAILABLE) {
            spellIcon.gameObject.SetActive(false);
            return;
        }

        if (playerValue == PickBanTurn.PLAYERVALUE_NOTSELECTED) {
            spellIcon.sprite = unselectedSprite;
            spellIcon.color = unselectedColor;
        }
        else {
            // Any other value is read as a BaseAbility.AbilityTypes and its icon is looked up in
            // the loadout manager.
            spellIcon.sprite = AbilityLoadoutManager.Instance[(BaseAbility.AbilityTypes)playerValue].abilityIcon;
            spellIcon.color = Color.white;
        }

        spellIcon.gameObject.SetActive(true);
    }

    public void ReloadSpellIcon(string playerId) {
        // Both checks run independently, so an id in both slots reloads both icons and an id in
        // neither slot changes nothing.
        if (GameManager.PlayerSlots[0] == playerId) {
            SetSpellIcon(spellIconLeft, GameManager.PlayerSlots[0]);
        }

        if (GameManager.PlayerSlots[1] == playerId) {
            SetSpellIcon(spellIconRight, GameManager.PlayerSlots[1]);
        }
    }

    public void SetIconForPlayer(string playerId, BaseAbility.AbilityTypes type) {
        // Any id other than slot 0's lands on the right icon. Unlike SetSpellIcon, this neither
        // reads the turn nor activates the icon object.
        Image iconTarget = GameManager.PlayerSlots[0] == playerId ? spellIconLeft : spellIconRight;
        iconTarget.sprite = AbilityLoadoutManager.Instance[type].abilityIcon;
        iconTarget.color = Color.white;
        
    }
    #endregion

    private void FixedUpdate() {
        if (turn != null) {
            // The active look shows while this turn runs and the whole pick/ban has not finished.
            if (turn.IsActive && !PickBanManager.IsFinished()) {
                // The "0" format prints the remaining time with no decimals.
                this.timerText.text = turn.RemainingTurnTime.ToString("0");
                // The switch to the active look happens once per change; on later steps only the
                // timer text is written.
                if (!this.timerText.gameObject.activeSelf) {
                    this.turnModeText.color = Color.white;
                    timerText.gameObject.SetActive(true);

                    // Arrows appear only beside icons that are shown, so a slot hidden as
                    // unavailable gets no arrow.
                    if (spellIconLeft.gameObject.activeSelf) {
                        arrowLeft.gameObject.SetActive(true);
                    }

                    if (spellIconRight.gameObject.activeSelf) {
                        arrowRight.gameObject.SetActive(true);
                    }
                }
            }
            else {
                // The idle look is restored only once, while the timer is still visible from an
                // active phase.
                if (this.timerText.gameObject.activeSelf) {
                    this.turnModeText.color = unselectedTextColor;

                    this.timerText.gameObject.SetActive(false);
                    arrowLeft.gameObject.SetActive(false);
                    arrowRight.gameObject.SetActive(false);
                }
            }
        }
    }
}
