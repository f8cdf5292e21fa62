using System;
using System.Collections.Generic;

/// <summary>
/// Submissions waiting to be sent by AzureServiceManager, saved through FileStorage on every change
/// so they outlive a restart. The manager walks it in passes: CurrentItem, RemoveCurrent once an
/// item is sent, NextItem; when NextItem finds no more the pass ends and the next one starts again
/// at the first item, so items left behind are retried.
/// </summary>
[Serializable]
public class AzureServiceManagerQueue
{
	private const string QUEUEFILE = "asq.gmb";

	private int currentIndex;

	public AzureServiceManagerQueue()
	{
		this.QueueItems = new List<QueueItem>();
	}

	public List<QueueItem> QueueItems { get; set; }

	/// <summary>
	/// The saved queue, or an empty one.
	/// </summary>
	public static AzureServiceManagerQueue LoadQueue()
	{
		AzureServiceManagerQueue queue = FileStorage.LoadObjectFromFile<AzureServiceManagerQueue>(QUEUEFILE);

		if (queue == null)
		{
			queue = new AzureServiceManagerQueue();
		}

		return queue;
	}

	/// <summary>
	/// Null past the end of the queue.
	/// </summary>
	public QueueItem CurrentItem()
	{
		if (this.currentIndex >= 0 && this.currentIndex < this.QueueItems.Count)
		{
			return this.QueueItems[this.currentIndex];
		}

		return null;
	}

	/// <summary>
	/// False at the end of a pass, which also rewinds to the first item.
	/// </summary>
	public bool NextItem()
	{
		this.currentIndex++;

		if (this.currentIndex < this.QueueItems.Count)
		{
			return true;
		}

		this.currentIndex = 0;
		return false;
	}

	/// <summary>
	/// The following item moves into this place, so the position steps back and NextItem reaches it.
	/// </summary>
	public void RemoveCurrent()
	{
		this.QueueItems.RemoveAt(this.currentIndex);
		this.currentIndex--;
		this.SaveQueue();
	}

	public void AddItem(QueueItem item)
	{
		this.QueueItems.Add(item);
		this.SaveQueue();
	}

	public void SaveQueue()
	{
		FileStorage.SaveObjectToFile(QUEUEFILE, this);
	}

	/// <summary>
	/// One backend call: its endpoint, method, the user it belongs to and its values.
	/// </summary>
	[Serializable]
	public class QueueItem
	{
		public string Endpoint { get; set; }

		public AzureServiceManager.HttpType HttpType { get; set; }

		public string UserId { get; set; }

		public StringKeyValuePair[] Data { get; set; }

		/// <summary>
		/// An item without an endpoint, an owner or values can never be sent; the manager drops it.
		/// </summary>
		public bool ValidateItem()
		{
			return !string.IsNullOrEmpty(this.Endpoint) && !string.IsNullOrEmpty(this.UserId) && this.Data != null;
		}
	}
}
