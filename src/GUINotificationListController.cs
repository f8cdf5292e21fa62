/*
 * Specializes the generic group list for notifications, shown by friend-request notification
 * controllers.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUINotificationListController : GUIGroupListController<Notifications.Notification, GUIFriendRequestNotificationController>
{

}
