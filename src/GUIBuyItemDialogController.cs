/*
 * Confirms the purchase of one store item. SetItemToBuy fills the preview, price and current
 * balance and keeps the callback; Buy runs the store transaction and, on success, deducts the
 * price locally and raises the user's data update; Cancel reports CanceledByUser. Each outcome
 * reaches the stored callback through OnCallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIBuyItemDialogController : MonoBehaviour {

    [SerializeField]
    private Text priceText;
    [SerializeField]
    private GUIShopItem storeItem;
    [SerializeField]
    private GUIBrocoinController brocoins;
    private System.Action<TransactionContext> callback;

    public void SetItemToBuy(string storeId, System.Action<TransactionContext> callback)
    {
        this.callback = callback;
        storeItem.SetValues(ItemDescriptorManager.GetItemDescriptor(storeId), 
            Store.GetStoreItem(storeId), false, false, null);
        priceText.text = storeItem.ItemPrice.ToString();
        brocoins.Brocoins = LoggedUser.Current.UserData.Brocoins;
    }

    public void Cancel()
    {
        OnCallback(new TransactionContext(TransactionContext.TransactionStatus.CanceledByUser, null));
    }

    public void Buy()
    {
        GuiGameController.ShowProcessingDialog("Processing...");
        Store.BuyItem(storeItem.ItemId, delegate(TransactionContext result)
        {
            GuiGameController.HideProcessingDialog();
            if (result.Status == TransactionContext.TransactionStatus.Ok)
            {
                // The local balance changes only for status Ok, and before data listeners and the
                // callback see the result.
                LoggedUser.Current.UserData.Brocoins -= storeItem.ItemPrice;
                LoggedUser.Current.onDataUpdate.Invoke();
            }
            OnCallback(result);
        });
    }

    void OnCallback(TransactionContext transactionContext)
    {
        if (callback != null)
            callback(transactionContext);
    }
}
