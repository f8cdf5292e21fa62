/*
 * Tints every assigned graphic with the selected or the normal colour, so a toggle's visuals can
 * follow its on/off state through SetSelectedColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIToggleColorController : MonoBehaviour
{

    #region Properties
    [SerializeField]
    private Color normalColor;

    [SerializeField]
    private Color selectedColor;

    [SerializeField]
    private Graphic[] targetGraphics;

    #endregion

    #region Unity methods
    #endregion

    #region Public

    public void SetSelectedColor(bool set)
    {
        for (int i = 0; i < targetGraphics.Length; i++)
        {
            if (set)
            {
                targetGraphics[i].color = selectedColor;
            } else
            {
                targetGraphics[i].color = normalColor;
            }
        }
    }

    #endregion
}
