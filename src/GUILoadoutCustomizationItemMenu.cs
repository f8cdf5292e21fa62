/*
 * Runs an item customization menu with three pieces of state. equipedItem is the saved item of the
 * current type, selectedItem is the item previewed on the character, and selectedSet is non-empty
 * while a set view is open. LoadItems fills pooled GUIShopItem clones from item descriptors, by
 * type or by set, and each clone reports clicks back through SelectedItem. EquipSelected, Unequip,
 * Buy and BuySet change the user's EquipedItems and save the user. SelectSet and DeselectSet swap
 * the preview between a whole set and the saved outfit. Each change ends in SetButtons, which
 * decides the visible buttons from the three fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUILoadoutCustomizationItemMenu : MonoBehaviour 
{
    /// <summary>
    /// Id of the saved item of the current type, or empty when that type has nothing equipped.
    /// </summary>
    private string equipedItem;
    private string selectedItem;
    /// <summary>
    /// Last type passed to LoadItems(type); used to reload the type view after a set and to unequip
    /// by type.
    /// </summary>
    private ItemDescriptor.ItemType equipItemType;

    /// <summary>
    /// Non-empty only while a set view is open; SelectSet sets it and DeselectSet clears it.
    /// </summary>
    private string selectedSet;

    [SerializeField]
    private GUIShopItem storeItemObject;
    [SerializeField]
    private Character character;

    [SerializeField]
    private Text storeInformationText;
   
    [SerializeField]
    private Button unequipButton;
    [SerializeField]
    private Button equipButton;
    [SerializeField]
    private Button buyButton;
    [SerializeField]
    private Text buyButtonPriceText;
    [SerializeField]
    private Button buySetButton;
    [SerializeField]
    private Text buySetButtonPriceText;
    [SerializeField]
    private Button backFromSetButton;

    [SerializeField]
    private GameObject itemDetailContainer;
    [SerializeField]
    private GameObject setDetailContainer;
    [SerializeField]
    private Text setName;
    [SerializeField]
    private Text itemName;
    [SerializeField]
    private Button setButton;

    /// <summary>
    /// Pool of item clones; it grows to the longest list loaded and never shrinks.
    /// </summary>
    private List<GUIShopItem> storeItemObjects = new List<GUIShopItem>();

    /// <summary>
    /// Highlights only the row whose id matches the equipped item.
    /// </summary>
    private void SetEquipedBackgroundColor()
    {
        for (int i = 0; i < storeItemObjects.Count; ++i)
        {
            if (storeItemObjects[i].ItemId == equipedItem)
            {
                storeItemObjects[i].Selected();
            }
            else
            {
                storeItemObjects[i].Deselected();
            }
        }
    }

    /// <summary>
    /// In the set view only Back and Buy Set can appear. In the type view, Equip, Buy and Unequip
    /// follow from the selected and equipped items.
    /// </summary>
    private void SetButtons()
    {
        if (!string.IsNullOrEmpty(selectedSet))
        {
            backFromSetButton.gameObject.SetActive(true);
            equipButton.gameObject.SetActive(false);
            buyButton.gameObject.SetActive(false);
            unequipButton.gameObject.SetActive(false);
            setButton.gameObject.SetActive(false);

            // The set is offered while it is for sale and some item of it is not owned yet.
            var setStoreItem = Store.GetStoreItem(selectedSet);
            var setOwned = ItemDescriptorManager.GetItemDescriptors(selectedSet).TrueForAll(item => Store.OwnItem(item.ItemId));
            if (setStoreItem != null)
            {
                // A non-zero ActionPrice replaces the price: ActionPrice 300 shows "300", while
                // ActionPrice 0 with Price 500 shows "500".
                buySetButtonPriceText.text = setStoreItem.ActionPrice > 0 ? setStoreItem.ActionPrice.ToString() : setStoreItem.Price.ToString();
            }
            buySetButton.gameObject.SetActive(setStoreItem != null && setStoreItem.Available && !setOwned);
        }
        else
        {
            setButton.gameObject.SetActive(true);
            backFromSetButton.gameObject.SetActive(false);
            buySetButton.gameObject.SetActive(false);

            // Unequip is offered only for a non-default equipped item, since default items are the
            // fallback.
            unequipButton.gameObject.SetActive(!string.IsNullOrEmpty(equipedItem) && !ItemDescriptorManager.DEFAULTITEMS.ContainsValue(equipedItem));

            // No selection, or a selection that is already equipped, shows neither button. An
            // owned selection shows Equip. An unowned one shows Buy only when the store lists it.
            if (string.IsNullOrEmpty(selectedItem))
            {
                equipButton.gameObject.SetActive(false);
                buyButton.gameObject.SetActive(false);
            }
            else if (equipedItem == selectedItem)
            {
                equipButton.gameObject.SetActive(false);
                buyButton.gameObject.SetActive(false);
            }
            else if (Store.OwnItem(selectedItem))
            {
                equipButton.gameObject.SetActive(true);
                buyButton.gameObject.SetActive(false);
            }
            else
            {
                var storeItem = Store.GetStoreItem(selectedItem);
                if (storeItem != null)
                {
                    buyButtonPriceText.text = storeItem.ActionPrice > 0 ? storeItem.ActionPrice.ToString() : storeItem.Price.ToString();
                    equipButton.gameObject.SetActive(false);
                    buyButton.gameObject.SetActive(true);
                }
                else
                {
                    equipButton.gameObject.SetActive(false);
                    buyButton.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Shows the item's name, plus its set name when the item belongs to a set.
    /// </summary>
    private void SetItemDescription(string itemId)
    {
        var itemDescriptor = ItemDescriptorManager.GetItemDescriptor(itemId);

        itemDetailContainer.SetActive(true);
        itemName.text = itemDescriptor.ItemName;

        if (!string.IsNullOrEmpty(itemDescriptor.SetId))
        {
            setName.text = itemDescriptor.SetName;
            setDetailContainer.SetActive(true);
        }
        else
        {
            setDetailContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Records the type so later reloads and unequips act on it.
    /// </summary>
    public void LoadItems(ItemDescriptor.ItemType type)
    {
        equipItemType = type;
        var itemDescriptors = ItemDescriptorManager.GetItemDescriptors(type);
        LoadItems(itemDescriptors);
    }

    /// <summary>
    /// Leaves equipItemType unchanged, so leaving the set view returns to the earlier type.
    /// </summary>
    public void LoadItems(string setId)
    {
        var itemDescriptors = ItemDescriptorManager.GetItemDescriptors(setId);
        LoadItems(itemDescriptors);
    }

    /// <summary>
    /// Outside a set view the equipped and selected ids are reset and recomputed from the user's
    /// EquipedItems. Inside a set view they are kept, so the selection survives the round trip. The
    /// pool grows to the list length and extra rows are hidden. For example, 3 items with 5 pooled
    /// rows fill rows 0 to 2 and hide rows 3 and 4.
    /// </summary>
    public void LoadItems(List<ItemDescriptor> itemDescriptors)
    {
        if(string.IsNullOrEmpty(selectedSet))
        { 
            equipedItem = string.Empty;
            selectedItem = string.Empty;
        }

        itemDetailContainer.SetActive(false);

        if (itemDescriptors != null)
        {
            storeInformationText.gameObject.SetActive(false);
            storeInformationText.text = string.Empty;

            if (storeItemObjects.Count < itemDescriptors.Count)
            {
                for (int i = storeItemObjects.Count; i < itemDescriptors.Count; ++i)
                {
                    var shopItem = Instantiate(storeItemObject);
                    shopItem.transform.SetParent(storeItemObject.transform.parent, false);
                    storeItemObjects.Add(shopItem);
                }
            }

            for (int i = 0; i < itemDescriptors.Count; ++i)
            {
                var itemDescriptor = itemDescriptors[i];

                var storeItem = Store.GetStoreItem(itemDescriptor.ItemId);
                // Default items count as owned even when the store does not list them as owned.
                var ownItem = Store.OwnItem(itemDescriptor.ItemId) || ItemDescriptorManager.DEFAULTITEMS.ContainsValue(itemDescriptor.ItemId);
                var itemEquiped = LoggedUser.Current.UserData.EquipedItems.Contains(itemDescriptor.ItemId);

                // If several listed items are in EquipedItems, the last one becomes equipedItem.
                if (itemEquiped && string.IsNullOrEmpty(selectedSet))
                {
                    equipedItem = itemDescriptor.ItemId;
                    SetItemDescription(equipedItem);
                }

                // SelectedItem is passed as each row's click handler.
                storeItemObjects[i].SetValues(itemDescriptor, storeItem, ownItem, itemEquiped, SelectedItem);
                storeItemObjects[i].gameObject.SetActive(true);
            }

            for (int i = itemDescriptors.Count; i < storeItemObjects.Count; ++i)
            {
                storeItemObjects[i].gameObject.SetActive(false);
            }
        }
        else
        {
            // A null list hides every row and shows an empty-section message instead.
            for (int i = 0; i < storeItemObjects.Count; ++i)
            {
                storeItemObjects[i].gameObject.SetActive(false);
            }

            storeInformationText.gameObject.SetActive(true);
            storeInformationText.text = "There are no items in this section.";
        }

        SetEquipedBackgroundColor();
        SetButtons();
    }

    /// <summary>
    /// The description always follows the click. In a set view the preview, selection and buttons
    /// stay unchanged, because the character already wears the whole set.
    /// </summary>
    public void SelectedItem(string itemId)
    {
        SetItemDescription(itemId);

        if (string.IsNullOrEmpty(selectedSet))
        {
            selectedItem = itemId;
            SetButtons();

            character.EquipItem(itemId);
        }
    }

    /// <summary>
    /// Needs a selected item that belongs to a set. The character is stripped and dressed in every
    /// set item, and the list switches to that set.
    /// </summary>
    public void SelectSet()
    {
        if (!string.IsNullOrEmpty(selectedItem))
        {
            var itemDescriptor = ItemDescriptorManager.GetItemDescriptor(selectedItem);

            if (!string.IsNullOrEmpty(itemDescriptor.SetId))
            {
                selectedSet = itemDescriptor.SetId;

                character.UnequipAll();

                var itemDescriptors = ItemDescriptorManager.GetItemDescriptors(selectedSet);

                for (int i = 0; i < itemDescriptors.Count; ++i)
                {
                    character.EquipItem(itemDescriptors[i].ItemId);
                }

                LoadItems(itemDescriptors);
                SetButtons();
            }
        }
    }

    /// <summary>
    /// The set is cleared before LoadItems so the equipped and selected ids are recomputed. The
    /// selection is saved first because that reset empties it. The character is re-dressed from the
    /// saved EquipedItems, and reselecting restores the earlier preview and description.
    /// </summary>
    public void DeselectSet()
    {
        selectedSet = null;
        var lastSelectedItem = selectedItem;

        character.UnequipAll();

        for (int i = 0; i < LoggedUser.Current.UserData.EquipedItems.Count; ++i)
        {
            character.EquipItem(LoggedUser.Current.UserData.EquipedItems[i]);
        }

        LoadItems(equipItemType);

        if (!string.IsNullOrEmpty(lastSelectedItem))
        {
            SelectedItem(lastSelectedItem);
        }

        SetButtons();
    }

    /// <summary>
    /// Undoes a preview: if the previewed item differs from the saved one, the saved item is worn
    /// again. If nothing of this type is saved, the type is removed instead.
    /// </summary>
    public void ApplyEquipedItem()
    {
        if (!string.IsNullOrEmpty(selectedSet))
        {
            DeselectSet();
        }
        
        if (selectedItem != equipedItem)
        {
            if (string.IsNullOrEmpty(equipedItem))
            {
                character.UnEquipItem(equipItemType);
            }
            else
            {
                character.EquipItem(equipedItem);
            }
        }
    }

    /// <summary>
    /// Swaps the old equipped id for the selected one in the user's list and saves. The character
    /// is dressed only if the preview did not already put the item on.
    /// </summary>
    public void EquipSelected()
    {
        if (!string.IsNullOrEmpty(selectedItem) && selectedItem != equipedItem)
        {
            if(!string.IsNullOrEmpty(equipedItem))
            {
                LoggedUser.Current.UserData.EquipedItems.Remove(equipedItem);
            }

            if(!character.IsItemEquiped(selectedItem))
            {
                character.EquipItem(selectedItem);
            }

            equipedItem = selectedItem;
            SetEquipedBackgroundColor();
            SetButtons();

            LoggedUser.Current.UserData.EquipedItems.Add(equipedItem);
            LoggedUser.Current.SaveUser();
        }
    }

    /// <summary>
    /// Removes the equipped item, then falls back to the type's default item when one exists. The
    /// default is added to the saved list only if it is not already there.
    /// </summary>
    public void Unequip()
    {
        if (!string.IsNullOrEmpty(equipedItem))
        {
            LoggedUser.Current.UserData.EquipedItems.Remove(equipedItem);
            // Logs each remaining equipped id.
            foreach(var item in LoggedUser.Current.UserData.EquipedItems)
            {
                Debug.Log(item);
            }
            character.UnEquipItem(equipItemType);
            equipedItem = string.Empty;

            if (ItemDescriptorManager.DEFAULTITEMS.ContainsKey(equipItemType))
            {
                var defaultId = ItemDescriptorManager.DEFAULTITEMS[equipItemType];
                if (!LoggedUser.Current.UserData.EquipedItems.Contains(defaultId))
                    LoggedUser.Current.UserData.EquipedItems.Add(defaultId);
                character.EquipItem(defaultId);
                equipedItem = defaultId;
            }

            SetEquipedBackgroundColor();
            SetButtons();

            LoggedUser.Current.SaveUser();
        }
    }

    /// <summary>
    /// On a successful purchase the bought item is equipped and saved, then the dialog closes.
    /// </summary>
    public void Buy()
    {
        GuiGameController.ShowBuyItemDialog(selectedItem, new System.Action<TransactionContext>(delegate(TransactionContext transaction)
        {
            OnPurchase(transaction, delegate
            {
                EquipSelected();
                GuiGameController.Instance.HideBuyItemDialog();
            });
        }));
    }

    /// <summary>
    /// Buys the open set: on success every item of the set is owned and equipped in place of the
    /// items of its type, and the type view comes back.
    /// </summary>
    public void BuySet()
    {
        GuiGameController.ShowBuySetDialog(selectedSet, new System.Action<TransactionContext>(delegate(TransactionContext transaction)
        {
            OnPurchase(transaction, delegate
            {
                foreach (var item in ItemDescriptorManager.GetItemDescriptors(selectedSet))
                {
                    // Removes every equipped id of the same type before adding the set item, so
                    // each type keeps a single equipped entry. For a set of hair and scarf, any
                    // equipped hair and scarf are replaced by the set's.
                    LoggedUser.Current.UserData.EquipedItems.RemoveAll(id => ItemDescriptorManager.GetItemDescriptor(id).Type == item.Type);
                    LoggedUser.Current.UserData.EquipedItems.Add(item.ItemId);
                }
                // Saves once after all set items are written, then returns to the type view, which
                // re-dresses the character from the new list.
                LoggedUser.Current.SaveUser();
                GuiGameController.Instance.HideBuySetDialog();
                DeselectSet();
            });
        }));
    }

    /// <summary>
    /// The bought action runs only on an Ok status, followed by the tutorial step when the tutorial
    /// is active. Listed failures show a message, a cancel does nothing, and any status not listed
    /// here is ignored.
    /// </summary>
    private void OnPurchase(TransactionContext transaction, System.Action bought)
    {
        switch (transaction.Status)
        {
            case TransactionContext.TransactionStatus.Ok:
                bought();

                if(LoggedUser.Current.UserData.TutorialActive)
                    GameTutorialManager.Instance.ProcessTutorialStep(GameTutorialManager.TutorialStepEnum.BuyItemIntroduction);
              
                break;
            case TransactionContext.TransactionStatus.InsufficientFounds:
                GuiGameController.ShowInformationDialog("Insufficient Founds", "Not enough brocoins on your account!", null);
                break;
            case TransactionContext.TransactionStatus.SetOwned:
                GuiGameController.ShowInformationDialog("Set is owned", "This set is already owned.", null);
                break;
            case TransactionContext.TransactionStatus.CanceledByUser:
                break;
            case TransactionContext.TransactionStatus.DatabaseError:
            case TransactionContext.TransactionStatus.UnknownError:
                GuiGameController.ShowInformationDialog("Error", "Sorry an error has occured, try again!", null);
                break;
        }
    }

    /// <summary>
    /// An empty equipped list is seeded with the two default ids in memory, without saving. The
    /// character then wears every id in the list.
    /// </summary>
    public void LoadEquipedItems()
    {
        if(LoggedUser.Current.UserData.EquipedItems.Count == 0)
        {
            LoggedUser.Current.UserData.EquipedItems.Add("defaultScarf");
            LoggedUser.Current.UserData.EquipedItems.Add("defaultHair");
        }

        for (int i = 0; i < LoggedUser.Current.UserData.EquipedItems.Count; ++i)
        {
            character.EquipItem(LoggedUser.Current.UserData.EquipedItems[i]);
        }
    }
}
