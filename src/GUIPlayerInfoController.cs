/*
 * Drives one player's in-game HUD: name, win counter, two ability buttons with cooldown and mana
 * cost, and a mana bar. FixedUpdate reads the player at playerIndex from GameManager.AllPlayers
 * while a game is in progress. It writes each value into the UI only where it differs.
 * forceRefresh is true at start and whenever no game or player is available, so the next update
 * rewrites the name, win counter and both ability icons. Otherwise icons are redrawn only when the
 * selected ability type changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GUIPlayerInfoController : MonoBehaviour {
    private const string DISTANCETEXT = "{0:0.0} <color=#D91E18FF>m</color>";

    private bool forceRefresh;

    /// <summary>
    /// Last ability types drawn; they are compared on each step so icons and mana costs are set
    /// only on a change.
    /// </summary>
    private BaseAbility.AbilityTypes showedAblity1;
    private BaseAbility.AbilityTypes showedAblity2;

    [SerializeField]
    private Button abilityButton1;
    [SerializeField]
    private Image abilityButtonImage1;
    [SerializeField]
    private Image abilityCooldownOverlay1;
    [SerializeField]
    private Text abilityCooldownValue1;
    [SerializeField]
    private Text abilityManacostValue1;
    [SerializeField]
    private Button abilityButton2;
    [SerializeField]
    private Image abilityButtonImage2;
    [SerializeField]
    private Image abilityCooldownOverlay2;
    [SerializeField]
    private Text abilityCooldownValue2;
    [SerializeField]
    private Text abilityManacostValue2;
    /// <summary>
    /// Index into GameManager.AllPlayers chosen per panel in the inspector.
    /// </summary>
    [SerializeField]
    private int playerIndex;
    [SerializeField]
    private Image manaBarFill;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private GUIWinCounter winCounter;

    void Start () {
        this.forceRefresh = true;
    }

    void FixedUpdate () {
        // Any other game state, or an empty player slot, falls to the else branch and arms
        // forceRefresh.
        if (GameManager.GameState == GameManager.PlayerGameState.GameInProggress && GameManager.AllPlayers[playerIndex] != null) {
            Player player = GameManager.AllPlayers[playerIndex];

            if (forceRefresh) {
                nameText.text = player.PlayerName;
                winCounter.SetCounter(GameManager.GetPlayerWinCount(player.PlayerId));
                winCounter.SetCounterColor(GameManager.GetPlayerColor(player.PlayerId));
            }

            // Cooldown text is updated only while its Text component is enabled; a cooldown of
            // zero shows as blank, otherwise the value is printed with no decimals.
            if (this.abilityCooldownValue1.enabled) {
                if (player.Abilities.SelectedAbility1.CooldownValue == 0) {
                    this.abilityCooldownValue1.text = string.Empty;
                }
                else {
                    this.abilityCooldownValue1.text = player.Abilities.SelectedAbility1.CooldownValue.ToString("0");
                }
            }

            if (this.abilityCooldownOverlay1.fillAmount != player.Abilities.SelectedAbility1.CooldownProgress) {
                this.abilityCooldownOverlay1.fillAmount = player.Abilities.SelectedAbility1.CooldownProgress;
            }

            // The button can be clicked only while current mana covers the ability's cost; exactly
            // equal mana counts as enough.
            bool active = player.Abilities.SelectedAbility1.manaCost <= player.mana;
            if (this.abilityButton1.interactable != active) {
                this.abilityButton1.interactable = active;
            }

            if (this.abilityCooldownValue2.enabled) {
                if (player.Abilities.SelectedAbility2.CooldownValue == 0) {
                    this.abilityCooldownValue2.text = string.Empty;
                }
                else {
                    this.abilityCooldownValue2.text = player.Abilities.SelectedAbility2.CooldownValue.ToString("0");
                }
            }

            if (this.abilityCooldownOverlay2.fillAmount != player.Abilities.SelectedAbility2.CooldownProgress) {
                this.abilityCooldownOverlay2.fillAmount = player.Abilities.SelectedAbility2.CooldownProgress;
            }

            active = player.Abilities.SelectedAbility2.manaCost <= player.mana;
            if (this.abilityButton2.interactable != active) {
                this.abilityButton2.interactable = active;
            }

            // The fill fraction is mana divided by maxMana.
            if (manaBarFill.fillAmount != player.mana / player.maxMana) {
                manaBarFill.fillAmount = player.mana / player.maxMana;
            }

            // Runs before forceRefresh is cleared, so a forced refresh also redraws both icons and
            // mana costs.
            RefreshAbilityIcons();

            forceRefresh = false;
        }
        else {
            forceRefresh = true;
        }
    }

    /// <summary>
    /// Unlike FixedUpdate it does not check the game state and only needs the player slot to be
    /// filled.
    /// </summary>
    public void RefreshAbilityIcons() {
        if (GameManager.AllPlayers[playerIndex] != null) {
            Player player = GameManager.AllPlayers[playerIndex];

            if (forceRefresh || this.showedAblity1 != player.Abilities.SelectedAbility1.abilityType) {
                showedAblity1 = player.Abilities.SelectedAbility1.abilityType;
                this.abilityButtonImage1.sprite = player.Abilities.SelectedAbility1.abilityIcon;
                this.abilityManacostValue1.text = player.Abilities.SelectedAbility1.manaCost.ToString();
            }

            if (forceRefresh || this.showedAblity2 != player.Abilities.SelectedAbility2.abilityType) {
                showedAblity2 = player.Abilities.SelectedAbility2.abilityType;
                this.abilityButtonImage2.sprite = player.Abilities.SelectedAbility2.abilityIcon;
                this.abilityManacostValue2.text = player.Abilities.SelectedAbility2.manaCost.ToString();
            }
        }
    }
}
