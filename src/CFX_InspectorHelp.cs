/*
 * Holds a help title, text, message type and a lock flag that a context menu command clears.
 */
using UnityEngine;

public class CFX_InspectorHelp : MonoBehaviour
{

#region Public methods and variables
	public
	bool Locked;
	public
	string Title;
	public
	string HelpText;
	public
	int MsgType;
#endregion

#region Private methods
	[ContextMenu ("Unlock editing")]
	void Unlock ()
	{
			Locked = false;
	}
#endregion
}
