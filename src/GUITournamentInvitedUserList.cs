/*
 * Ties the generic group list to invited-user entries and their rows; all behaviour comes from the
 * base class.
 */
using UnityEngine;


public class GUITournamentInvitedUserList : GUIGroupListController<GUITournamentInvitedUserListItem.InvitedUserListItem, GUITournamentInvitedUserListItem>
{
}
