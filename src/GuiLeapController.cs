/*
 * Only holds border and fill image references and a cooldown color.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiLeapController : MonoBehaviour {

    public Image borderImage;
    public Image fillingImage;
    public Color cooldownColor;
    
}
