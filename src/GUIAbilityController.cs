/*
 * Drives the local player's two ability buttons: cooldown text and fill, graying a button the
 * player cannot afford, swapping icon and cost when the selected ability changes, and casting from
 * clicks or the C and V keys. FixedUpdate reads everything from GameManager.MyPlayer and does its
 * work only on every third step. The Execute methods report the first reason blocking a cast, in a
 * fixed order, and cast only when none applies and the player is alive.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIAbilityController : MonoBehaviour
{
    const string NOTENOUGHMANA = "Not enough energy!";
    const string COOLDOWN = "Spell is on cooldown!";
	const string SILENCE = "You are silenced!";
	const string STUN = "You are stunned!";
	

    private static GUIAbilityController instance;
    public Button abilityButton1;
    public Image abilityButtonImage1;
    public Image abilityCooldownOverlay1;
    public Text abilityCooldownValue1;
    public Text abilityManacostValue1;
    public Button abilityButton2;
    public Image abilityButtonImage2;
    public Image abilityCooldownOverlay2;
    public Text abilityCooldownValue2;
    public Text abilityManacostValue2;

    [SerializeField]
    private Color notEnoughManaTextColor;
    [SerializeField]
    private Color cooldownTextColor;
	[SerializeField]
	private Color stunnedTextColor;
	[SerializeField]
	private Color silencedTextColor;
	[SerializeField]
    private float informationShowTime;
    /// <summary>
    /// Set in Start so the first refresh paints colors and icons whatever the cached state holds;
    /// while it is true, the checks that use it repaint on every pass.
    /// </summary>
    private bool forceRefresh = false;
    /// <summary>
    /// Cached affordability per button, so each button's color is rewritten only when affordability
    /// changes.
    /// </summary>
    private bool enabledAblity1 = false;
    private bool enabledAblity2 = false;
    /// <summary>
    /// Ability types last drawn on each button; RefreshAbilityIcons compares against them to
    /// replace icon and cost text only on a change.
    /// </summary>
    private BaseAbility.AbilityTypes showedAblity1;
    private BaseAbility.AbilityTypes showedAblity2;
    /// <summary>
    /// With maxPasses 2, two steps are skipped while currentPass counts 0, 1, 2, and the third step
    /// runs the refresh and resets it to 0.
    /// </summary>
    private int currentPass = 0;
    private int maxPasses = 2;

    void Start()
    {
        // RefreshAbilityIcons is static and works through this instance, so it must not be called
        // before this Start has run.
        instance = this;
        forceRefresh = true;
    }

    void FixedUpdate()
    {
        if (maxPasses > currentPass)
        {
            currentPass++;
            return;
        }
        currentPass = 0;

        // Nothing is updated while there is no local player.
        if (GameManager.MyPlayer != null)
        {
            if (abilityCooldownValue1.enabled)
            {
                // A zero cooldown shows empty text rather than "0"; other values are rounded to
                // whole numbers, e.g. 2.6 shows "3".
                if (GameManager.MyPlayer.Abilities.SelectedAbility1.CooldownValue == 0)
                {
                    abilityCooldownValue1.text = string.Empty;
                }
                else
                {
                    abilityCooldownValue1.text = GameManager.MyPlayer.Abilities.SelectedAbility1.CooldownValue.ToString("0");
                }
            }
            // The fill is written only when it differs, so an unchanged overlay is left untouched.
            if (abilityCooldownOverlay1.fillAmount != GameManager.MyPlayer.Abilities.SelectedAbility1.CooldownProgress)
            {
                abilityCooldownOverlay1.fillAmount = GameManager.MyPlayer.Abilities.SelectedAbility1.CooldownProgress;
            }
            bool canAffordManaCost = GameManager.MyPlayer.Abilities.SelectedAbility1.manaCost <= GameManager.MyPlayer.mana;
            if (enabledAblity1 != canAffordManaCost || forceRefresh)
            {
                enabledAblity1 = canAffordManaCost;
                // Tints with the button's own normal or disabled color while leaving it
                // interactable, so clicks still reach ExucuteAbility1, which reports the lack of
                // energy.
                abilityButton1.image.color = canAffordManaCost ? abilityButton1.colors.normalColor : abilityButton1.colors.disabledColor;
            }
            if (abilityCooldownValue2.enabled)
            {
                if (GameManager.MyPlayer.Abilities.SelectedAbility2.CooldownValue == 0)
                {
                    abilityCooldownValue2.text = string.Empty;
                }
                else
                {
                    abilityCooldownValue2.text = GameManager.MyPlayer.Abilities.SelectedAbility2.CooldownValue.ToString("0");
                }
            }
            if (abilityCooldownOverlay2.fillAmount != GameManager.MyPlayer.Abilities.SelectedAbility2.CooldownProgress)
            {
                abilityCooldownOverlay2.fillAmount = GameManager.MyPlayer.Abilities.SelectedAbility2.CooldownProgress;
            }
            canAffordManaCost = GameManager.MyPlayer.Abilities.SelectedAbility2.manaCost <= GameManager.MyPlayer.mana;
            if (enabledAblity2 != canAffordManaCost || forceRefresh)
            {
                enabledAblity2 = canAffordManaCost;
                abilityButton2.image.color = canAffordManaCost ? abilityButton2.colors.normalColor : abilityButton2.colors.disabledColor;
            }

            RefreshAbilityIcons();
        }
    }

  
    private void Update()
    {
        // The keys respect the button's interactable flag, so a non-interactable button also
        // blocks its shortcut.
        if (Input.GetKeyDown(KeyCode.C) && abilityButton1.interactable)
        {
            ExucuteAbility1();
        }
        if (Input.GetKeyDown(KeyCode.V) && abilityButton2.interactable)
        {
            ExecuteAbility2();
        }
    }

    public void ExucuteAbility1()
    {
        // The first failing check wins, e.g. a stunned player short of energy sees only the energy
        // message; a dead player with everything ready gets neither a message nor a cast.
        if (GameManager.MyPlayer.Abilities.SelectedAbility1.manaCost > GameManager.MyPlayer.mana)
        {
            GuiGameController.ShowActionInformationText(NOTENOUGHMANA, notEnoughManaTextColor, informationShowTime);
        }
        else if (GameManager.MyPlayer.Abilities.SelectedAbility1.CooldownProgress > 0)
        {
            GuiGameController.ShowActionInformationText(COOLDOWN, cooldownTextColor, informationShowTime);
        }
        else if (GameManager.MyPlayer.IsStunned)
        {
            GuiGameController.ShowActionInformationText(STUN, stunnedTextColor, informationShowTime);
        }
        else if (GameManager.MyPlayer.IsSilenced)
        {
            GuiGameController.ShowActionInformationText(SILENCE, silencedTextColor, informationShowTime);
        }
        else if (!GameManager.MyPlayer.IsDead)
        {
            GameManager.MyPlayer.ExecuteAbility1();
        }
    }

    /// <summary>
    /// Same checks in the same order as ExucuteAbility1, applied to the second slot.
    /// </summary>
    public void ExecuteAbility2()
    {
        if (GameManager.MyPlayer.Abilities.SelectedAbility2.manaCost > GameManager.MyPlayer.mana)
        {
            GuiGameController.ShowActionInformationText(NOTENOUGHMANA, notEnoughManaTextColor, informationShowTime);
        }
        else if (GameManager.MyPlayer.Abilities.SelectedAbility2.CooldownProgress > 0)
        {
            GuiGameController.ShowActionInformationText(COOLDOWN, cooldownTextColor, informationShowTime);
        }
        else if (GameManager.MyPlayer.IsStunned)
        {
            GuiGameController.ShowActionInformationText(STUN, stunnedTextColor, informationShowTime);
        }
        else if (GameManager.MyPlayer.IsSilenced)
        {
            GuiGameController.ShowActionInformationText(SILENCE, silencedTextColor, informationShowTime);
        }
        else if (!GameManager.MyPlayer.IsDead)
        {
            GameManager.MyPlayer.ExecuteAbility2();
        }
    }


    /// <summary>
    /// Static so other code can make the buttons follow a loadout change; a changed ability type,
    /// or forceRefresh, replaces the sprite and the mana cost text.
    /// </summary>
    public static void RefreshAbilityIcons() 
    {
        if (instance.forceRefresh || instance.showedAblity1 != GameManager.MyPlayer.Abilities.SelectedAbility1.abilityType)
        {
            instance.showedAblity1 = GameManager.MyPlayer.Abilities.SelectedAbility1.abilityType;
            instance.abilityButtonImage1.sprite = GameManager.MyPlayer.Abilities.SelectedAbility1.abilityIcon;
            instance.abilityManacostValue1.text = GameManager.MyPlayer.Abilities.SelectedAbility1.manaCost.ToString();
        }
        if (instance.forceRefresh || instance.showedAblity2 != GameManager.MyPlayer.Abilities.SelectedAbility2.abilityType)
        {
            instance.showedAblity2 = GameManager.MyPlayer.Abilities.SelectedAbility2.abilityType;
            instance.abilityButtonImage2.sprite = GameManager.MyPlayer.Abilities.SelectedAbility2.abilityIcon;
            instance.abilityManacostValue2.text = GameManager.MyPlayer.Abilities.SelectedAbility2.manaCost.ToString();
        }
    }

}
