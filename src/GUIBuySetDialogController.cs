/*
 * Call SetSetToBuy before Buy, because Buy uses the set id and price that it stores. Buy shows the
 * processing dialog while Store buys the set. On success it lowers the user's local coin count and
 * raises onDataUpdate, then passes the result to the caller's callback. Cancel reports
 * CanceledByUser through the same callback.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The buy set dialog: the set's name and price and the player's coins; Buy buys every item of the
/// set at once, as the buy item dialog buys one item.
/// </summary>
public class GUIBuySetDialogController : MonoBehaviour {

    [SerializeField]
    private Text setNameText;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private GUIBrocoinController brocoins;
    private string setId;
    private int setPrice;
    private System.Action<TransactionContext> callback;

    public void SetSetToBuy(string setId, System.Action<TransactionContext> callback)
    {
        this.callback = callback;
        this.setId = setId;
        StoreItem set = Store.GetStoreItem(setId);
        // A positive ActionPrice replaces Price. For example, Price 500 with ActionPrice 350 shows
        // and deducts 350, while ActionPrice 0 falls back to 500.
        this.setPrice = set.ActionPrice > 0 ? set.ActionPrice : set.Price;
        setNameText.text = ItemDescriptorManager.GetItemDescriptors(setId)[0].SetName;
        priceText.text = setPrice.ToString();
        brocoins.Brocoins = LoggedUser.Current.UserData.Brocoins;
    }

    public void Cancel()
    {
        OnCallback(new TransactionContext(TransactionContext.TransactionStatus.CanceledByUser, null));
    }

    public void Buy()
    {
        GuiGameController.ShowProcessingDialog("Processing...");
        Store.BuySet(setId, delegate(TransactionContext result)
        {
            GuiGameController.HideProcessingDialog();
            if (result.Status == TransactionContext.TransactionStatus.Ok)
            {
                // The stored setPrice is subtracted, so the deduction matches the price the dialog
                // showed.
                LoggedUser.Current.UserData.Brocoins -= setPrice;
                LoggedUser.Current.onDataUpdate.Invoke();
            }
            OnCallback(result);
        });
    }

    void OnCallback(TransactionContext transactionContext)
    {
        // With no callback given, the result is dropped.
        if (callback != null)
            callback(transactionContext);
    }
}
