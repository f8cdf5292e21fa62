/*
 * Places one tournament marker along the season bar and colours it. The position, from 0 to 1,
 * splits flexible width between the two fillers. The dot, line, trophy and all three texts get the
 * same colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUISeasonProgressBarTournamentInfoController : MonoBehaviour
{
    [SerializeField]
    private LayoutElement leftFiller;

    [SerializeField]
    private LayoutElement rightFiller;

    [SerializeField]
    private Image dot;

    [SerializeField]
    private Image line;

    [SerializeField]
    private Image trophy;

    [SerializeField]
    private Text trophyText;

    [SerializeField]
    private Text titleText;

    [SerializeField]
    private Text subtitleText;

    public void SetInfo(float position, Color color, string throphyText, string title, string subtitle)
    {
        // Position 0.25 gives the left filler 0.25 and the right 0.75, so the marker sits a
        // quarter of the way along.
        this.leftFiller.flexibleWidth = position;
        this.rightFiller.flexibleWidth = 1 - position;

        this.dot.color = color;
        this.line.color = color;
        this.trophy.color = color;
        this.trophyText.color = color;
        this.titleText.color = color;
        this.subtitleText.color = color;

        this.trophyText.text = throphyText;
        this.titleText.text = title;
        this.subtitleText.text = subtitle;
    }
}
