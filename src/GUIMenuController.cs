/*
 * Switches between the main menu, the in-game UI and the observer UI, and picks the background
 * music for each. Start registers the single instance and opens on the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIMenuController : MonoBehaviour
{
	private static GUIMenuController instance;

	public static GUIMenuController Instance
	{
		get
		{
			return instance;
		}
	}

	public GameObject mainMenuObject;
	public GameObject gameUIObject;
	public GameObject observerUIObject;

	private System.Random randomize = new System.Random();

	private void Start() 
	{
		// Instance stays null until this Start has run.
		GUIMenuController.instance = this;
		
		mainMenuObject.SetActive(true);
		gameUIObject.SetActive(false);		
	}
	
	public void ShowMenu(bool show)
	{
		ShowMenu(show, false);
	}
	
	/// <summary>
	/// Showing the menu hides both game panels. Hiding it activates the observer panel when
	/// isObserver is set, and the game panel otherwise.
	/// </summary>
	public void ShowMenu(bool show, bool isObserver)
	{
		if(show)
		{
			AudioManager.PlayBackground(BackgroundClip.Menu1);
			PlayerCamera.Instance.ReactivateLastCameraSet();
			
			Player.StopDieSoundEffect(); 
		}
		else
		{
			this.PlayGameBackground();
		}
			
		mainMenuObject.SetActive(show);
		gameUIObject.SetActive(!show && !isObserver);
		observerUIObject.SetActive(!show && isObserver);		
	}

	public void PlayGameBackground()
	{
		// Next(4) returns 0 to 3, giving each of the four clips one chance in four.
		switch(this.randomize.Next(4))
		{
			case 0:
				AudioManager.PlayBackground(BackgroundClip.Game);
				break;
			case 1:
				AudioManager.PlayBackground(BackgroundClip.Game2);
				break;
			case 2:
				AudioManager.PlayBackground(BackgroundClip.Intro);
				break;
			case 3:
				AudioManager.PlayBackground(BackgroundClip.Outro);
				break;
			default:
				AudioManager.PlayBackground(BackgroundClip.Game);
				break;
		}
	}

}
