/*
 * Keeps this transform turned with a physics cape bone, plus the z angle it had at Awake. Start
 * looks up the hierarchy for a Character. Without one, the bone's rotation is copied as it is.
 * With one, the character's y rotation (its facing) is kept and only the z angle follows the bone.
 */
using UnityEngine;

public class CapeBoneBinder : MonoBehaviour
{
    private Character character;
    public float offsetAngle;
    public Rigidbody2D capeBone;
    private void Awake()
    {
        offsetAngle = transform.rotation.eulerAngles.z;
    }

    private void Start()
    {
        character = GetParentCharacter(transform);
    }

    /// <summary>
    /// Recursive walk from this transform through each parent to the root; it returns null when no
    /// ancestor has a Character.
    /// </summary>
    private Character GetParentCharacter(Transform transform)
    {
        Character character = transform.GetComponent<Character>();
        if (character != null)
        {
            return character;
        }
        else
        {
            if (transform.parent == null)
            {
                return null;
            }
            else
            {
                return GetParentCharacter(transform.parent);
            }
        }
    }

    private void Update()
    {
        if (character == null)
        {
            transform.rotation = Quaternion.Euler(capeBone.transform.rotation.eulerAngles + new Vector3(0.0f, 0.0f, offsetAngle));
            return;
        }

        // The bone's z is combined with the character's y turn, so that the z taken back out
        // matches a flipped character.
        Quaternion capeRot = Quaternion.Euler(0.0f, 0.0f, capeBone.transform.rotation.eulerAngles.z) * Quaternion.AngleAxis(character.transform.rotation.eulerAngles.y, Vector3.up);
        transform.rotation = Quaternion.Euler(0.0f, character.transform.rotation.eulerAngles.y, capeRot.eulerAngles.z + offsetAngle);
    }

}
