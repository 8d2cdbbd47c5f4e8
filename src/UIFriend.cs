/*
 * Fills one friend-list row from a FriendData and handles the row's taunt and delete buttons.
 * Start finds the row's children once. SetFriend can run before Unity calls Start, so it calls
 * Start itself, and the m_Ready flag makes the later call a no-op. Taunt and delete open a dialog
 * through the owning UIFriendsList set by SetParentUI. Their handlers write the result back to the
 * friend data and mark the player as changed.
 */
using UnityEngine;
using UnityEngine.UI;


// this script attached to a friend list item gameobject
public class UIFriend : MonoBehaviour 
{
	private bool m_Ready = false;
	private RawImage m_Picture;				// picture rawImage
	private GameObject m_IconFacebook;
	private GameObject m_IconZenlara;
	private GameObject m_Prison;
	private Text m_Nickname;
	private Text m_Level;
	private Text m_Taunt;
	private Button m_BtTaunt;
	private Button m_BtDelete;
	/// <summary>
	/// Indexed directly by avatar value and sized to COUNT, so no offset is applied.
	/// </summary>
	private GameObject[] m_Avatars = new GameObject[(int)EAvatar.COUNT]; // avatar icons

    private FriendData m_FriendData;
    private UIFriendsList m_UIList = null;

	//-------------------------------------------------------------------------
	// Start
	//-------------------------------------------------------------------------
	private void Start ()
	{
		if (this.m_Ready)
		{
			// already initialized
			return;
		}

		m_Picture = UnityTools.FindChildComponentdByName<RawImage>(this.gameObject, "friend_raw");
		m_IconFacebook = UnityTools.FindChildByName(this.gameObject, "friend_facebook");
		m_IconZenlara = UnityTools.FindChildByName(this.gameObject, "friend_mail");
		m_Prison = UnityTools.FindChildByName(this.gameObject, "friend_grid");
		m_Nickname = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "friend_name");
		m_Level = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "friend_level");
		m_Taunt = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "taunt");
		m_BtTaunt = UnityTools.FindChildComponentdByName<Button>(this.gameObject, "button_taunt");
		m_BtDelete = UnityTools.FindChildComponentdByName<Button>(this.gameObject, "button_delete");
		for (int i = (int)EAvatar.WITCH; i < (int)EAvatar.COUNT; ++i)
		{
			this.m_Avatars[i] = UnityTools.FindChildByName(this.gameObject, "mini_avatar_0"+i+"_bg");
		}
		this.m_Ready = true;
	}
	
	//-------------------------------------------------------------------------
	// SetParentUI
	//-------------------------------------------------------------------------
	public void SetParentUI(UIFriendsList _List)
	{
		this.m_UIList = _List;
	}
	
	//-------------------------------------------------------------------------
	// SetFriend
	//-------------------------------------------------------------------------
	public void SetFriend(FriendData _Friend, int _Index)
	{
		if (!this.m_Ready)
		{
			// Lets a freshly created row be filled before Unity has run its Start.
			Start();
		}
		
		m_FriendData = _Friend;
		// friend type icon
		m_IconFacebook.SetActive(_Friend.IsFacebookFriend);
		m_IconZenlara.SetActive(false);
		// prison
		m_Prison.SetActive(!_Friend.Confirmed);
		// buttons
		m_BtTaunt.interactable = true;
		m_BtDelete.interactable = true;
		
		m_Level.text = _Friend.Level.ToString();
		for (int i = (int)EAvatar.WITCH; i < (int)EAvatar.COUNT; ++i)
		{
			m_Avatars[i].SetActive((int)_Friend.Avatar == i);
		}

		// The taunt text is visible only for confirmed friends; unconfirmed ones show the prison
		// overlay instead.
		m_Taunt.gameObject.SetActive(_Friend.Confirmed);
		m_Taunt.text = _Friend.TauntFromPlayer;
		m_Nickname.text = _Friend.Nickname;
		
		// facebook picture
		AvatarPicture avatarPict = m_Picture.gameObject.GetComponent<AvatarPicture>();
		bool pictLoaded = false;
		
		// For a Facebook friend whose data the account manager holds, an AvatarPicture is added if
		// needed and given the friend and a delay of 0.15 s per row index. Row 4, for example,
		// waits 0.6 s.
		if (_Friend.IsFacebookFriend)
		{
			AccountManager.FBFriend fbFriend;
			pictLoaded = Main.Instance.Account.GetFBFriendData(_Friend.FacebookId, out fbFriend);
			if (pictLoaded)	// get picture from facebook server
			{
				if (avatarPict == null)
				{
					avatarPict = m_Picture.gameObject.AddComponent<AvatarPicture>();
				}
				avatarPict.FBFriend = fbFriend;
				avatarPict.Delay = 0.15f * _Index;
			}
		}
		
		// Otherwise, an AvatarPicture left on this row by an earlier SetFriend call has its friend
		// cleared.
		if (avatarPict != null && !pictLoaded)
		{
			// remove fb picture
			avatarPict.FBFriend = null;
		}
	}

	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------
	private void Update ()
	{	
	}
	
	public void OnTaunt()
	{
		// An unconfirmed friend gets a message dialog. A confirmed friend gets an input dialog
		// prefilled with the current taunt, with TAUNT_LEN put into the description's value tag.
		if (!m_FriendData.Confirmed)
		{
			m_UIList.ShowDialog(LocalisedText.Instance.Get("taunt_friend_prison"), OnTauntDialogHandler, true, false, string.Empty, string.Empty);
		}
		else
		{
			m_UIList.ShowDialog(LocalisedText.Instance.GetTagged("taunt_desc", "value", FriendData.TAUNT_LEN.ToString()), OnTauntDialogHandler, false, true, m_Taunt.text, LocalisedText.Instance.Get("taunt_hint"));
		}
	}
	
	public void OnTauntDialogHandler(bool _Ok, string _InputText)
	{
		if (_Ok)
		{
			// Only a changed taunt is stored and triggers Player.Changed; pressing OK with the
			// same text does nothing.
			if (m_Taunt.text != _InputText)
			{
				m_FriendData.TauntFromPlayer = _InputText;
				m_Taunt.text = m_FriendData.TauntFromPlayer;
				// refresh player
				Main.Instance.Player.Changed();
			}
		}
	}
	
	public void OnDelete()
	{
		m_UIList.ShowDialog(LocalisedText.Instance.Get("confirm_delete_friend"), OnDeleteDialogHandler, false, false, string.Empty, string.Empty);
	}
	
	public void OnDeleteDialogHandler(bool _Ok, string _InputText)
	{
		if (_Ok)
		{
			// The server call is made only when a server account exists, with the screen locked
			// and the list's OnServerRemoveFriend as callback. The local removal and list rebuild
			// below run immediately in either case, without waiting for the server.
			if (GameServer.Instance.HasServerAccount)
			{
				Main.LockScreen();
				GameServer.Instance.RemoveFriend(m_FriendData.UserId, m_UIList.OnServerRemoveFriend);
			}
			
			// remove friend, refresh list
			Main.Instance.Player.Friends.Remove(m_FriendData);
			Main.Instance.Player.Changed();
			m_UIList.BuildFriendList();
		}
	}
}
