/*
 * Shows one shop item tile. SetValues fills the name, icon and id from the descriptor and sets the
 * price area from the store entry. A purchasable item shows its price, and while on sale also the
 * old price and a discount badge. Owned items show no price; unavailable items, or items with no
 * store entry, show "Not available". Select reports the item id through the stored callback.
 * Selected and Deselected only switch the background colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIShopItem : MonoBehaviour
{
    private string itemId;

    [SerializeField]
    private Text itemNameText;

    [SerializeField]
    private Text itemPriceText;

    [SerializeField]
    private Text itemOldPriceText;

    [SerializeField]
    private Text itemInfoText;

    [SerializeField]
    private Text saleBadgeText;

    [SerializeField]
    private Image itemIconImage;

    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private Color backgroundImageColorNormal;

    [SerializeField]
    private Color backgroundImageColorSelected;

    private System.Action<string> itemSelectCallback;

    public string ItemId
    {
        get
        {
            return this.itemId;
        }
    }

	/// <summary>
	/// Set only when SetValues takes the purchasable branch; otherwise it keeps its previous value.
	/// </summary>
	public int ItemPrice { get; private set; }

    public void SetValues(ItemDescriptor itemDescriptor, StoreItem item, bool own, bool isSelected, System.Action<string> itemSelectCallback)
    {
        // Only the first callback passed in is kept; later calls to SetValues leave it unchanged.
        if (this.itemSelectCallback == null) {
            this.itemSelectCallback = itemSelectCallback;
        }
        
        this.itemNameText.text = itemDescriptor.ItemName;
        this.itemIconImage.sprite = itemDescriptor.Icon;
        this.itemId = itemDescriptor.ItemId;

        if(item != null) {
            // Owned or unavailable items hide every price element; only an unowned item shows "Not
            // available".
            if(own == true || item.Available == false) {
				this.itemPriceText.gameObject.SetActive(false);
                this.itemOldPriceText.gameObject.SetActive(false);
                this.saleBadgeText.transform.parent.gameObject.SetActive(false);
                if (own) {
                    this.itemInfoText.gameObject.SetActive(false);
                } else {
                    this.itemInfoText.text = "Not available";
                    this.itemInfoText.gameObject.SetActive(true);
                }
            }
            else {
				// An ActionPrice of 0 or less means no sale. sale uses integer division, so Price
				// 300 and ActionPrice 200 give 100 - 66 = 34%. A Price of 0 gives no discount.
				bool onSale = item.ActionPrice > 0 ;
                int sale = item.Price > 0 ? 100 - (item.ActionPrice * 100 / item.Price) : 0;
                // The sale price is shown when there is one, with the full price as the old price.
                this.ItemPrice = onSale ? item.ActionPrice : item.Price;

				this.itemPriceText.text = this.ItemPrice.ToString();
                this.itemPriceText.gameObject.SetActive(true);
                this.itemOldPriceText.text = item.Price.ToString();
                this.itemOldPriceText.gameObject.SetActive(onSale);
                // With the 34% discount the badge reads "-34%".
                this.saleBadgeText.text = string.Format("-{0}%", sale);
                this.saleBadgeText.transform.parent.gameObject.SetActive(onSale);
                this.itemInfoText.gameObject.SetActive(false);
            }
        }
        else {
			// With no store entry the tile is treated like an owned or unavailable item.
			this.itemPriceText.gameObject.SetActive(false);
            this.itemOldPriceText.gameObject.SetActive(false);
            this.saleBadgeText.transform.parent.gameObject.SetActive(false);
            if (own) {
                this.itemInfoText.gameObject.SetActive(false);
            } else {
                this.itemInfoText.text = "Not available";
                this.itemInfoText.gameObject.SetActive(true);
            }
        }

        // A false isSelected leaves the background colour as it was; only Deselected resets it.
        if (isSelected) 
        {
            this.SetSelectedColor();
        }
    }

    private void SetSelectedColor()
    {
        this.backgroundImage.color = this.backgroundImageColorSelected;
    } 

    private void SetNormalColor()
    {
        this.backgroundImage.color = this.backgroundImageColorNormal;
    }

    public void Select()
    {
        if (this.itemSelectCallback != null) 
        {
            this.itemSelectCallback(itemId);
        }
    }

    public void Selected()
    {
        this.SetSelectedColor();
    }

    public void Deselected()
    {
        this.SetNormalColor();
    }
}
