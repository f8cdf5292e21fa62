/*
 * Half a second after start, begins an asynchronous load of the scene at build index 1.
 */
using UnityEngine;
using System.Collections;

public class LoadMainScene : MonoBehaviour 
{
	// ==========================================================================
	// Methods - Native

	private void Start() 
	{
		this.StartCoroutine(this.LoadMainLevel());	
	}

	private IEnumerator LoadMainLevel()
	{
		yield return new WaitForSeconds(0.5f);
		Application.LoadLevelAsync(1);
	}
}
