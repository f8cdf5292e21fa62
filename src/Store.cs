/*
 * Client-side cache of the store catalog and the current user's inventory, mirrored to a local
 * file and refreshed from the Azure service. Initialize creates a per-user singleton; with a
 * cached file the store is usable at once and then asks for changes since LastUpdate, otherwise it
 * waits for a first download. ProcessStoreData merges item prices, refetches the inventory when
 * the cached one belongs to another user token, and saves. BuyItem and BuySet map the server's
 * status code to a TransactionContext and add bought items to the in-memory inventory. StoreData
 * keeps non-serialized dictionaries and copies them into arrays around saving and loading.
 */
using System.Linq;
using System;
using System.Collections.Generic;

public sealed class Store {
    private const string STOREDATAFILE = "sdf.gmb";

    private static Store instance;

    /// <summary>
    /// OwnItem, GetStoreItem and GetStoreDeals dereference this through instance, so they need a
    /// loaded or downloaded store first.
    /// </summary>
    StoreData storeData = null;
    string initializeForUserToken;

    public Store(string userToken) {
        this.initializeForUserToken = userToken;
    }

    public static event Action Initialized;

    public static bool IsInitialized { get; private set; }

    private void LoadData() {
        // This local shadows the field; only the else branch copies it into the field.
        StoreData storeData = FileStorage.LoadObjectFromFile<StoreData>(STOREDATAFILE);

        // No data file
        if(storeData == null) {
            // With no cache the store stays uninitialized until StoreCallback succeeds.
            AzureServiceManager.GetStoreItems(true, DateTime.MinValue, StoreCallback);
        } else {
            this.storeData = storeData;
            this.storeData.OnAfterDeserialize();
            IsInitialized = true;

            // Initialized fires here for the cached data and again from StoreCallback after the
            // incremental request, so subscribers can run twice.
            OnInitialize();

            AzureServiceManager.GetStoreItems(false, this.storeData.LastUpdate, StoreCallback);
        }
    }

    private void StoreCallback(AzureServiceResult result) {

        // download new store data
        if(!result.HasError) {
            ProcessStoreData(result.Result);
            IsInitialized = true;
        }

        // Initialized is raised even on a failed request; listeners must check IsInitialized,
        // which stays false when a first download with no cache fails.
        OnInitialize();
    }

    private void ProcessStoreData(JSONObject result) {

        if(storeData == null) {
            storeData = new StoreData();
        }

        // set new time
        storeData.LastUpdate = DateTime.Parse(result["updatetime"].str);

        // Update Inventory
        List<JSONObject> data = result["data"].list;
        for(int i = 0; i < data.Count; i++) {
            string storeId = data[i]["id"].str;
            // New ids are added with default fields and existing entries are updated in place, so
            // items absent from a response keep their old values and nothing is removed.
            if(!storeData.StoreItems().ContainsKey(storeId)) {
                storeData.AddStoreItem(new StoreItem {
                    Id = storeId
                });
            }
            // Numbers arrive as floats and the int cast truncates them, e.g. 49.9 becomes 49.
            storeData.StoreItems()[storeId].Price = (int)data[i]["price"].f;
            storeData.StoreItems()[storeId].ActionPrice = (int)data[i]["actionprice"].f;
            storeData.StoreItems()[storeId].Available = data[i]["available"].b;
        }

        // The inventory is refetched only when the cached one belongs to a different token; for
        // the same user the saved inventory is kept and only the catalog is saved.
        if(storeData.InventoryUserToken != initializeForUserToken) {
            AzureServiceManager.GetUserItems(delegate(AzureServiceResult userItemsResult) {
                if(!userItemsResult.HasError) {
                    // A different token clears the old inventory first, so the list below replaces
                    // it rather than merging.
                    storeData.SetInventoryUserToken(initializeForUserToken);

                    for(int i = 0; i < userItemsResult.Result.Count; i++) {
                        string uniqueId = userItemsResult.Result[i]["id"].str;
                        string id = userItemsResult.Result[i]["storeid"].str;

                        storeData.AddInventoryItem(new InventoryItem {
                            Id = id,
                            UniqueItemId = uniqueId
                        });
                    }
                }

                // Saving also runs on error, so catalog changes persist while the inventory keeps
                // its earlier token, which makes the next load try the fetch again.
                SaveData();
            });
        }
        else
        {
            SaveData();
        }
    }

    private void SaveData() {
        // The dictionaries are NonSerialized, so their contents are copied into the array
        // properties before writing.
        storeData.OnBeforeSerialize();
        FileStorage.SaveObjectToFile(STOREDATAFILE, storeData);
    }

