/*
 * Renders one slot of a tournament invite list: its place number and the player's nick, or a TBD
 * placeholder in rich-text colour tags when the slot is still empty. The initialize and refresh
 * hooks share the same binding.
 */
using UnityEngine;
using UnityEngine.UI;


public class GUITournamentInvitedUserListItem : GUIGroupListItemController<GUITournamentInvitedUserListItem.InvitedUserListItem>
{
    #region Inspector variables
    [SerializeField]
    private Text placeText;

    [SerializeField]
    private Text userNick;
    #endregion

    #region Public methods
    protected override void OnInitializeItem(InvitedUserListItem item)
    {
        BindData(item);
    }
    protected override void OnRefreshItem(InvitedUserListItem item)
    {
        BindData(item);
    }
    #endregion

    #region Private methods
    private void BindData(InvitedUserListItem item)
    {
        if (item.IsEmpty)
        {
            placeText.text = string.Format("<color=\"#111111\">{0}.</color>", item.place);
            userNick.text = "<color=\"#111111\">TBD</color>";
        }
        else
        {
            // Example: place 3 shows as "3.".
            placeText.text = item.place.ToString() + ".";
            userNick.text = item.UserNick;
        }
    }

    /// <summary>
    /// Data for one slot; place is 1-based as filled by the next-tournament menu, and IsEmpty
    /// switches the row to the placeholder.
    /// </summary>
    public class InvitedUserListItem
    {
        public int place { get; set; }
        public string UserNick { get; set; }
        public bool IsEmpty { get; set; }
    }
    #endregion
}
