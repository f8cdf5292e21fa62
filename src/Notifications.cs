/*
 * Keeps the signed-in user's notifications. LoadNotifications fetches the list from the service
 * when given a newer timestamp, rebuilds Items from the JSON, groups the entries by type and saves
 * the user. Grouping wraps News and tournament invite entries in subclasses that parse the JSON
 * stored in Message; other types are grouped as is. Each wrapper keeps a reference to its raw
 * entry in Items, so dismissals and the cached news image are written back to the object that gets
 * saved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Notifications
{
	/// <summary>
	/// These are the lists that GetNotificationByType hands out. They are cleared and refilled in
	/// place rather than replaced, so a caller holding one sees later regroupings.
	/// </summary>
	private Dictionary<NotificationType, List<Notification>> notificationsByType;
	private bool isLoading;

	public Notifications()
	{
		Items = new List<Notification>();
		LastNotificationUpdate = System.DateTime.MinValue;

		notificationsByType = new Dictionary<NotificationType, List<Notification>>();
		isLoading = false;
	}

	public List<Notification> Items { get; set; }

	public System.DateTime LastNotificationUpdate { get; set; }

	private void SortNotifications()
	{
		foreach (var notification in notificationsByType)
		{
			notification.Value.Clear();
		}

		for (int i = 0; i < Items.Count; i++)
		{
			Notification notification = Items[i];

			if (!notificationsByType.ContainsKey(notification.Type))
			{
				notificationsByType.Add(notification.Type, new List<Notification>());
			}

			switch (notification.Type)
			{
				case NotificationType.News:
					notificationsByType[notification.Type].Add(new NewsNotification(notification));
					break;
				case NotificationType.TournamentIvite:
					notificationsByType[notification.Type].Add(new TournamentInviteNotification(notification));
					break;
				case NotificationType.FriendRequest:
				default:
					notificationsByType[notification.Type].Add(notification);
					break;
			}
		}
	}

	public List<Notification> GetNotificationByType(NotificationType type)
	{
		// Grouping happens lazily on the first request when Items has entries but no group exists
		// yet.
		if (notificationsByType.Count == 0 && Items.Count > 0)
		{
			SortNotifications();
		}

		// A type with no entries gets an empty list, so callers never receive null.
		if (!notificationsByType.ContainsKey(type))
		{
			notificationsByType.Add(type, new List<Notification>());
		}

		return notificationsByType[type];
	}

	//Load notifications
	public void LoadNotifications(System.DateTime lastNotificationUpdate)
	{
		// Only a strictly newer timestamp starts a request, and only one request runs at a time.
		if (!isLoading && LastNotificationUpdate < lastNotificationUpdate)
		{
			isLoading = true;
			AzureServiceManager.GetNotifications(new AzureServiceCallback(result => {

				if (!result.HasError && result.Result.IsArray)
				{
					// The stored timestamp advances only on success, so after an error the same
					// timestamp can be retried once isLoading clears below.
					LastNotificationUpdate = lastNotificationUpdate;
					LoggedUser.Current.UserData.NewNotifications = true;

					Items.Clear();
					for (int i = 0; i < result.Result.list.Count; i++)
					{
						JSONObject notificationJson = result.Result.list[i];
						System.DateTime created;
						// A date that fails to parse leaves created as DateTime.MinValue.
						System.DateTime.TryParse(notificationJson["created"].str, out created);

						// Entries whose numeric type is not in NotificationType are dropped; for
						// example, type 7 is skipped while 2 becomes News.
						if (System.Enum.IsDefined(typeof(NotificationType), (int)notificationJson["type"].n))
						{
							Items.Add(new Notification
							{
								Id = notificationJson["id"].str,
								Type = (NotificationType)(int)notificationJson["type"].n,
								Message = notificationJson["message"].str,
								IsDismissed = notificationJson["isdismissed"].n == 1,
								Created = created.ToUniversalTime()
							});
						}
					}

					SortNotifications();
					LoggedUser.Current.SaveUser();
					LoggedUser.Current.onNotificationsUpdate.Invoke();
				}
				isLoading = false;
			}));
		}
	}

	//Nested classes and enums ----------------------------------------------

	[System.Serializable]
	public class Notification
	{
		public string Id { get; set; }
		public NotificationType Type { get; set; }
		public string Message { get; set; }
		public bool IsDismissed { get; set; }
		public System.DateTime Created { get; set; }

		public bool Processing { get; set; }

		/// <summary>
		/// Processing is copied too, so a wrapper starts with the raw entry's full state.
		/// </summary>
		public void CopyTo(Notification notification)
		{
			notification.Id = Id;
			notification.Type = Type;
			notification.Message = Message;
			notification.IsDismissed = IsDismissed;
			notification.Created = Created;
			notification.Processing = Processing;
		}

		public virtual void DismissNotification()
		{
			// Processing marks a request in flight and is cleared on any reply, while IsDismissed
			// is set only when the service reports no error.
			Processing = true;
			AzureServiceManager.DismissNotification(Id, new AzureServiceCallback(result => 
			{
				Processing = false;

				if(!result.HasError)
				{
					IsDismissed = true;
				}
				
				LoggedUser.Current.SaveUser();
			}));
		}
	}

	public class NewsNotification : Notification
	{
		private Notification notification;
		private JSONObject jsonData;
		private string imageUrl;

		public enum ButtonLinkType
		{
			Unkown = 0,
			ExternalLink = 1,
			RegisterTournament = 2,
		}

		public NewsNotification(Notification notification)
		{
			this.notification = notification;
			notification.CopyTo(this);
			Initialize();
		}

		public Color TitleColor { get; private set; }
		public string Title { get; private set; }
		public string SubTitle { get; private set; }
		public string Text { get; private set; }
		public Texture2D Image { get; private set; }
		public bool IsReady { get; private set; }

		public ButtonLinkType ButtonType { get; private set; }
		public string ButtonText { get; private set; }
		public string ButtonUrl { get; private set; }

		public override void DismissNotification()
		{
			// Forwards to the raw entry, which sends the request, while this wrapper is marked
			// dismissed at once without waiting for the reply.
			notification.DismissNotification();
			IsDismissed = true;
		}

		private void Initialize()
		{
			// Quotes in Message may arrive escaped as a backslash plus quote; they are turned back
			// into plain quotes before parsing.
			jsonData = new JSONObject(notification.Message.Replace(@"\""", "\""), false);

			Color color;

			ColorUtility.TryParseHtmlString(jsonData["titlecolor"].str, out color);
			Title = jsonData["title"].str;
			SubTitle = jsonData["subtitle"].str;
			Text = jsonData["text"].str;
			imageUrl = jsonData["image"].str;
			// A button type outside ButtonLinkType falls back to Unkown; for example, 5 gives
			// Unkown and 2 gives RegisterTournament.
			ButtonType = System.Enum.IsDefined(typeof(ButtonLinkType), (int)jsonData["buttontype"].n) ? (ButtonLinkType)(int)jsonData["buttontype"].n : ButtonLinkType.Unkown;
			ButtonText = jsonData["buttontext"].str;
			ButtonUrl = jsonData["buttonurl"].str;

			TitleColor = color;

			LoadImage();
		}

		private void LoadImage()
		{
			// A cached base64 image decodes at once. Otherwise IsReady stays false while a
			// coroutine downloads the image, hosted on the current user object because this plain
			// class cannot run one itself.
			if(jsonData.HasField("imagedata"))
			{
				// The 2x2 size is only a starting size, since LoadImage resizes the texture to the
				// decoded image.
				var texture = new Texture2D(2, 2);
				texture.LoadImage(System.Convert.FromBase64String(jsonData["imagedata"].str));

				Image = texture;
				IsReady = true;
			}
			else
			{
				IsReady = false;
				LoggedUser.Current.StartCoroutine(LoadImageRoutine());
			}
		}

		private IEnumerator LoadImageRoutine()
		{
			var request = new WWW(imageUrl);
			yield return request;
			var texture = new Texture2D(2, 2);
			// On a failed download, or an answer that is no image, IsReady stays false and nothing
			// is saved.
			if (string.IsNullOrEmpty(request.error) && texture.LoadImage(request.bytes))
			{


				Image = texture;
				// Caches the download as base64 PNG in the raw entry's Message and saves it, so
				// the next wrapper built from that entry takes the synchronous path above.
				jsonData.AddField("imagedata", System.Convert.ToBase64String(Image.EncodeToPNG()));
				notification.Message = jsonData.ToString();
				LoggedUser.Current.SaveUser();

				IsReady = true;
			}
			else
			{
				UnityEngine.Object.Destroy(texture);
			}
		}

	}

	public class TournamentInviteNotification : Notification
	{
		public enum Status
		{
			Unkown = -1,
			Invited = 0,
			Confirmed = 1,
			Declined = 2,
			Closed = 3,
		}

		private Notification notification;
		private JSONObject jsonData;

		public TournamentInviteNotification(Notification notification)
		{
			this.notification = notification;
			notification.CopyTo(this);
			Initialize();
		}

		public string TournamentId { get; private set; }
		public string InviteId { get; private set; }
		public Status InviteStatus { get; private set; }

		public override void DismissNotification()
		{
			notification.DismissNotification();
			IsDismissed = true;
		}

		private void Initialize()
		{
			jsonData = new JSONObject(notification.Message.Replace(@"\""", "\""), false);

			TournamentId = jsonData["tournamentid"].str;
			InviteId = jsonData["inviteid"].str;
			// A status outside the enum becomes Unkown.
			InviteStatus = System.Enum.IsDefined(typeof(Status), (int)jsonData["status"].n) ? (Status)(int)jsonData["status"].n : Status.Unkown;
		}

		public void AcceptInvitation()
		{
			Processing = true;

			// Sends 1 to accept, matching Confirmed in Status. On success Processing stays true
			// and user data is resynced; only an error clears Processing.
			AzureServiceManager.TournamentProcessInvite(InviteId, 1, new AzureServiceCallback(inviteResult =>
			{
				if (!inviteResult.HasError)
				{
					LoggedUser.Current.SyncUserData();
				}
				else
				{
					Processing = false;
				}
	

			}));
		}

		public void DeclineInvitation()
		{
			Processing = true;

			// Same flow as AcceptInvitation, with 2, matching Declined.
			AzureServiceManager.TournamentProcessInvite(InviteId, 2, new AzureServiceCallback(inviteResult =>
			{
				if (!inviteResult.HasError)
				{
					LoggedUser.Current.SyncUserData();
				}
				else
				{
					Processing = false;
				}

			}));
		}
	}

	/// <summary>
	/// The numeric values are the type numbers read from the service; LoadNotifications drops any
	/// other number.
	/// </summary>
	public enum NotificationType
	{
		Unknown = 0,
		FriendRequest = 1,
		News = 2,
		TournamentIvite = 3,
	}

}
