/*
 * Copies the logged-in user's player name and nick hash into two text fields when UpdateName is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;


public class GUIUserNameBinding : MonoBehaviour
{
    public Text targetText;
    public Text hashText;

    public void UpdateName()
    {
        targetText.text = LoggedUser.Current.PlayerName;
        hashText.text = LoggedUser.Current.PlayerNickHash;
    }
}