    public static void ReloadUserInventory() {
        // For the same token SetInventoryUserToken does not clear, so new unique ids are merged in
        // and items the server no longer lists stay.
        AzureServiceManager.GetUserItems(delegate(AzureServiceResult userItemsResult) {
            if(!userItemsResult.HasError) {
                instance.storeData.SetInventoryUserToken(instance.initializeForUserToken);

                for(int i = 0; i < userItemsResult.Result.Count; i++) {
                    string uniqueId = userItemsResult.Result[i]["id"].str;
                    string id = userItemsResult.Result[i]["storeid"].str;

                    instance.storeData.AddInventoryItem(new InventoryItem {
                        Id = id,
                        UniqueItemId = uniqueId
                    });
                }
            }

            instance.SaveData();
        });
    }

    public static void ResetStore() {
        // Deleting the file and dropping the instance makes the next Initialize start with no
        // cache; the static IsInitialized flag is left as it was.
        FileStorage.Delete(STOREDATAFILE);
        instance = null;
    }

    private void OnInitialize() {
        if(Initialized != null) {
            Initialized();
        }
    }

    public static void Initialize(string userToken) {
        // An existing instance for the same token is reused without reloading.
        if((instance == null) || (instance.initializeForUserToken != userToken)) {
            instance = new Store(userToken);
            instance.LoadData();
        }
    }

    public static void BuyItem(string itemId, StoreTransactionCallback callback) {
        BuyItem(itemId, null, callback);
    }

    public static void BuyItem(string itemId, string recieptId, StoreTransactionCallback callback) {
        AzureServiceManager.BuyStoreItem(itemId, recieptId, delegate(AzureServiceResult result) {
            if(result.HasError) {
                callback(new TransactionContext(TransactionContext.TransactionStatus.UnknownError, Enumerable.Empty<InventoryItem>()));
            } else {
                // The numeric status is cast straight to the enum; any value outside the listed
                // cases, including CanceledByUser or 3, is reported as UnknownError.
                TransactionContext.TransactionStatus status = (TransactionContext.TransactionStatus)result.Result["status"].n;
                switch(status) {
                    case TransactionContext.TransactionStatus.Ok:
                        string uniqueItemId = result.Result["itemid"].str;
                        InventoryItem invItem = new InventoryItem {
                            Id = itemId,
                            UniqueItemId = uniqueItemId
                        };
                        // The bought item is added in memory only; it reaches the file at the next
                        // SaveData.
                        instance.storeData.AddInventoryItem(invItem);
                        callback(new TransactionContext(status, new InventoryItem[] { invItem }));
                        break;
                    case TransactionContext.TransactionStatus.InsufficientFounds:
                    case TransactionContext.TransactionStatus.DatabaseError:
                    case TransactionContext.TransactionStatus.SetOwned:
                        callback(new TransactionContext(status, Enumerable.Empty<InventoryItem>()));
                        break;
                    default:
                        callback(new TransactionContext(TransactionContext.TransactionStatus.UnknownError, Enumerable.Empty<InventoryItem>()));
                        break;
                }
            }
        });
    }

    public static void BuySet(string setId, StoreTransactionCallback callback) {
        BuySet(setId, null, callback);
    }

    public static void BuySet(string setId, string recieptId, StoreTransactionCallback callback) {
        AzureServiceManager.BuyStoreSet(setId, recieptId, delegate(AzureServiceResult result) {
            if(result.HasError) {
                callback(new TransactionContext(TransactionContext.TransactionStatus.UnknownError, Enumerable.Empty<InventoryItem>()));
            } else {
                TransactionContext.TransactionStatus status = (TransactionContext.TransactionStatus)result.Result["status"].n;
                switch(status) {
                    case TransactionContext.TransactionStatus.Ok:
                        // Each returned entry becomes one inventory item, and the callback
                        // receives all of them.
                        List<JSONObject> data = result.Result["data"].list;

                        InventoryItem[] invItems = new InventoryItem[data.Count];
                        for(int i = 0; i < data.Count; i++) {
                            string uniqueId = data[i]["itemid"].str;
                            string itemStoreId = data[i]["storeid"].str;

                            InventoryItem invItem = new InventoryItem {
                                Id = itemStoreId,
                                UniqueItemId = uniqueId
                            };
                            invItems[i] = invItem;
                            instance.storeData.AddInventoryItem(invItem);
                        }

                        callback(new TransactionContext(status, invItems));
                        break;
                    case TransactionContext.TransactionStatus.InsufficientFounds:
                    case TransactionContext.TransactionStatus.DatabaseError:
                    case TransactionContext.TransactionStatus.SetOwned:
                        callback(new TransactionContext(status, Enumerable.Empty<InventoryItem>()));
                        break;
                    default:
                        callback(new TransactionContext(TransactionContext.TransactionStatus.UnknownError, Enumerable.Empty<InventoryItem>()));
                        break;
                }
            }
        });
    }

