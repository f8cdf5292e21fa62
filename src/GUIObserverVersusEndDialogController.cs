/*
 * Fills the end-of-match dialog seen by observers with both players' names, win counts and colors,
 * plus the match time and distance.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIObserverVersusEndDialogController : MonoBehaviour 
{
    [SerializeField] private Text winnerName;
    [SerializeField] private Text looserName;
    [SerializeField] private GUIWinCounter winnerWinCount;
    [SerializeField] private GUIWinCounter looserWinCount;
    [SerializeField] private Text distance;
    [SerializeField] private Text time;

	public void SetValues(string winnerName, Color winnerColor, int winnerWinCount, string looserName, Color looserColor, int loserWinCount, float time, float distance)
	{
        this.winnerName.text = winnerName;
        this.looserName.text = looserName;
        // One decimal place with a colored unit suffix, so a distance of 12.34 shows as 12.3
        // followed by m.
        this.distance.text = string.Format("{0:0.0}<color=#D91E18FF>m</color>", distance);
        this.time.text = string.Format("{0:0.0}<color=#D91E18FF>s</color>", time);
        this.winnerWinCount.SetCounter(winnerWinCount);
        this.winnerWinCount.SetCounterColor(winnerColor);
        this.looserWinCount.SetCounter(loserWinCount);
        this.looserWinCount.SetCounterColor(looserColor);
    }
}
