/*
 * Dresses a layered sprite character. Items are created by id, attached part by part to
 * placeholder bones, and tracked by id in a dictionary. Equipping first removes an equipped item
 * of the same type, so EquipItem leaves at most one item per type. Unequipping moves the pieces
 * back under the item, turns hidden placeholder sprites back on and destroys the item. The color
 * setter tints each sprite marked with CharacterColor, and SetCharacterActive shows or hides the
 * body and the items together.
 */
using UnityEngine;
using System.Collections.Generic;

public class Character : MonoBehaviour
{
    private CharacterColor[] characterColorables;
    /// <summary>
    /// Added to the sorting order of every sprite and particle renderer of an item as it is
    /// equipped, so items draw in this character's own layer range; e.g. item order 3 with offset
    /// 100 becomes 103.
    /// </summary>
    public int orderLayerOffset = 0;
    public GameObject Body;


    public GameObject hatAndHairPlaceholder;
    public GameObject glassesPlaceholder;
    public GameObject scarfPlaceholder;
    public GameObject neckPlaceholder;
    public GameObject bodyPlaceholder;
    public GameObject leftArmPlaceholder;
    public GameObject rightArmPlaceholder;
    public GameObject leftForearmPlaceholder;
    public GameObject rightForearmPlaceholder;
    public GameObject leftHandPlaceholder;
    public GameObject rightHandPlaceholder;
    public GameObject leftThighPlaceholder;
    public GameObject rightThighPlaceholder;
    public GameObject leftCalfPlaceholder;
    public GameObject rightCalfPlaceholder;
    public GameObject leftShoePlaceholder;
    public GameObject rightShoePlaceholder;
    public GameObject indicator;

    /// <summary>
    /// Keyed by item id; EquipItem removes any item of the same type before adding, so each type
    /// appears at most once.
    /// </summary>
    private Dictionary<string, EquipableItem> equipedItems = new Dictionary<string, EquipableItem>();
    public IEnumerable<string> EquipedItems
    {
        get
        {
            return equipedItems.Keys;
        }
    }

    private Color characterColor;
    public Color CharacterColor
    {
        set
        {
            characterColor = value;
            // Includes inactive children, so hidden parts are tinted too; each object with
            // CharacterColor needs a SpriteRenderer, because the GetComponent result is used
            // without a null check.
            CharacterColor[] characterColorables = GetComponentsInChildren<CharacterColor>(true);
            for (int i = 0; i<characterColorables.Length; i++)
            {
                characterColorables[i].GetComponent<SpriteRenderer>().color = value;
            }
        }

        get
        {
            return characterColor;
        }
    }

    private void Awake()
    {
    }

    public bool IsItemEquiped(string itemId)
    {
        return equipedItems.ContainsKey(itemId);
    }

    /// <summary>
    /// Toggles the body and the root of each equipped item, so the whole dressed character appears
    /// or disappears at once.
    /// </summary>
    public void SetCharacterActive(bool value)
    {
        Body.SetActive(value);
        foreach (KeyValuePair<string, EquipableItem> kvp in equipedItems)
        {
            kvp.Value.gameObject.SetActive(value);
        }
    }

    public void EquipItem(string itemId)
    {
        // A null result means the id could not be loaded; the else branch logs it and the
        // character is left unchanged.
        EquipableItem item = EquipableItem.CreateItem(itemId);
        if (item != null)
        {
            item.SetItemScale(this);
            // Runs before the new item is added, so an equipped item of the same type is replaced,
            // not stacked.
            UnEquipItem(item.ItemDescriptor.Type);
            SpriteRenderer[] itemRenderers = item.GetComponentsInChildren<SpriteRenderer>(true);
            for (int i = 0; i < itemRenderers.Length; i++)
            {
                SpriteRenderer itemRenderer = itemRenderers[i];
                itemRenderer.sortingOrder += orderLayerOffset;
            }
            ParticleSystemRenderer[] itemParticleSystemRenderers = item.GetComponentsInChildren<ParticleSystemRenderer>(true);
            for (int i = 0; i < itemParticleSystemRenderers.Length; i++)
            {
                ParticleSystemRenderer itemParticleSystemRenderer = itemParticleSystemRenderers[i];
                itemParticleSystemRenderer.sortingOrder += orderLayerOffset;
            }


            foreach (KeyValuePair<EquipableItem.ItemPart, GameObject> kvp in item.ItemObjects)
            {
                GameObject placeholder = GetPlaceholder(kvp.Key);
                // Items that hide the default object switch off the placeholder's own sprite, so
                // only the item piece shows at that bone.
                if (item.HideDefaultObject)
                {
                    SpriteRenderer placeholderRenderer = placeholder.GetComponent<SpriteRenderer>();
                    if (placeholderRenderer != null)
                    {
                        placeholderRenderer.enabled = false;
                    }
                }
                if (kvp.Value != null)
                {
                    // SetParent keeps world scale by default and would rewrite localScale, so the
                    // scale is saved and restored; position and rotation are then zeroed so the
                    // piece sits exactly on the placeholder.
                    Vector3 scale = kvp.Value.transform.localScale;
                    kvp.Value.transform.SetParent(placeholder.transform);
                    kvp.Value.transform.localScale = scale;
                    kvp.Value.transform.localPosition = Vector3.zero;
                    kvp.Value.transform.localRotation = Quaternion.identity;
                }
            }
            equipedItems.Add(itemId, item);
        }
        else
        {
            Debug.LogError("Item was not loaded. Item id:" + itemId);
        }
    }

