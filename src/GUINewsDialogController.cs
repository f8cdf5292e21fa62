/*
 * Shows a series of news notifications one after another in an animated dialog. Initialize starts
 * at the first one and loads its title, color, subtitle, image and button text. Next dismisses the
 * current news and then either loads the following one or raises onClose after the last. Action
 * performs the current news item's button: it opens its link, or it dismisses the news, closes and
 * goes to the tournament menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GUINewsDialogController : MonoBehaviour 
{
    [SerializeField] private Text title = null;
    [SerializeField] private Text subtitle = null;
    [SerializeField] private Outline titlecolor = null;
    [SerializeField] private Text actionButtonText = null;
    [SerializeField] private Text nextButtonText = null;
    [SerializeField] private Image image = null;
    [SerializeField] private Animator dialogAnimator = null;

    public UnityEvent onClose;

	private Notifications.NewsNotification[] notifications;

    private int currentIndex;

    private Sprite newsSprite;

    public Notifications.NewsNotification CurrentNewsNotification
    {
        // Indexing throws if notifications is empty or not yet set, so Initialize needs at least
        // one entry.
        get { return this.notifications[currentIndex]; }
    }

    public void Initialize(Notifications.NewsNotification[] notifications)
    {
        this.currentIndex = 0;
        this.notifications = notifications;
        this.Loadnews(this.CurrentNewsNotification);
    }

    public void Action()
    {
        switch (this.CurrentNewsNotification.ButtonType)
        {
            case Notifications.NewsNotification.ButtonLinkType.Unkown:
                break;
            case Notifications.NewsNotification.ButtonLinkType.ExternalLink:
                Application.OpenURL(this.CurrentNewsNotification.ButtonUrl);
                break;
            case Notifications.NewsNotification.ButtonLinkType.RegisterTournament:
                this.CurrentNewsNotification.DismissNotification();
                this.Close();
                MenuNavigationController.Instance.NavigateToSeasonTournamentNextMenu();
                break;
            default:
                break;
        }

    }

    public void Next()
    {
        // Every news item passed with Next is dismissed, the last one included, before the dialog
        // closes.
        this.CurrentNewsNotification.DismissNotification();
        // With 2 news items, index 0 advances to 1; at index 1, 1 + 1 is not below 2, so the
        // dialog closes.
        if (this.currentIndex + 1 < this.notifications.Length)
		{
            this.currentIndex++;
            AudioManager.PlayEffect(EffectClip.ItemReceived1, PlayerCamera.Instance.transform);
            this.dialogAnimator.Play("ShowNext", 0, 0);
            this.Loadnews(this.CurrentNewsNotification);
        }
        else
        {
            this.Close();

        }
    }

    private void Close()
    {
        // Closing only raises onClose; its listeners decide what happens to the dialog.
        this.onClose.Invoke();
    }

    private void Loadnews(Notifications.NewsNotification notification)
    {
        this.title.text = notification.Title;
        this.titlecolor.effectColor = notification.TitleColor;
        this.subtitle.text = notification.SubTitle;
        // A new sprite covering the whole texture with a centred pivot is created on each load,
        // and the one made for the previous news is destroyed.
        if (this.newsSprite != null)
        {
            Destroy(this.newsSprite);
        }
        this.newsSprite = this.image.sprite = Sprite.Create(notification.Image, new Rect(0, 0, notification.Image.width, notification.Image.height), new Vector2(0.5f, 0.5f));
        this.actionButtonText.text = notification.ButtonText;
        // Matches the label to what Next will do: Close on the last news item, Next otherwise.
        this.nextButtonText.text = this.currentIndex + 1 < this.notifications.Length ? "Next" : "Close";
    }


    private void OnEnable()
    {
        AudioManager.PlayEffect(EffectClip.ItemReceived1, PlayerCamera.Instance.transform);
        // Restarts the ShowNext animation from its beginning on layer 0, as Next does when moving
        // on.
        this.dialogAnimator.Play("ShowNext", 0, 0);
    }
}
