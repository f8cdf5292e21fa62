/*
 * Inspector-configured description of one tutorial step: its step type, objects to highlight or
 * expect a click on, help text lines, and whether finishing the help advances automatically or
 * saves progress. It only stores data and exposes three events; nothing here invokes them.
 */
using UnityEngine;
using UnityEngine.Events;

public class TutorialStep : MonoBehaviour {
	[SerializeField]
	private GameTutorialManager.TutorialStepEnum tutorialStepType;
	[SerializeField]
	private GameObject highlightObject;
	[SerializeField]
	private GameObject highlightClickObject;
	[SerializeField]
	private string[] helpText;
	[SerializeField]
	private bool autoProcessStepAfterHelp;
	[SerializeField]
	private bool saveProgress = false;

	public UnityEvent onStepStart;
	public UnityEvent onStepProcess;
	public UnityEvent onStepEnd;

	public GameTutorialManager.TutorialStepEnum TutorialStepType {
		get {
			return tutorialStepType;
		}
	}

	public GameObject HiglightObject {
		get {
			return highlightObject;
		}
	}

	public GameObject HiglightClickObject {
		get {
			return highlightClickObject;
		}
	}

    /// <summary>
    /// The only writable member, filled in from outside at runtime.
    /// </summary>
    public GameObject ClickHighlighterObject {
        get;
        set;
    }

	public string[] HelpText {
		get {
			return helpText;
		}
	}

	public bool SaveProgress {
		get {
			return saveProgress;
		}
	}

    public bool AutoProcessStepAfterHelp {
        get {
            return autoProcessStepAfterHelp;
        }
    }
}
