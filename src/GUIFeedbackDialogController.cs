using UnityEngine;
using UnityEngine.UI;

public class GUIFeedbackDialogController : MonoBehaviour
{

	// this value stores value of rate star selected in example: 0 - none, 1 - one star, 5 - five stars
	private int rateValue;

	// this callback is called upon success feedback dialog
	private InformationDialogCallback dialogCloseCallback;

	public Color starColorNotSelected;

	public Color starColorSelected;

	public Button[] starButtons;

	public Toggle rateToggle;

	public Toggle bugToggle;

	public Toggle suggestionToggle;

	public InputField rateTextInput;

	public InputField bugTextInput;

	public InputField suggestionTextInput;

	public Text errorText;

	public void Rate (int value)
	{
		rateValue = value;

		// Update visibility of rate stars according to value selected
		for (int i = 0; i < starButtons.Length; i++) {
			// value is the number of lit stars, so Rate(3) colours indexes 0 to 2 and Rate(0)
			// clears all.
			if (i < value) {
				starButtons [i].image.color = starColorSelected;
			} else {
				starButtons [i].image.color = starColorNotSelected;
			}
		}
	}

	// This method is being invoked by UI Button on GUIFeedbackDialog
	// Its purpose is to provide semi mechanism for switching currently displayed feedback, by selecting one toggle at the time. Addinitionally doest allow 
	// to quickly submit feedback based on currently selected feedback type.
	public void SubmitFeedback ()
	{
		// submit RATE
		if (rateToggle.isOn) {
			// A rating of 0 means nothing was selected, so the rate feedback needs at least one
			// star; its text is optional.
			if (rateValue > 0) {
				errorText.text = string.Empty;

				// send rate feedback with value and optional text
				AzureServiceManager.CreateFeedback (Feedback.FeedbackType.Rate, rateValue, rateTextInput.text);
				// send success information dialog (which shoul be processed by itself correctly)
				GuiGameController.ShowInformationDialog ("Thank you", "We appreciate your feedback!", dialogCloseCallback);
				// return already was rated flag back to the rate section
				Rate (0);
				rateTextInput.text = string.Empty;
			} else {
				errorText.text = "Provide your rating before submit!";
			}
		// submit BUG
		} else if (bugToggle.isOn) {
			// The bug and suggestion types need text and send 0 as the rating value.
			if (!string.IsNullOrEmpty (bugTextInput.text)) {
				errorText.text = string.Empty;

				AzureServiceManager.CreateFeedback (Feedback.FeedbackType.Bug, 0, bugTextInput.text);

				GuiGameController.ShowInformationDialog ("We'll take a look", "We will investigate this bug/problem, thank you!", dialogCloseCallback);
				bugTextInput.text = string.Empty;
			} else {
				errorText.text = "Provide your bug/problem description before submit!";
			}
		// submit SUGGESTION
		} else if (suggestionToggle.isOn) {
			if (!string.IsNullOrEmpty (suggestionTextInput.text)) {
				errorText.text = string.Empty;

				AzureServiceManager.CreateFeedback (Feedback.FeedbackType.Suggestions, 0, suggestionTextInput.text);

				GuiGameController.ShowInformationDialog ("Nice!", "Thank you for your contribution!", dialogCloseCallback);
				suggestionTextInput.text = string.Empty;
			} else {
				errorText.text = "Provide your suggestion/idea before submit!";
			}
		}
	}

	/// <summary>
	/// The close callback is optional; nothing happens when none was set.
	/// </summary>
	public void CallCloseCallback ()
	{
		if (dialogCloseCallback != null) {
			dialogCloseCallback ();
		}
	}

	public void SetReturnCallback (InformationDialogCallback callback)
	{
		dialogCloseCallback = callback;
	}
}
