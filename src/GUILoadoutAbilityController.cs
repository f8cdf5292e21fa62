/*
 * Holds the two abilities being chosen on the loadout screen in static fields and shows their
 * icons and mana costs. LoadAbilities reads the pair for the current mode from user data, using
 * training or versus slots per GUILoadoutController.isTrainingLoadout. SelectAbility moves a new
 * pick into slot 1 and the old slot 1 into slot 2. SaveAbilities writes the pair back to user
 * data, mirrors it into GUILoadoutController and saves the user.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUILoadoutAbilityController : MonoBehaviour
{
    public Image abilityIcon1;
    public Text manaCost1;

    public Image abilityIcon2;
    public Text manaCost2;

 
    public static BaseAbility.AbilityTypes selectedAbility1;
    public static BaseAbility.AbilityTypes selectedAbility2;
    /// <summary>
    /// Set in Start, so it refers to the most recently started instance.
    /// </summary>
    public static GUILoadoutAbilityController Instance { get; private set; }

    void Start()
    {
        Instance = this;
    }

    /// <summary>
    /// Example: slots (A, B), selecting C gives (C, A); selecting B gives (B, A); selecting A again
    /// changes nothing.
    /// </summary>
    public void SelectAbility(BaseAbility.AbilityTypes type)
    {
        if (selectedAbility1 != type)
        {
            selectedAbility2 = selectedAbility1;
            selectedAbility1 = type;

            BindData();
        }
    }

    /// <summary>
    /// Looks up each chosen type in AbilityLoadoutManager for its icon and mana cost.
    /// </summary>
    private void BindData()
    {
        abilityIcon1.sprite = AbilityLoadoutManager.Instance[selectedAbility1].abilityIcon;
        abilityIcon2.sprite = AbilityLoadoutManager.Instance[selectedAbility2].abilityIcon;
        manaCost1.text = AbilityLoadoutManager.Instance[selectedAbility1].manaCost.ToString();
        manaCost2.text = AbilityLoadoutManager.Instance[selectedAbility2].manaCost.ToString();
    }

    public void LoadAbilities()
    {
        if (GUILoadoutController.isTrainingLoadout)
        {
            selectedAbility1 = LoggedUser.Current.UserData.TrainingAbility1;
            selectedAbility2 = LoggedUser.Current.UserData.TrainingAbility2;
        }
        else
        {
            selectedAbility1 = LoggedUser.Current.UserData.VsAbility1;
            selectedAbility2 = LoggedUser.Current.UserData.VsAbility2;
        }

        BindData();
    }

    public void SaveAbilities()
    {
        if (GUILoadoutController.isTrainingLoadout)
        {
            LoggedUser.Current.UserData.TrainingAbility1 = selectedAbility1;
            LoggedUser.Current.UserData.TrainingAbility2 = selectedAbility2;
        }
        else
        {
            LoggedUser.Current.UserData.VsAbility1 = selectedAbility1;
            LoggedUser.Current.UserData.VsAbility2 = selectedAbility2;
        }

        GUILoadoutController.selectedAbility1 = selectedAbility1;
        GUILoadoutController.selectedAbility2 = selectedAbility2;

        LoggedUser.Current.SaveUser();
    }
}