    /// <summary>
    /// Removes the first equipped item whose type matches; if none matches, nothing happens.
    /// </summary>
    public void UnEquipItem(ItemDescriptor.ItemType itemType)
    {
        foreach (KeyValuePair<string, EquipableItem> kvp in equipedItems)
        {
            if (kvp.Value.ItemDescriptor.Type == itemType)
            {
                foreach (KeyValuePair<EquipableItem.ItemPart, GameObject> item in kvp.Value.ItemObjects)
                {
                    GameObject placeholder = GetPlaceholder(item.Key);
                    if (item.Value != null)
                    {
                        // Pieces go back under the item's root so that the DestroyImmediate below
                        // removes them together with it.
                        item.Value.transform.SetParent(kvp.Value.transform);
                    }
                    // Only items that hid the placeholder sprite turn it back on.
                    if (kvp.Value.HideDefaultObject)
                    {
                        SpriteRenderer placeholderRenderer = placeholder.GetComponent<SpriteRenderer>();
                        if (placeholderRenderer != null)
                        {
                            placeholderRenderer.enabled = true;
                        }
                    }
                }
                // The loop breaks right after the removal, since changing the dictionary
                // invalidates the foreach enumerator.
                equipedItems.Remove(kvp.Key);
                DestroyImmediate(kvp.Value.gameObject);
                break;
            }
        }
    }

    /// <summary>
    /// Types are gathered first and removed in a second loop because UnEquipItem changes the
    /// dictionary being iterated; e.g. keeping ["hat1"] with hat1 and scarf2 equipped collects only
    /// scarf2's type.
    /// </summary>
    public void UnequipExcept(string[] itemIds)
    {
        List<ItemDescriptor.ItemType> typesForUnequipping = new List<ItemDescriptor.ItemType>(equipedItems.Keys.Count);
        foreach (KeyValuePair<string, EquipableItem> kvp in equipedItems)
        {
            bool add = true;
            for (int i = 0; i < itemIds.Length; i++)
            {
                if (itemIds[i] == kvp.Key)
                {
                    add = false;
                }
            }
            if (add)
            {
                typesForUnequipping.Add(kvp.Value.ItemDescriptor.Type);
            }
        }

        for (int i = 0; i < typesForUnequipping.Count; i++)
        {
            UnEquipItem(typesForUnequipping[i]);
        }
    }

    /// <summary>
    /// An empty keep list makes the type of every equipped item a removal target.
    /// </summary>
    public void UnequipAll()
    {
        UnequipExcept(new string[0]);
    }

    /// <summary>
    /// Maps an item part to its placeholder object; any part without a case falls back to Body.
    /// </summary>
    private GameObject GetPlaceholder(EquipableItem.ItemPart itemPart)
    {
        switch (itemPart)
        {
            case EquipableItem.ItemPart.HatAndHair:
                return hatAndHairPlaceholder;
            case EquipableItem.ItemPart.Glasses:
                return glassesPlaceholder;
            case EquipableItem.ItemPart.Scarf:
                return scarfPlaceholder;
            case EquipableItem.ItemPart.Neck:
                return neckPlaceholder;
            case EquipableItem.ItemPart.Body:
                return bodyPlaceholder;
            case EquipableItem.ItemPart.LeftArm:
                return leftArmPlaceholder;
            case EquipableItem.ItemPart.LeftForearm:
                return leftForearmPlaceholder;
            case EquipableItem.ItemPart.LeftHand:
                return leftHandPlaceholder;
            case EquipableItem.ItemPart.LeftThigh:
                return leftThighPlaceholder;
            case EquipableItem.ItemPart.LeftCalf:
                return leftCalfPlaceholder;
            case EquipableItem.ItemPart.LeftShoe:
                return leftShoePlaceholder;
            case EquipableItem.ItemPart.RightArm:
                return rightArmPlaceholder;
            case EquipableItem.ItemPart.RightForearm:
                return rightForearmPlaceholder;
            case EquipableItem.ItemPart.RightHand:
                return rightHandPlaceholder;
            case EquipableItem.ItemPart.RightThigh:
                return rightThighPlaceholder;
            case EquipableItem.ItemPart.RightCalf:
                return rightCalfPlaceholder;
            case EquipableItem.ItemPart.RightShoe:
                return rightShoePlaceholder;
            default:
                return Body;
        }
    }
}
