/*
 * Shows the title, description, costs and icon of one ability for the ability shop, and raises
 * onAbilitySelect with the previewed ability. Each panel registers itself in Start, so the static
 * PreviewAbility can rebind it from anywhere. FixedUpdate binds once, as soon as
 * AbilityLoadoutManager.Instance exists, using the default ability type until a preview is
 * requested.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Is used for ability preview and selection from GUI ability shop.
/// </summary>
public class GUIPreviewController : MonoBehaviour {
    /// <summary>
    /// The last panel whose Start ran; PreviewAbility needs this to be set.
    /// </summary>
    private static GUIPreviewController instance;

    public Text title;
    public Text description;
    public Text brocoinsCost;
    public Text rankConst;
    public Text manaCost;
    public Image abilityIcon;

    public AbilitiSelectEvent onAbilitySelect;

    private BaseAbility.AbilityTypes abilityType;
    private bool loaded;

    void Start() {
        instance = this;
    }

    /// <summary>
    /// Every UI field is optional; any that are null are skipped.
    /// </summary>
    private void BindData() {
        if (this.title != null) {
            this.title.text = AbilityLoadoutManager.Instance[abilityType].abilityTitle;
        }

        if (this.description != null) {
            this.description.text = AbilityLoadoutManager.Instance[abilityType].abilityDescription;
        }

        if (this.brocoinsCost != null) {
            // A cost of zero or less hides the cost label.
            if (AbilityLoadoutManager.Instance[abilityType].brocoinCost <= 0) {
                this.brocoinsCost.gameObject.SetActive(false);
            }
            else {
                this.brocoinsCost.text = AbilityLoadoutManager.Instance[abilityType].brocoinCost.ToString();
                this.brocoinsCost.gameObject.SetActive(true);
            }
        }

        if (this.rankConst != null) {
            // Rank text is written only when the required rank is below 20; otherwise the label
            // keeps whatever text it had.
            if (AbilityLoadoutManager.Instance[abilityType].rankReuired < 20) {
                this.rankConst.text = "Rank " + AbilityLoadoutManager.Instance[abilityType].rankReuired.ToString();
            }
        }

        if (this.manaCost != null) {
            this.manaCost.text = AbilityLoadoutManager.Instance[abilityType].manaCost.ToString();
        }

        if (this.abilityIcon != null) {
            this.abilityIcon.sprite = AbilityLoadoutManager.Instance[abilityType].abilityIcon;
        }
    }

    #region UNITY_METHODS

    void FixedUpdate () {
        if (!loaded && AbilityLoadoutManager.Instance != null) {
            BindData();
            loaded = true;
        }
    }

    public static void PreviewAbility(BaseAbility.AbilityTypes type) {
        instance.abilityType = type;
        instance.BindData();
    }

    public void SelectPreviewedAbility() {
        // Passes the type that was last bound.
        onAbilitySelect.Invoke(this.abilityType);
    }
    #endregion

}

[Serializable]
public class AbilitiSelectEvent : UnityEngine.Events.UnityEvent<BaseAbility.AbilityTypes> { }
