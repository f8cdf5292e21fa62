/*
 * Shows an averaged frame rate in the Text on the same object, refreshed every updateInterval
 * seconds and colored by speed. SetFpsCounterFromSettings shows or hides the whole object from the
 * stored settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class FpsCounter : MonoBehaviour {
	public float updateInterval = 0.5f; 
	
	private Text guiText; 
	private float accum = 0;
	private int frames = 0; 
	private float timeleft;
	
	// Use this for initialization
	void  Start()
	{
		if( !GetComponent<Text>() )
		{
			Debug.Log("UtilityFramesPerSecond needs a Text component!");
			enabled = false;
			return;
		}
		
		guiText = GetComponent<Text>();
		timeleft = updateInterval;  
	}
	
	// Update is called once per frame
	void  Update()
	{
		timeleft -= Time.deltaTime;
		// Each frame adds its own rate scaled by timeScale, so while timeScale is 0 frames add
		// nothing; e.g. 30 frames of 1/60 s sum to 1800 and average to 60.
		accum += Time.timeScale/Time.deltaTime;
		++frames;
		
		if( timeleft <= 0.0 )
		{
		
			float fps = accum/frames;
            string fpsText = string.Format( "{0:F2} FPS",fps);

            guiText.text = fpsText;

            // Below 10 shows red, 10 up to under 30 yellow, and 30 or more green.
            if (fps < 10)
                guiText.color = Color.red; 
			else
                if (fps < 30)
                    guiText.color = Color.yellow;
                else
                    guiText.color = Color.green; 
			
			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}
	}

    public void SetFpsCounterFromSettings()
    {
        gameObject.SetActive(Settings.Instance.SettingsData.FpsEnabled);
    }
	
}
