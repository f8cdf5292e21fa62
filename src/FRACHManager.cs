/*
 * Decides when a Unity Ads ad is shown and runs a continuation in either case. Initialize starts a
 * coroutine that polls every half second until the ad service is initialized and ready. Attempt
 * then either skips the ad and counts the skip, or shows an ad and resets the count when it is
 * finished or skipped. With the default constant of 3, at most one attempt in three shows an ad.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;

public class FRACHManager : MonoBehaviour
{
	private static int FRACHCountConstant;

	private static int FRACHCounter;

	private static bool initialized;

	private static bool initializing;

	private static System.Action continueCallback;

	private static FRACHManager instance;

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Needs the instance set in Awake. The counter starts at the constant, so the first attempt
	/// after initialization can show an ad.
	/// </summary>
	public static void Initialize()
	{
		if (!initialized && !initializing)
		{
			FRACHCountConstant = 3;
			FRACHCounter = 3;
			initializing = true;
			instance.StartCoroutine(instance.InitializeRutine());
		}
	}

	public static void Deinitialize()
	{
		initialized = false;
	}

	private IEnumerator InitializeRutine()
	{
		Advertisement.Initialize("YOUR_ADS_GAME_ID", Debug.isDebugBuild);
		while (!Advertisement.isInitialized || !Advertisement.IsReady())
		{
			yield return new WaitForSeconds(0.5f);
		}
		initialized = true;
		initializing = false;
	}

	public static void Adjust(int frachCount)
	{
		FRACHCountConstant = frachCount;
	}

	/// <summary>
	/// The callback runs at once when no ad is shown, and otherwise from HandleShowResult. Example
	/// with constant 3: after a shown ad the counter is 1, the next two attempts raise it to 2 and
	/// 3 without an ad, and the third attempt shows one.
	/// </summary>
	public static void Attempt(string AId, System.Action continueCallback)
	{
		FRACHManager.continueCallback = continueCallback;
		if (!IsReady(AId))
		{
			FRACHCounter++;
			FRACHManager.continueCallback();
		}
		else
		{
			// If this placement is not ready but the default one is, a null id makes Show use the
			// default placement.
			if (!Advertisement.IsReady(AId))
			{
				AId = null;
			}
			ShowOptions showOptions = new ShowOptions();
			showOptions.resultCallback = instance.HandleShowResult;
			Advertisement.Show(AId, showOptions);
		}
	}

	/// <summary>
	/// A failed show leaves the counter unchanged, so the next attempt tries again.
	/// </summary>
	private void HandleShowResult(ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Finished:
		case ShowResult.Skipped:
			FRACHCounter = 1;
			break;
		}
		continueCallback();
	}

	public static bool IsReady()
	{
		return initialized && FRACHCounter >= FRACHCountConstant && Advertisement.IsReady();
	}

	public static bool IsReady(string AId)
	{
		if (string.IsNullOrEmpty(AId))
		{
			return IsReady();
		}
		return initialized && FRACHCounter >= FRACHCountConstant && (Advertisement.IsReady(AId) || Advertisement.IsReady());
	}
}
