/*
 * Shows the logged user's rank and progress as a rank number plus a row of win indicators.
 * rankLadder maps each rank index to a displayed rank number. Ladder positions that share a
 * displayed number form one group of indicators, and positions below currentRank in that group
 * count as filled. When autoUpdate is on, FixedUpdate redraws whenever the user's rank changes.
 * AddRank and RemoveRank step currentRank by one and play the change in stages one second apart.
 * Start copies the ladder to a static field so CalculateRank can map ranks without an instance.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Controles ranking system for showing user current rank and it's progress.
/// </summary>
public class GUIRankController : MonoBehaviour {

    public Text rankText;
    private Animation rankedTextAnimation;

    private GUIWinIndicator[] winIndicators;

    public int rankWinIndicatorsCount;
    public int rankActiveWinIndicatorsCount;
    public int rankCalculated;
    public int currentRank;

    public bool autoUpdate;

    public Image rankPathProgressIndicator;

    /// <summary>
    /// Starts at -1, so a first rank of 0 or more triggers a draw.
    /// </summary>
    private int showedRank = -1;

    /// <summary>
    /// Static copy set in Start; CalculateRank needs some instance's Start to have run first.
    /// </summary>
    private static int[] referenceRankLadder;

    public static int lastCalculatedRank;

    public int[] rankLadder;

    #region UNITY_METHODS
    void Start() {
        // If several instances exist, the ladder of the last one started is used.
        referenceRankLadder = this.rankLadder;
        this.rankedTextAnimation = rankText.GetComponent<Animation>();
    }

    void FixedUpdate() {
        if (LoggedUser.Current != null && LoggedUser.Current.IsLogged && autoUpdate) {
            this.currentRank = LoggedUser.Current.UserData.PlayerRank;

            if (currentRank != showedRank) {
                this.UpdateRankIndicators();
            }

            // The progress indicator is shown while NewCheckpointsReached is true and hidden once
            // it is false.
            if (LoggedUser.Current.UserData.RankPath.NewCheckpointsReached && !rankPathProgressIndicator.gameObject.activeSelf) {
                rankPathProgressIndicator.gameObject.SetActive(true);
            }
            else if (!LoggedUser.Current.UserData.RankPath.NewCheckpointsReached) {
                rankPathProgressIndicator.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    #region ANIMATION
    /// <summary>
    /// Updates rank indicators based on user's rank.
    /// </summary>
    private void UpdateRankIndicators() {
        // This local holds the displayed number and shadows the field, which tracks the rank index
        // last drawn.
        int showedRank = 0;
        int indicatorsCount = 0;
        int activeIndicatorsCount = 0;

        this.showedRank = currentRank;

        if (winIndicators == null) {
            winIndicators = this.GetComponentsInChildren<GUIWinIndicator>(true);
        }

        // Ranks past the end of the ladder display its last entry; an empty ladder displays 0.
        if (currentRank >= rankLadder.Length) {
            if (rankLadder.Length > 0) {
                showedRank = rankLadder[rankLadder.Length - 1];
            }
        }
        else {
            showedRank = this.rankLadder[currentRank];
        }

        // Example: ladder [1,1,1,2,2] with currentRank 4 displays 2, with indicatorsCount 2
        // (indices 3 and 4) and activeIndicatorsCount 1 (index 3 only, since 4 is not below 4).
        for (int i = 0; i < rankLadder.Length; i++) {
            if (showedRank == rankLadder[i]) {
                indicatorsCount++;
                //if rank is set just take the static ranks and the current rank
                if (i < (currentRank)) {
                    activeIndicatorsCount++;
                }
            }
        }

        // Animations play only when the displayed number changes.
        if (rankText.text != showedRank.ToString()) {
            if (rankedTextAnimation != null) {
                rankedTextAnimation.Play();
            }
            for (int i = 0; i < winIndicators.Length; i++) {
                winIndicators[i].indicatorShowAnimation.Play();
            }
        }

        rankText.text = showedRank.ToString();
        // The first calculation uses the active count. Later rank changes start the new rank empty
        // when moving up and full when moving down, for the step animations.
        if (this.rankCalculated != showedRank) {
            this.rankWinIndicatorsCount = indicatorsCount;
            if (this.rankCalculated == 0) {
                this.rankActiveWinIndicatorsCount = activeIndicatorsCount;
            }
            else {
                this.rankActiveWinIndicatorsCount = this.rankCalculated < showedRank ? 0 : indicatorsCount;
            }
            this.rankCalculated = showedRank;
        }

        lastCalculatedRank = showedRank;

        // With autoUpdate on, the freshly computed counts are shown; otherwise only the stored
        // counts change, and the callers decide what to show.
        if (autoUpdate) {
            ShowIndicators(indicatorsCount, activeIndicatorsCount);
        }
    }

    /// <summary>
    /// Deactivates and hides rank indicatros depending on user's rank.
    /// </summary>
    private void ShowIndicators(int indicatorsCount, int activeIndicatorsCount) {
        // Indicators below the active count are filled, those up to indicatorsCount are empty, and
        // the rest are hidden; for example, counts 3 and 1 on 5 indicators give one filled, two
        // empty and two hidden.
        for (int i = 0; i < winIndicators.Length; i++) {
            if (i < activeIndicatorsCount) {
                winIndicators[i].Activate();
            }
            else if (i < indicatorsCount) {
                winIndicators[i].Deactivate();
            }
            else {
                winIndicators[i].Hide();
            }
        }
    }

    /// <summary>
    /// Plays animation for visualizing adding up one rank. Animations are played in order.
    /// </summary>
    public void AddRank() {
        // Syncs with the stored rank first, so the step starts from the user's actual rank.
        if (this.showedRank != LoggedUser.Current.UserData.PlayerRank) {
            this.currentRank = LoggedUser.Current.UserData.PlayerRank;
            UpdateRankIndicators();
            ShowIndicators(this.rankWinIndicatorsCount, this.rankActiveWinIndicatorsCount);
        }

        // The rank and filled count step up at once. The coroutine draws the extra filled
        // indicator after one second, then after another second recomputes for the new rank, which
        // at a group boundary starts the next group empty.
        this.currentRank++;
        this.rankActiveWinIndicatorsCount++;

        StartCoroutine(AddRankRutine());
    }

    private IEnumerator AddRankRutine() {
        yield return new WaitForSeconds(1f);
        ShowIndicators(this.rankWinIndicatorsCount, this.rankActiveWinIndicatorsCount);

        yield return new WaitForSeconds(1f);
        UpdateRankIndicators();
        ShowIndicators(this.rankWinIndicatorsCount, this.rankActiveWinIndicatorsCount);
    }

    /// <summary>
    /// Plays animation for visualizing removing one rank. Animations are played in order.
    /// </summary>
    public void RemoveRank() {
        if (this.showedRank != LoggedUser.Current.UserData.PlayerRank) {
            this.currentRank = LoggedUser.Current.UserData.PlayerRank;
            UpdateRankIndicators();
            ShowIndicators(this.rankWinIndicatorsCount, this.rankActiveWinIndicatorsCount);
        }

        // Unlike AddRank, the filled count drops only in the coroutine, after
        // UpdateRankIndicators. On a move down into another group that count was just reset to
        // full, so one is removed from the full group.
        this.currentRank--;

        StartCoroutine(RemoveRankRutine());
    }

    private IEnumerator RemoveRankRutine() {
        ShowIndicators(this.rankWinIndicatorsCount, this.rankActiveWinIndicatorsCount);

        yield return new WaitForSeconds(1f);
        UpdateRankIndicators();
        this.rankActiveWinIndicatorsCount--;
        ShowIndicators(this.rankWinIndicatorsCount, this.rankActiveWinIndicatorsCount);
    }

    /// <summary>
    /// Redraws only when the user's rank differs from the one last drawn.
    /// </summary>
    public void UpdateRankValue() {
        if (this.showedRank != LoggedUser.Current.UserData.PlayerRank) {
            this.currentRank = LoggedUser.Current.UserData.PlayerRank;
            UpdateRankIndicators();
            ShowIndicators(this.rankWinIndicatorsCount, this.rankActiveWinIndicatorsCount);
        }
    }
    #endregion

    /// <summary>
    /// Same lookup as UpdateRankIndicators but on the static ladder; for example, with [1,1,2],
    /// rank 5 gives 2 and rank 0 gives 1.
    /// </summary>
    public static int CalculateRank(int rank) {
        if (rank >= referenceRankLadder.Length) {
            if (referenceRankLadder.Length > 0) {
                return referenceRankLadder[referenceRankLadder.Length - 1];
            }
            else {
                return 0;
            }
        }
        else {
            return referenceRankLadder[rank];
        }
    }
}
