/*
 * Ties the generic group list to tournaments and hall-of-fame rows; all behaviour comes from the
 * base class.
 */
using UnityEngine;
using UnityEngine.UI;



public class GUITournamentHallOfFameList : GUIGroupListController<Tournaments.Tournament, GUITournamentHallOfFameListItem>
{
}
