// Stand-in for the Android store's licence-verification plug-in (LVL), a component beside LoggedUser.
// No store is here to ask, so it always refuses: the callback runs at once with no licence received,
// and LicenseReceived, Message and Signature stay false and null.
using System;
using UnityEngine;

public class LVLVerifier : MonoBehaviour
{
	public bool LicenseReceived { get; private set; }

	/// <summary>The signed licence response; null when none was received.</summary>
	public string Message { get; private set; }

	/// <summary>The signature of Message; null when none was received.</summary>
	public string Signature { get; private set; }

	public void Verify(int nonce, Action callback)
	{
		LicenseReceived = false;
		Message = null;
		Signature = null;
		if (callback != null)
			callback();
	}
}
