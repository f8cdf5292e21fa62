/*
 * Shows the logged user's online friend count in this object's Text when UpdateCount is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIOnlineFriendsCountController : MonoBehaviour 
{
    private Text countText;

    private void Start() 
    {
        this.countText = this.GetComponent<Text>();    
    } 
	
	public void UpdateCount()
    {
        // Does nothing before Start has found the Text, or while there is no user or friend list.
        if (this.countText != null && LoggedUser.Current != null && LoggedUser.Current.Friends != null)
        {
            this.countText.text = LoggedUser.Current.Friends.OnlineCount.ToString();
        }
    }
}
