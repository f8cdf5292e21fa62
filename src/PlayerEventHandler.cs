/*
 * This is the Photon serialization hook. When writing during a game in progress or a finished
 * game, it sends the player's recorded events; when reading, it stores any non-null received
 * Hashtable on the player.
 */
using ExitGames.Client.Photon;

public class PlayerEventHandler : Photon.MonoBehaviour
{
	public Player player;

	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			// In other game states nothing is written, which is why the reading side checks
			// stream.Count first.
			if(GameManager.GameState == GameManager.PlayerGameState.GameInProggress || GameManager.GameState == GameManager.PlayerGameState.Finished)
				stream.SendNext(player.InterpolationEventRecorder.GetRecordedEvents());
		}
		else if (stream.Count > 0)
		{
			var receivedEvents = (Hashtable)stream.ReceiveNext();
			if (receivedEvents != null)
			{
				player.RecievedEvents = receivedEvents;
			}
		}
	}
}
