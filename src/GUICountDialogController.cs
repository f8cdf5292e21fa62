/*
 * Formats a countdown to 22:00 at a fixed offset from UTC, with colored unit letters. ShowDialog
 * returns false, so each FixedUpdate closes the countdown dialog instead of updating the text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GUICountDialogController : MonoBehaviour
{

    public static bool ShowDialog
    {
        get
        {
            return false;
        }
    }

    private static TimeSpan GetRemainingTime()
    {
        // The offset is +3 hours while the local clock is in daylight saving time and +2
        // otherwise; past 22:00 at that offset the span goes negative.
        if (DateTime.Now.IsDaylightSavingTime())
        {
            return TimeSpan.FromHours(22) - DateTime.UtcNow.ToUniversalTime().AddHours(3).TimeOfDay;
        }
        return TimeSpan.FromHours(22) - DateTime.UtcNow.ToUniversalTime().AddHours(2).TimeOfDay;
    }

    [SerializeField]
    private Text timeText;

    private void FixedUpdate()
    {
        if (ShowDialog)
        {
            TimeSpan timeSpan = GetRemainingTime();
            timeText.text = string.Format("{0:0}<color=#D91E18FF>h</color> {1:0}<color=#D91E18FF>m</color> {2:0}<color=#D91E18FF>s</color>", 
                timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }
        else
        {
            GuiGameController.Instance.ShowCountdownDialog(false);
        }
    }
}
