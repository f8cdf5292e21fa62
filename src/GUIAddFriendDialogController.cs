/*
 * Checks a "nickname#number" entry and sends a friend request through AzureServiceManager, with a
 * processing dialog shown while it waits. Any failure ends in an information dialog that leads
 * back to the add-friend dialog; success clears the input and leads to the friends dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIAddFriendDialogController : MonoBehaviour {

    [SerializeField]
    private InputField friendNicknameInput;
    [SerializeField]
    private Text validationText;
	
    public void SendFriendRequest()
    {
        validationText.text = string.Empty;
        // Splits on every '#', so the last chunk is the number and the earlier chunks are joined
        // back as the nickname; "Bob#Cat#42" gives nickname "Bob#Cat" and number 42.
        string[] chunks = friendNicknameInput.text.Split('#');
        // Text without any '#' yields a single chunk and the missing-hash message.
        if (chunks.Length > 1)
        {
            int hashTag;
            // int.TryParse also accepts a leading sign or surrounding spaces, and the parsed value
            // is sent back as text, so "007" is sent as "7".
            if (int.TryParse(chunks[chunks.Length - 1], out hashTag))
            {
                string nickname = chunks[0];
                for (int i = 1; i < chunks.Length - 1; i++)
                {
                    nickname += "#"+chunks[i];
                }
                GuiGameController.ShowProcessingDialog("Sending request...");
                AzureServiceManager.CreateFriendRequest(nickname, hashTag.ToString(), delegate(AzureServiceResult result)
                {
                    // Connection failures and other errors differ only in the message; both hide
                    // the processing dialog before showing it.
                    if (result.HasError)
                    {
                        if (result.ConnectionUnavailable)
                        {
                            GuiGameController.HideProcessingDialog(false);
                            GuiGameController.ShowInformationDialog("Connection failure", "Unable to connect and process your friend request. Check your internet connection and try again.",
                                delegate()
                                {
                                    GuiGameController.Instance.ShowAddFriendDialog(true);//Error
                                });
                        }
                        else
                        {
                            GuiGameController.HideProcessingDialog(false);
                            GuiGameController.ShowInformationDialog("Error", "There was an unexpected error while processing your friend request. Try again.",
                                delegate()
                                {
                                    GuiGameController.Instance.ShowAddFriendDialog(true);//Error
                                });
                        }
                    }
                    else
                    {
                        // Input is cleared only on success, so after a failure the user comes back
                        // to the dialog with the text still there.
                        friendNicknameInput.text = string.Empty;
                        GuiGameController.HideProcessingDialog(false);
                        GuiGameController.ShowInformationDialog("Your request has been sent", "Your friend will get an notification and has to accept your request before he will be added to your friend list.", 
                            delegate()
                            {
                                GuiGameController.Instance.ShowFriendsDialog(true);
                            });
                    }
                });
            }
            else
            {
                validationText.text = "Nickname you have entered has invalid hash number!";
            }
        }
        else
        {
            validationText.text = "Nickname you have entered is missing hash number!";
        }
    }
}
