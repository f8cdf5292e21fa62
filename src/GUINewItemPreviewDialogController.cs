/*
 * Steps through a list of received items in a dialog, one at a time. Initialize copies the items,
 * puts the cursor on the first one and sets the buttons. NextItem and PrevioseItem move the cursor
 * within range, reload the view and reset which buttons are visible. Each item is either a
 * brocoins amount or a wearable looked up by id, and ClosePreview runs the caller's callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUINewItemPreviewDialogController : MonoBehaviour 
{
    [SerializeField] private Button previousButton = null;
    [SerializeField] private Button nextButton = null;
    [SerializeField] private GameObject brocoinsPreviewContainer = null;
    [SerializeField] private GameObject wearablePreviewContainer = null;
    [SerializeField] private Text brocoinsText = null;
    [SerializeField] private Image wearableIcon = null;    
    [SerializeField] private Text wearableName = null;    

    private List<PreviewItem> previewItems;
    /// <summary>
    /// Index into previewItems, kept between 0 and Count - 1 by NextItem and PrevioseItem.
    /// </summary>
    private int previewCursor;

    private System.Action closeCallback;

    public void Initialize(PreviewItem[] previewItems, System.Action closeCallback)
    {        
        this.closeCallback = closeCallback;
        // Copied into a new list, so later changes to the caller's array do not affect the dialog.
        this.previewItems = new List<PreviewItem>(previewItems);
        this.InitializePreviewButtons();
    }

    public void Initialize(PreviewItem[] previewItems)
    {
        this.Initialize(previewItems, null);
    }

    /// <summary>
    /// Needs at least one item, since LoadPreviewItem reads index 0; an empty array makes that read
    /// throw.
    /// </summary>
    private void InitializePreviewButtons()
    {
        this.previousButton.gameObject.SetActive(false);
        this.previewCursor = 0;
        if (this.previewItems.Count > 1)
        {
            this.nextButton.gameObject.SetActive(true);
        }
        else
        {
            this.nextButton.gameObject.SetActive(false);
        }

        this.LoadPreviewItem();
    }

    private void OnEnable()
    {
        AudioManager.PlayEffect(EffectClip.ItemReceived1, PlayerCamera.Instance.transform);
    }

    private void LoadPreviewItem()
    {
        // Both containers are hidden first so that only the one matching the current item's kind
        // is shown; an item of neither kind leaves both hidden.
        this.brocoinsPreviewContainer.gameObject.SetActive(false);
        this.wearablePreviewContainer.gameObject.SetActive(false); 

        var currentItem = this.previewItems[this.previewCursor];
        if (currentItem is WearablePreviewItem)
        {
            this.wearablePreviewContainer.gameObject.SetActive(true);
            this.wearableIcon.sprite = ((WearablePreviewItem)currentItem).Item.Icon;
            this.wearableName.text = ((WearablePreviewItem)currentItem).Item.ItemName;
        }

        if (currentItem is BrocoinsPreviewItem)
        {
            this.brocoinsPreviewContainer.gameObject.SetActive(true);
            this.brocoinsText.text = ((BrocoinsPreviewItem)currentItem).Brocoins.ToString();
        }
    }

    private void SetButtons()
    {
        this.previousButton.gameObject.SetActive(this.previewCursor > 0);
        // With 3 items, cursor 0 shows only the next button, 1 shows both and 2 shows only the
        // previous button.
        this.nextButton.gameObject.SetActive(this.previewCursor < this.previewItems.Count - 1);
    }

    public void NextItem()
    {
        if(this.previewCursor < this.previewItems.Count - 1)
        {
            this.previewCursor = this.previewCursor + 1;
            this.LoadPreviewItem();
        }
        // The buttons are refreshed even when the cursor could not move.
        this.SetButtons();
    }

    public void PrevioseItem()
    {
        if (this.previewCursor > 0)
        {
            this.previewCursor = this.previewCursor - 1;
            this.LoadPreviewItem();
        }
        this.SetButtons();
    }

    public void ClosePreview()
    {
        if (this.closeCallback != null)
        {
            this.closeCallback();
            // Cleared after the call so the callback runs at most once per Initialize; with a null
            // callback, closing does nothing here.
            this.closeCallback = null;
        }

    }
}

public abstract class PreviewItem
{

}

public class BrocoinsPreviewItem : PreviewItem
{
    public BrocoinsPreviewItem(int value)
    {
        this.Brocoins = value;
    }

    public int Brocoins { get; private set; }
}

public class WearablePreviewItem : PreviewItem
{
    private string itemId;

    public WearablePreviewItem(string itemId)
    {
        this.itemId = itemId;
    }

    /// <summary>
    /// Looks up the descriptor on every read instead of storing it.
    /// </summary>
    public ItemDescriptor Item
    {
        get
        {
            return ItemDescriptorManager.GetItemDescriptor(this.itemId);
        }
    }
}
