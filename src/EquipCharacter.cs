/*
 * On Start, equips each listed id on this object's Character in array order; a later item of the
 * same type replaces an earlier one.
 */
using UnityEngine;

public class EquipCharacter : MonoBehaviour
{
    [SerializeField]
    private string[] equipItems;
    private void Start()
    {
        Character character = GetComponent<Character>();
        for (int i = 0; i<equipItems.Length; i++)
        {
            character.EquipItem(equipItems[i]);
        }
    }
}
