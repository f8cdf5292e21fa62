/*
 * Shows one rank path checkpoint as a list item. OnInitializeItem stores the checkpoint and resets
 * the fills, glow and animator. It then writes the rank label and picks a width from sizes and one
 * visible reward panel by reward type. OnEnable replays an "initialize" animation for checkpoints
 * reached before the latest update, staggered by index. OnRefreshItem plays "reached" for
 * checkpoints reached since then. Both go through PlayAnimationRutine, and OnEnable reads the
 * checkpointItem that OnInitializeItem stored.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GUIRankPathCheckpointController : GUIGroupListItemController<RankPath.Checkpoint>
{
    [SerializeField]
    private Animator checkpointAnimator;

    [SerializeField]
    private LayoutElement checkpointLayoutElemet;

    /// <summary>
    /// Preferred widths indexed 0 to 2, used as wide, middle and narrow; the switch in
    /// OnInitializeItem reads all three indices, so the array needs at least three entries.
    /// </summary>
    [SerializeField]
    private float[] sizes;

    [SerializeField]
    private Color nonReachedColor;

    [SerializeField]
    private Color reachedColor;

    [SerializeField]
    private Text rankText;

    [SerializeField]
    private Image glow;

    [SerializeField]
    private Image leftLineFill;

    [SerializeField]
    private Image hexagonFill;

    [SerializeField]
    private Image rightLineFill;

    [SerializeField]
    private GameObject brocoinsContainer;

    [SerializeField]
    private GameObject itemContainer;

    [SerializeField]
    private GameObject abilityContainer;

    [SerializeField]
    private Text brocoinsText;

    [SerializeField]
    private Image itemIcon;

    [SerializeField]
    private Text itemText;

    [SerializeField]
    private Image abilityIcon;

    [SerializeField]
    private Text abilityText;

    private RankPath.Checkpoint checkpointItem;

    private void Start()
    {
        
    }

    private void Update()
    {
    
    }

    private void OnEnable()
    {
        // True only for checkpoints already reached before this update, whose index is below
        // LastReachedCheckpointCount.
        if (checkpointItem.Reached && 
            LoggedUser.Current.UserData.RankPath.LastReachedCheckpointCount - 1 >= checkpointItem.Index) 
        {
            // With LastReachedCheckpointCount 4, delayPerIndex is 0.25, so index 3 waits 0.75 s
            // and every replay runs at speed 4; the whole row finishes in about one second
            // whatever its length.
            var delayPerIndex = 1f / LoggedUser.Current.UserData.RankPath.LastReachedCheckpointCount;
            StartCoroutine(PlayAnimationRutine("initialize", checkpointItem.Index * delayPerIndex, LoggedUser.Current.UserData.RankPath.LastReachedCheckpointCount));
        }
    }

    protected override void OnInitializeItem(RankPath.Checkpoint item)
    {
        this.checkpointItem = item;

        // The animator stays off so the zeroed fills and hidden glow remain until
        // PlayAnimationRutine enables it.
        this.checkpointAnimator.enabled = false;
        this.leftLineFill.fillAmount = 0;
        this.hexagonFill.fillAmount = 0;
        this.rightLineFill.fillAmount = 0;
        this.glow.gameObject.SetActive(false);

        this.rankText.text = GUIRankController.CalculateRank(item.RequiredRank).ToString();
        this.rankText.color = nonReachedColor;
        this.rankText.transform.localScale = Vector3.one;

        // All reward panels are hidden first; the switch below turns on at most one of them.
        this.brocoinsContainer.SetActive(false);
        this.itemContainer.SetActive(false);
        this.abilityContainer.SetActive(false);

        switch (item.RewardType)
        {
            case RankPath.RankPathCheckpointRewardType.None:
                // With no reward, the first checkpoint gets the wide size and every other one the
                // narrow size.
                if (item.Index == 0) 
                {
                    this.checkpointLayoutElemet.preferredWidth = this.sizes[0];
                }
                else
                {
                    this.checkpointLayoutElemet.preferredWidth = this.sizes[2];
                }
                break;
            case RankPath.RankPathCheckpointRewardType.Brocoins:
                // Strict comparisons: 600 uses sizes[0], 300 uses sizes[1], and exactly 250 or 500
                // falls to the next lower size.
                if (item.RewardBrocoins > 500) {
                    this.checkpointLayoutElemet.preferredWidth = this.sizes[0];
                } else if (item.RewardBrocoins > 250) {
                    this.checkpointLayoutElemet.preferredWidth = this.sizes[1];
                } else {
                    this.checkpointLayoutElemet.preferredWidth = this.sizes[2];
                }

                this.brocoinsText.text = item.RewardBrocoins.ToString();
                this.brocoinsContainer.SetActive(true);
                break;
            case RankPath.RankPathCheckpointRewardType.Item:
                this.checkpointLayoutElemet.preferredWidth = this.sizes[0];
                var itemDescriptor = ItemDescriptorManager.GetItemDescriptor(item.RewardItem);
                this.itemIcon.sprite = itemDescriptor.Icon;
                this.itemText.text = itemDescriptor.ItemName;
                this.itemContainer.SetActive(true);
                break;
            // Ability rewards set no width and show no panel, so preferredWidth keeps its current
            // value.
            case RankPath.RankPathCheckpointRewardType.Ability:
                break;
            default:
                break;
        }
    }

    protected override void OnRefreshItem(RankPath.Checkpoint item)
    {
        // Reached checkpoints at or past LastReachedCheckpointCount are the newly reached ones.
        if (item.Reached && 
            LoggedUser.Current.UserData.RankPath.LastReachedCheckpointCount - 1 < item.Index) 
        {
            // With LastReachedCheckpointCount 3, index 3 waits 1.2 s and index 4 waits 2.2 s, so
            // new checkpoints light up one second apart at normal speed.
            StartCoroutine(PlayAnimationRutine("reached", item.Index - LoggedUser.Current.UserData.RankPath.LastReachedCheckpointCount + 1.2f, 1f));
        }
    }

    /// <summary>
    /// Waits, then sets the speed and starts the named state from normalized time 0 on the default
    /// layer; the animator is enabled only after the state is chosen.
    /// </summary>
    private IEnumerator PlayAnimationRutine(string animation, float delay, float speed)
    {
        yield return new WaitForSeconds(delay);
        this.checkpointAnimator.speed = speed;
        this.checkpointAnimator.Play(animation, -1, 0f);
        this.checkpointAnimator.enabled = true;
    }
}
