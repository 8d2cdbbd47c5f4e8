/*
 * Runs a paged friends panel that shows three friend rows at a time and drives an account and
 * Facebook invite flow. Start clones the single row template into a fixed set of stacked slots,
 * and BuildFriendList fills those slots from the player's friend list for the current page. Open
 * and OnClose arm a short timer that Update later turns into either a rebuild or a deactivation.
 * AddFriend subscribes OnAccountReady to the account manager, which unsubscribes itself and starts
 * the invite once logged in. One reusable dialog box reports the user's choice through the
 * DialogHandler callback.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class UIFriendsList : UIBasePanel
{
    private const int FRIENDS_PER_PAGE = 3;

    public GameObject PanelFriend;
	/// <summary>
	/// Height of the row template, used as the vertical step between cloned rows.
	/// </summary>
	private float PanelFriendH;
    public GameObject DialogBox;
    public Text m_DialogText;
    public InputField m_DialogInput;
    public GameObject m_BtDialogOk;
    public GameObject m_BtDialogCancel;
    public GameObject m_BtDialogMiddle;

    /// <summary>
    /// Zero-based page index; BuildFriendList resets it to 0 when it is past the last page.
    /// </summary>
    private int m_CurrentPage;
    private Text m_CurrentPageText;
    private Button m_BtLeft;
    private Button m_BtRight;
    /// <summary>
    /// Slot 0 is the template row itself, and the remaining slots are clones made in Start.
    /// </summary>
    private UIFriend[] m_FriendsOnPage = new UIFriend[FRIENDS_PER_PAGE];
    /// <summary>
    /// Countdown in seconds set by Open and OnClose; Update acts when it crosses zero.
    /// </summary>
    private float m_Timer;

	public delegate void DialogCB(bool _Ok, string _InputText);
	/// <summary>
	/// Holds only the latest dialog's callback, because ShowDialog assigns it rather than adding to
	/// it.
	/// </summary>
	protected event DialogCB DialogHandler;

    protected override void Start()
    {
        if (PanelFriend == null)
        {
            Debug.LogError("Please specify the PanelFriend");
        }
        if (DialogBox == null)
        {
            Debug.LogError("Please specify the DialogBox");
        }

        // The setup is skipped once m_Ready is true, so the rows are not cloned a second time.
        if (!m_Ready)
        {
            DialogBox.SetActive(false);

            m_CurrentPageText = UnityTools.FindChildComponentdByName<Text>(gameObject, "friends_nbpages");
            m_CurrentPageText.text = string.Empty;

            m_BtLeft = UnityTools.FindChildComponentdByName<Button>(gameObject, "button_left");
            m_BtRight = UnityTools.FindChildComponentdByName<Button>(gameObject, "button_right");

            RectTransform template = PanelFriend.GetComponent<RectTransform>();
			PanelFriendH = template.rect.height;
            m_FriendsOnPage[0] = PanelFriend.GetComponent<UIFriend>();
            m_FriendsOnPage[0].SetParentUI(this);

			// Each clone is shifted one more row height down from the template: with a height of
			// 100, clone 1 sits at -100 and clone 2 at -200.
			float offset = -PanelFriendH;
			for (int i = 1; i < FRIENDS_PER_PAGE; ++i)
			{
				GameObject go = Object.Instantiate(PanelFriend);
                // The layout values are copied after reparenting so that each clone starts exactly
                // where the template is before the downward offset is applied.
                go.transform.SetParent(PanelFriend.transform.parent);
                RectTransform tr = go.GetComponent<RectTransform>();
                tr.position = template.position;
                tr.rotation = template.rotation;
                tr.localPosition = template.localPosition;
                tr.localRotation = template.localRotation;
                tr.localScale = template.localScale;
                tr.pivot = template.pivot;
                tr.anchoredPosition = template.anchoredPosition;
                tr.anchorMax = template.anchorMax;
                tr.anchorMin = template.anchorMin;
                tr.offsetMin = template.offsetMin;
                tr.offsetMax = template.offsetMax;
                m_FriendsOnPage[i] = go.GetComponent<UIFriend>();
                m_FriendsOnPage[i].SetParentUI(this);
				tr.localPosition = tr.localPosition + new Vector3(0, offset, 0);
				offset -= PanelFriendH;
			}
			
        }

        base.Start();
    }

    public void BuildFriendList()
    {
        PlayerData playerData = Singleton<Main>.Instance.Player;

        // The page index can go out of range when the friend list shrinks, so it falls back to the
        // first page.
        if (m_CurrentPage >= NbPages)
        {
            m_CurrentPage = 0;
        }

		int i = 0;
		// All slots are hidden first, so that slots past the end of the list stay hidden on a
		// partial page.
		for (i = 0; i < FRIENDS_PER_PAGE; ++i)
		{
			m_FriendsOnPage[i].gameObject.SetActive(false);
		}

		int slot = 0;
		// This walks the friend list from the page's first index until the list or the slots run
		// out. With 5 friends on page 1, friends 3 and 4 fill slots 0 and 1 and slot 2 stays
		// hidden.
		for (i = m_CurrentPage * FRIENDS_PER_PAGE; i < playerData.Friends.Count && slot < FRIENDS_PER_PAGE; ++i, ++slot)
		{
			m_FriendsOnPage[slot].gameObject.SetActive(true);
			// The friend's absolute index in the list is passed along with the friend, not the
			// slot number.
			m_FriendsOnPage[slot].SetFriend(playerData.Friends[i], i);
		}

        m_CurrentPageText.text = (m_CurrentPage + 1).ToString() + " / " + NbPages;
        // The arrows are enabled only when a neighbouring page exists. With 5 friends on page 1
        // the label reads "2 / 2" and only the left arrow works.
        m_BtLeft.interactable = m_CurrentPage > 0;
        m_BtRight.interactable = m_CurrentPage < (NbPages - 1);
    }

    private int NbPages
    {
        get
        {
            PlayerData playerData = Singleton<Main>.Instance.Player;
            // This is the ceiling of count / 3, but at least 1. For 0 friends it gives 1, for 3
            // friends it gives 2 and then the correction below gives 1, and for 4 friends it gives
            // 2.
            int nbpages = playerData.Friends.Count / FRIENDS_PER_PAGE + 1;
            if (playerData.Friends.Count > 0 && playerData.Friends.Count % FRIENDS_PER_PAGE == 0)
            {
                --nbpages;
            }
            return nbpages;
        }
    }

    protected void Update()
    {
        if (m_Timer > 0)
        {
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0)
            {
                // The timer was armed either by Open, so a rebuild follows, or by OnClose, so the
                // object is deactivated once it is no longer opened.
                if (IsOpened())
                {
                    BuildFriendList();
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        if (Singleton<Main>.Instance != null)
        {
            // This removes the subscription that AddFriend adds, so the account manager does not
            // call back into a disabled panel.
            Singleton<Main>.Instance.Account.AccountHandler -= OnAccountReady;
        }
    }

    public override void Open()
    {
        if (!IsOpened())
        {
            // The list is built about 0.07 s after opening, through Update, rather than
            // immediately.
            m_Timer = 0.07f;
            m_CurrentPage = 0;

            base.Open();
        }
    }

    public void ShowDialog(string _Text, DialogCB _CB, bool _OneButton = true, bool _Input = false, string _InputDefault = "", string _InputHint = "")
    {
        m_DialogText.text = _Text;
        // With one button only the middle button shows; otherwise OK and Cancel show.
        m_BtDialogOk.SetActive(!_OneButton);
        m_BtDialogCancel.SetActive(!_OneButton);
        m_BtDialogMiddle.SetActive(_OneButton);
        DialogHandler = _CB;

		if (_Input)
		{
            m_DialogInput.text = _InputDefault;
            // The placeholder is found as the child named "Hint" under the input field.
            UnityTools.FindChildComponentdByName<Text>(m_DialogInput.gameObject, "Hint").text = _InputHint;
		}
		// The whole input container, the parent of the field, is shown or hidden.
		m_DialogInput.transform.parent.gameObject.SetActive(_Input);

        DialogBox.SetActive(true);
    }

    private void Invite()
    {
        FacebookDelegate<IAppInviteResult> inviteCallback = OnFacebookInvite;
        FB.Mobile.AppInvite(new System.Uri("https://fb.me/YOUR_APP_LINK_ID"), null, inviteCallback);
    }

	public void AddFriend()
	{
		AccountManager account = Singleton<Main>.Instance.Account;
		// After a Reset the state is checked again, so if Reset leaves the account NOT_READY,
		// account creation follows in the same call.
		if (account.State == AccountManager.EState.ERROR)
		{
			account.Reset();
		}
		if (account.State == AccountManager.EState.NOT_READY)
		{
			account.AccountHandler += OnAccountReady;
          	account.CreateAccount(GameServer.EAuthMethod.FACEBOOK, string.Empty, string.Empty);
		}
        else if(account.State == AccountManager.EState.LOGGED_IN)
		{
           	account.AccountHandler += OnAccountReady;
			// Facebook is added as a login method when it is not authorized or no Facebook id is
			// known; otherwise the existing social login is refreshed.
			if (!account.FacebookAuthorized || string.IsNullOrEmpty(Singleton<GameServer>.Instance.FacebookId))
			{
           		account.AddAuthMethod(GameServer.EAuthMethod.FACEBOOK, string.Empty, string.Empty);
			}
			else
			{
				account.RefreshSocialLogin(GameServer.EAuthMethod.FACEBOOK);
			}
		}
	}

    public void OnClose()
    {
        m_Timer = 0.05f;

        DialogBox.SetActive(false);

        Close();
    }

    public void OnAddFriend()
    {
        // The info dialog is skipped only when at least one invite was already sent and the player
        // has friends.
        if (Singleton<Main>.Instance.Player.Stats.SentInvites > 0 && Singleton<Main>.Instance.Player.Friends.Count > 0)
        {
            AddFriend();
        }
        else
        {
			ShowDialog(
				LocalisedText.Instance.GetTagged("fb_invite_info", new string[] { "value", 500.ToString() }),
            	delegate(bool _Ok, string _Text)
            	{
                	AddFriend();
            	}, 
            	true);
        }
    }

    public void OnLeft()
    {
        if (m_CurrentPage > 0)
        {
            --m_CurrentPage;
            BuildFriendList();
        }
    }

    public void OnRight()
    {
        if (m_CurrentPage < (NbPages - 1))
        {
            ++m_CurrentPage;
            BuildFriendList();
        }
    }

    public void OnDialogOk()
    {
        if (DialogHandler != null)
        {
            DialogHandler(true, m_DialogInput.text);
        }

        DialogBox.SetActive(false);
    }

    public void OnDialogCancel()
    {
        if (DialogHandler != null)
        {
            DialogHandler(false, m_DialogInput.text);
        }

        DialogBox.SetActive(false);
    }

    public void OnDialogMiddle()
    {
        if (DialogHandler != null)
        {
            // The middle button reports false as its _Ok value, like Cancel.
            DialogHandler(false, m_DialogInput.text);
        }
        DialogBox.SetActive(false);
    }

	public void OnAccountReady(AccountManager _Acc)
	{
        // The handler unsubscribes itself, so it runs once for each subscription made by
        // AddFriend.
        Singleton<Main>.Instance.Account.AccountHandler -= OnAccountReady;
        if (_Acc.State == AccountManager.EState.LOGGED_IN)
        {
			Invite();
		}
	}

    public void OnServerRemoveFriend(object _Sender)
    {
        Main.UnlockScreen();
        // The sender must be a GameServerRequest, or the cast throws.
        GameServerRequest request = (GameServerRequest)_Sender;
        if (request.State != GameServerRequest.EState.SUCCESS)
        {
            // Any dialog already open is cancelled before it is reused to show the error, and the
            // server's message is preferred over the generic connection text.
            Singleton<Main>.Instance.SimpleDialog.Cancel();
            if (!string.IsNullOrEmpty(request.ErrorMessage))
            {
				Singleton<Main>.Instance.SimpleDialog.Text = LocalisedText.Instance.Get("error") + " " + request.ErrorMessage;
            }
			else
			{
				Singleton<Main>.Instance.SimpleDialog.Text = LocalisedText.Instance.Get("error") + " " + LocalisedText.Instance.Get("connexion_error");
			}
            Singleton<Main>.Instance.SimpleDialog.ButtonType = UISimpleDialog.EButtons.OK;
            Singleton<Main>.Instance.SimpleDialog.Show();
        }
    }
	
	protected void OnFacebookInvite(IAppInviteResult result)
	{
		Main.UnlockScreen();
		if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
		{
			// Only successful, non-cancelled invites are counted; this counter is what lets
			// OnAddFriend skip the info dialog.
			Singleton<Main>.Instance.Player.Stats.SentInvites++;
		}
	}
}