    public static bool OwnItem(string storeId) {
        return instance.storeData.OwnItem(storeId);
    }

    public static StoreItem GetStoreItem(string storeId) {
        if(instance.storeData.StoreItems().ContainsKey(storeId)) {
            return instance.storeData.StoreItems()[storeId];
        } else {
            return null;
        }
    }

    public static List<StoreItem> GetStoreDeals() {
        return instance.storeData.StoreItems().Values.Where(item => item.ActionPrice > 0).ToList();
    }
}

[Serializable]
public class StoreData {
    string inventoryUserToken;
    /// <summary>
    /// Owned store ids back OwnItem, while inventory is keyed by unique item id so several copies
    /// of one store item can coexist.
    /// </summary>
    HashSet<string> inventoryStoreId = new HashSet<string>();

    [NonSerialized]
    Dictionary<string, InventoryItem> inventory = new Dictionary<string, InventoryItem>();
    [NonSerialized()]
    Dictionary<string, StoreItem> items = new Dictionary<string, StoreItem>();

    public StoreData() {
        
    }

    // Serialize

    public InventoryItem[] SerializedInventory { get; set; }
    public StoreItem[] SerializedStoreItems { get; set; }

    public Dictionary<string, StoreItem> StoreItems() {
        return items;
    }

    public Dictionary<string, InventoryItem> Inventory() {
        return inventory;
    }

    // Implementation

    public DateTime LastUpdate { get; set; }

    public string InventoryUserToken {
        get {
            return inventoryUserToken;
        }
    }

    public void SetInventoryUserToken(string inventoryUserToken) {
        // The same token is a no-op; any different token, null included, clears the inventory
        // first.
        if (this.inventoryUserToken != inventoryUserToken){
            ClearInventory();
            this.inventoryUserToken = inventoryUserToken;
        }
        
    }

    public void ClearInventory() {
        inventory.Clear();
        inventoryStoreId.Clear();
        inventoryUserToken = null;
    }

    public void AddInventoryItem(InventoryItem item) {
        // Duplicate unique ids are ignored.
        if(!inventory.ContainsKey(item.UniqueItemId)) {
            inventory.Add(item.UniqueItemId, item);
            inventoryStoreId.Add(item.Id);
        }
    }

    public void RemoveInventoryItem(InventoryItem item) {
        if(inventory.ContainsKey(item.UniqueItemId)) {
            inventory.Remove(item.UniqueItemId);
            // The store id stays owned while another copy of the item remains.
            if (!inventory.Values.Any(i => i.Id == item.Id))
                inventoryStoreId.Remove(item.Id);
        }
    }

    public void AddStoreItem(StoreItem item) {
        // The first entry for an id wins, which is why ProcessStoreData updates fields through the
        // dictionary instead of re-adding.
        if(!items.ContainsKey(item.Id)) {
            items.Add(item.Id, item);
        }
    }

    public bool OwnItem(string storeId) {
        return inventoryStoreId.Contains(storeId);
    }

    public void OnAfterDeserialize() {
        if(SerializedStoreItems != null) {
            for(int i = 0; i < SerializedStoreItems.Length; i++) {
                AddStoreItem(SerializedStoreItems[i]);
            }
        }

        if(SerializedInventory != null) {
            for(int i = 0; i < SerializedInventory.Length; i++) {
                AddInventoryItem(SerializedInventory[i]);
            }
        }
    }

    public void OnBeforeSerialize() {
        SerializedStoreItems = items.Values.ToArray();
        SerializedInventory = inventory.Values.ToArray();
    }
}

public class TransactionContext {
    public enum TransactionStatus {
        Ok = 0,
        InsufficientFounds = 1,
        DatabaseError = 2,
        SetOwned = 4,
        CanceledByUser = 5,
        UnknownError = 100
    }

    public TransactionContext(TransactionStatus status, IEnumerable<InventoryItem> items) {
        Status = status;
        // A null sequence leaves Items null; the Store methods always pass an empty sequence
        // instead.
        if(items != null) {
            Items = new List<InventoryItem>(items);
        }
    }

    public TransactionStatus Status { get; private set; }
    public List<InventoryItem> Items { get; private set; }
}

[Serializable]
public class StoreItem {
    public StoreItem() {

    }
    public string Id {
        get;
        set;
    }

    public int Price {
        get;
        set;
    }

    public int ActionPrice {
        get;
        set;
    }

    public bool Available {
        get;
        set;
    }
}

[Serializable]
public class InventoryItem {
    public InventoryItem() {

    }
    public string Id {
        get;
        set;
    }

    public string UniqueItemId {
        get;
        set;
    }
}
