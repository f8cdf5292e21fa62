/*
 * Redeems a voucher code typed by the user. An empty field only shows a prompt. Otherwise a
 * processing dialog is shown and the code is sent with the login token to the service. The
 * callback maps connection failures, other errors and the returned status to messages in
 * validationText, hiding the dialog on every path. On Ok it clears the field, turns each returned
 * good into a preview item and shows them. It then resyncs user data or reloads the inventory,
 * depending on which kinds of goods came back.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIRedeemVoucherDialogController : MonoBehaviour
{
    [SerializeField]
    private InputField codeField;

    [SerializeField]
    private Text validationText;

    /// <summary>
    /// Values match the numeric "status" field of the service result; any other number falls to the
    /// default branch.
    /// </summary>
    public enum RedeemVoucherStatus
    {
        Ok = 1,
        InvalidCode = 2,
        CodeUsed = 3,
        ProcessError = 4,
    }

    public void RedeemVoucher()
    {
        if (!string.IsNullOrEmpty(this.codeField.text))
        {
            GuiGameController.ShowProcessingDialog("Redeeming voucher...");
            AzureServiceManager.RedeemVoucher(
                LoggedUser.Current.UserData.LoginToken,
                this.codeField.text,
                new AzureServiceCallback(delegate(AzureServiceResult result)
                    {
                        // On error the typed code stays in the field so the user can retry.
                        if (result.HasError)
                        {
                            if (result.ConnectionUnavailable)
                            {
                                this.validationText.text = "Unable to connect. Check your internet connection.";
                            }
                            else
                            {
                                this.validationText.text = "Error has occurred during process. Try again.";
                            }
                            
                            GuiGameController.HideProcessingDialog();
                        }
                        else if (result.Result.HasField("status"))
                        {
                            // The JSON number arrives as a float in n and is truncated to int
                            // before the cast to the enum.
                            var status = (RedeemVoucherStatus)((int)result.Result["status"].n);
                            switch (status) {
                                case RedeemVoucherStatus.Ok:
                                    // The field is cleared only on success; every other status
                                    // keeps the entered code.
                                    this.codeField.text = string.Empty;
                                    GuiGameController.HideProcessingDialog(false);
                                    var reloadUser = false;
                                    var reloadWardrobe = false;
                                    var items = result.Result["data"].list;

                                    PreviewItem[] previews = new PreviewItem[items.Count];
                                    for (int i = 0; i < previews.Length; i++)
                                    {
                                        // goodType 1 is a wearable whose goodValue is an item id;
                                        // 2 is brocoins whose goodValue string is parsed as an
                                        // int, which throws if it is not numeric; any other type
                                        // leaves that array slot null.
                                        switch ((int) items[i]["goodType"].n)
                                        {
                                            case 1:
                                                previews[i] = new WearablePreviewItem(items[i]["goodValue"].str);
                                                reloadWardrobe = true;
                                                break;
                                            case 2:
                                                previews[i] = new BrocoinsPreviewItem(int.Parse(items[i]["goodValue"].str));
                                                reloadUser = true;
                                                break;
                                        }
                                    }

                                    GuiGameController.ShowNewItemPreviewDialog(
                                        previews
                                    );

                                    // The flags make each reload run at most once, however many
                                    // goods of that kind were redeemed.
                                    if (reloadUser) 
                                    {
                                        LoggedUser.Current.SyncUserData();
                                    }
                                    
                                    if (reloadWardrobe) 
                                    {
                                        Store.ReloadUserInventory();
                                    }

                                    break;
                                case RedeemVoucherStatus.InvalidCode:
                                    this.validationText.text = "This code is invalid!";
                                    GuiGameController.HideProcessingDialog();

                                    break;
                                case RedeemVoucherStatus.CodeUsed:
                                    this.validationText.text = "This voucher code was already used!";
                                    GuiGameController.HideProcessingDialog();

                                    break;
                                case RedeemVoucherStatus.ProcessError:
                                    this.validationText.text = "Error has occurred during process. Try again.";
                                    GuiGameController.HideProcessingDialog();

                                    break;
                                default:
                                    this.validationText.text = "Unkown error!";
                                    GuiGameController.HideProcessingDialog();

                                    break;
                            }
                        }
                        else
                        {
                            this.validationText.text = "Error has occurred during process. Try again.";
                            GuiGameController.HideProcessingDialog();
                        }
                    }
                )
            );
        }
        else 
        {
            this.validationText.text = "Enter voucher code!";
        }
    }
}
