/*
 * Marker component: the Character color setter tints the sprite on each object that carries it.
 */
using UnityEngine;

public class CharacterColor : MonoBehaviour
{
}
