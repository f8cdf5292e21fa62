/*
 * Fills the checkpoint list from the user's rank path and scrolls to the range of newly reached
 * checkpoints. If new checkpoints were reached, their brocoin and item rewards are shown in a
 * preview dialog, and the list is refreshed only when that dialog calls back. With nothing to
 * preview, the list refreshes at once. Refreshing is what makes checkpoint items play their
 * "reached" animation, so deferring it lets the animation follow the preview. DismissReached hands
 * clearing of the new flag to the rank path.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUIRankPathController : MonoBehaviour
{
    [SerializeField]
    private GUIRankPathCheckpointListController checkpointList;

    [SerializeField]
    private ScrollRect scroller;

    private List<PreviewItem> previewRewards = new List<PreviewItem>();

    private void Start()
    {
        
    }

    private void Update()
    {
    
    }


    public void InitializeRankPath()
    {
        this.checkpointList.InitializeList(LoggedUser.Current.UserData.RankPath.Items);

        if (LoggedUser.Current.UserData.RankPath.Items.Count > 0) 
        {
            // Centres on the midpoint of the old and new reached counts: Last 2, New 4, Count 10
            // gives (2 + 1) / 10 * 2 - 0.5 = 0.1.
            this.scroller.horizontalNormalizedPosition = (LoggedUser.Current.UserData.RankPath.LastReachedCheckpointCount + (LoggedUser.Current.UserData.RankPath.NewReachedCheckpointCount - LoggedUser.Current.UserData.RankPath.LastReachedCheckpointCount) / 2f)  / LoggedUser.Current.UserData.RankPath.Items.Count * 2f - 0.5f;
        }

        if (LoggedUser.Current.UserData.RankPath.NewCheckpointsReached) 
        {
            this.previewRewards.Clear();
            // Visits indices Last to New - 1, the checkpoints reached since the previous view;
            // None and Ability rewards add no preview.
            for (int i = LoggedUser.Current.UserData.RankPath.LastReachedCheckpointCount; i < LoggedUser.Current.UserData.RankPath.NewReachedCheckpointCount; i++) 
            {
                var item = LoggedUser.Current.UserData.RankPath.Items[i];
                switch (item.RewardType)
                {
                    case RankPath.RankPathCheckpointRewardType.None:
                        break;
                    case RankPath.RankPathCheckpointRewardType.Brocoins:
                        this.previewRewards.Add(new BrocoinsPreviewItem(item.RewardBrocoins));
                        break;
                    case RankPath.RankPathCheckpointRewardType.Item:
                        this.previewRewards.Add(new WearablePreviewItem(item.RewardItem));
                        break;
                    case RankPath.RankPathCheckpointRewardType.Ability:
                        break;
                    default:
                        break;
                }
            }

            if (this.previewRewards.Count > 0) 
            {
                GuiGameController.ShowNewItemPreviewDialog(this.previewRewards.ToArray(), delegate()
                {
                    this.checkpointList.RefreshList();
                }, 0.5f);
            }
            else 
            {
                this.checkpointList.RefreshList();    
            }
        }
        else 
        {
            this.checkpointList.RefreshList();
        }
    }

    public void DismissReached()
    {
        LoggedUser.Current.UserData.RankPath.DismissNewFlag();
    }
}
