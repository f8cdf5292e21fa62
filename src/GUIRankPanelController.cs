/*
 * Holds the labels and glow image of one rank-list entry; ShowGlow turns the glow on or off by
 * enabling the image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GUIRankPanelController : MonoBehaviour {
    public Text rank;
    public Text rankValue;
    public Text name;
    public Text distance;
    public Image glowImage;

    public void ShowGlow(bool show) {
        glowImage.enabled = show;
    }
}
