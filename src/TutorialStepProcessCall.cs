/*
 * Lets an inspector-wired event report a tutorial step to GameTutorialManager, optionally naming a
 * later step to skip to.
 */
using UnityEngine;

public class TutorialStepProcessCall : MonoBehaviour {

    [SerializeField]
    private GameTutorialManager.TutorialStepEnum tutorialStepType;
    [SerializeField]
    private bool skipSteps;
    [SerializeField]
    private GameTutorialManager.TutorialStepEnum skipToTutorialStepType;

    /// <summary>
    /// Process current tutorial step
    /// </summary>
    public void ProcessTutorialStep() {
        // With skipSteps off, skipToTutorialStepType is ignored.
        if(skipSteps) {
            GameTutorialManager.Instance.ProcessTutorialStep(tutorialStepType, skipToTutorialStepType);
        } else {
            GameTutorialManager.Instance.ProcessTutorialStep(tutorialStepType);
        }
    }
}
