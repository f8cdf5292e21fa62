/*
 * Eases Time.timeScale toward a target over slowingDuration, shaped by slowTimeCurve. SlowTimeTo
 * and ResumeTime record the current scale as the start and arm the transition; Update interpolates
 * each frame, then snaps to the target.
 */
using UnityEngine;

public class SlowMotion : MonoBehaviour {
	private static SlowMotion instance;

    [SerializeField]
    private float slowingDuration;
	[SerializeField]
	private AnimationCurve slowTimeCurve;

    bool changingTimesScale = false;

	float originalFixedDeltaTime;

	float currentTime;
	float startTimeScale;
	float targetTimeScale;

	void Awake() {
		instance = this;
	}

	void Start() {
		originalFixedDeltaTime = Time.fixedDeltaTime;
	}

	void Update() {
		if(changingTimesScale) {
			if (currentTime < slowingDuration) {
                float t = slowTimeCurve.Evaluate(currentTime / slowingDuration);
                Time.timeScale = startTimeScale - t * (startTimeScale - targetTimeScale);
                // Scaling fixedDeltaTime with timeScale keeps the physics step count per real
                // second constant, e.g. 0.02 at scale 0.5 becomes 0.01.
                Time.fixedDeltaTime = originalFixedDeltaTime * Time.timeScale;
                // Scaled deltaTime advances the clock, so the lower the scale drops, the longer
                // the transition lasts in real time.
                currentTime += Time.deltaTime;
			}
            else {
                Time.timeScale = targetTimeScale;
                Time.fixedDeltaTime = originalFixedDeltaTime * Time.timeScale;

                changingTimesScale = false;
			}
		}
	}

    public static void SlowTimeTo(float value) {
        instance.startTimeScale = Time.timeScale;
        instance.targetTimeScale = value;
        instance.currentTime = 0;
        instance.changingTimesScale = true;
	}

    public static void ResumeTime() {
        instance.startTimeScale = Time.timeScale;
        instance.targetTimeScale = 1;
        instance.currentTime = 0;
        instance.changingTimesScale = true;
	}
}
