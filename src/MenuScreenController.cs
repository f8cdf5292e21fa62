/*
 * Per-screen settings read by MenuNavigationController: screen identity, shared UI and background
 * visibility, camera set, and enter and leave events.
 */
using UnityEngine;
using UnityEngine.Events;

public class MenuScreenController : MonoBehaviour
{
    public MenuScreens screen;
    public bool showTopBar;
    public bool showSeasonBar;
    public bool showFriends;
    public bool showQuests;
    public bool showBackground;
    public int cameraSet;
    public UnityEvent onNavigate;
    public UnityEvent onLeave;
    public Animator menuAnimator;

    private void Start()
    {
    }

    /// <summary>
    /// Deactivates only if this screen is no longer current, so a screen reopened in the meantime
    /// stays visible.
    /// </summary>
    public void HideMenu()
    {
        if (!MenuNavigationController.Instance.IsActive(screen))
        {
            gameObject.SetActive(false);
        }
    }
}
