/*
 * On start, rebuilds the world section container shown in the menu and scales its parent up 2.6
 * times on every axis.
 */
using UnityEngine;

public class GUIMenuScene : MonoBehaviour 
{
    [SerializeField] private WorldSectionContainer sectionContainer = null;

    [SerializeField] private Character character;

    private void Start () 
    {
        this.sectionContainer.Recreate();
        this.sectionContainer.transform.parent.localScale = new Vector3(2.6f, 2.6f, 2.6f);
    }
}
