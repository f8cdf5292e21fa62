using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a list of T as one TItem per entry. Items are cloned from itemTemplate, an inactive child
/// whose parent (a layout group) receives the clones, and are kept for the next InitializeList;
/// items beyond the current entries are hidden.
/// </summary>
public class GUIGroupListController<T, TItem> : MonoBehaviour where TItem : GUIGroupListItemController<T>
{
	[SerializeField]
	private GameObject itemTemplate;

	private List<TItem> items = new List<TItem>();

	private List<T> entries = new List<T>();

	/// <summary>
	/// Each item is bound while hidden and then shown, so its OnEnable already sees its entry.
	/// </summary>
	public void InitializeList(IEnumerable<T> list)
	{
		this.entries = new List<T>(list);

		for (int i = 0; i < this.entries.Count; i++)
		{
			if (i == this.items.Count)
			{
				GameObject itemObject = Instantiate<GameObject>(this.itemTemplate);
				itemObject.transform.SetParent(this.itemTemplate.transform.parent, false);
				this.items.Add(itemObject.GetComponent<TItem>());
			}

			this.items[i].gameObject.SetActive(false);
			this.items[i].InitializeItem(this.entries[i]);
			this.items[i].gameObject.SetActive(true);
		}

		for (int i = this.entries.Count; i < this.items.Count; i++)
		{
			this.items[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Passes each shown item its entry again, e.g. after the entries changed in place.
	/// </summary>
	public void RefreshList()
	{
		for (int i = 0; i < this.entries.Count; i++)
		{
			this.items[i].RefreshItem(this.entries[i]);
		}
	}
}

/// <summary>
/// One row of a GUIGroupListController.
/// </summary>
public abstract class GUIGroupListItemController<T> : MonoBehaviour
{
	public void InitializeItem(T item)
	{
		this.OnInitializeItem(item);
	}

	public void RefreshItem(T item)
	{
		this.OnRefreshItem(item);
	}

	/// <summary>
	/// Binds the row to its entry; items are reused, so everything shown is set here.
	/// </summary>
	protected abstract void OnInitializeItem(T item);

	protected abstract void OnRefreshItem(T item);
}
