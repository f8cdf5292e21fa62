using UnityEngine;

// Callbacks that several classes take or raise.

/// <summary>
/// Answer of one backend call (AzureServiceManager); runs once per call.
/// </summary>
public delegate void AzureServiceCallback(AzureServiceResult result);

/// <summary>
/// Backend call wrapped to hand over only the field the caller needs, or null on error.
/// </summary>
public delegate void AzureServiceCallback<T>(T result);

public delegate void InformationDialogCallback();

public delegate void InformationDialogYesNoCallback(bool result);

public delegate void AudioFinishedCallback();

public delegate void BackgroundAudioSourceStartCallback(AudioSource audioSource);

public delegate void InterpolationEventHandler(int eventId, ExitGames.Client.Photon.Hashtable data);

public delegate void StoreTransactionCallback(TransactionContext transaction);
