/*
 * Shows a distance in metres, taken from a player's x position, and the current game time on a UI
 * Text, both to one decimal.
 */
using UnityEngine;

public class DistanceCounter : MonoBehaviour
{
    private const string DISTANCETEXT = "{0:0.0} <color=#D91E18FF>m</color> \n {1:0.0} <color=#D91E18FF>s</color>";

    private UnityEngine.UI.Text distanceText;

    private int currentPass = 0;
    private int maxPasses = 10;

    private void Start()
    {
        distanceText = GetComponent<UnityEngine.UI.Text>();
    }

    private void FixedUpdate()
    {
        // Throttle: the counter runs from 0 to 10, so the text updates on one FixedUpdate in every
        // eleven.
        if (maxPasses > currentPass)
        {
            ++currentPass;
            return;
        }
        currentPass = 0;

        if (GameManager.MyPlayer != null)
        {
            distanceText.text = string.Format(DISTANCETEXT, GameManager.MyPlayer.transform.position.x, GameManager.Current.gameTime);
        }
        else if (GameManager.GameState == GameManager.PlayerGameState.GameInProggress && GameManager.MyPlayer == null)
        {
            Player player0 = GameManager.AllPlayers[0];
            Player player1 = GameManager.AllPlayers[1];

            distanceText.text = string.Format(DISTANCETEXT, Mathf.Max(player0.transform.position.x, player1.transform.position.x), GameManager.Current.gameTime);
        }

    }
}
