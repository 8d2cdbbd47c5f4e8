/*
 * Tests the Facebook invite flows against the server that ServerGameTest starts.
 * SignedInWithFacebook starts the game on that server and waits for a Facebook login. The first
 * test follows the friends list's add-friend dialog through a cancelled invite and then a sent
 * one. The second feeds an app-request deep link to Main, builds the main menu, and watches the
 * invited panel open, the request get processed by the server, and gold get granted.
 */
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InviteTests : ServerGameTest
{
	static Main SignedInWithFacebook()
	{
		Main main = StartOnServer();
		main.Account.Login(GameServer.EAuthMethod.FACEBOOK, false, string.Empty, string.Empty);
		// Await blocks until the account reports LOGGED_IN, so each test starts signed in.
		Await(() => main.Account.State == AccountManager.EState.LOGGED_IN);
		return main;
	}

	[Fact]
	public void AddFriendExplainsTheInviteUntilOneIsSentThenGoesToTheInvite()
	{
		Main main = SignedInWithFacebook();
		UIFriendsList list = OpenFriendsList();
		list.OnAddFriend();
		Assert.True(list.DialogBox.activeSelf);
		Assert.Contains("500 gold", list.m_DialogText.text);
		// Its button refreshes the Facebook sign-in and opens the invite, which the user cancels.
		list.OnDialogMiddle();
		Assert.False(list.DialogBox.activeSelf);
		Assert.Equal(AccountManager.EState.LOGGED_IN, main.Account.State);
		Assert.Equal(0, main.Player.Stats.SentInvites);

		// This time the invite is sent, and counted.
		FB.Mobile.InviteSent = true;
		try {
			list.OnAddFriend();
			list.OnDialogMiddle();
		} finally {
			FB.Mobile.InviteSent = false;
		}
		Assert.Equal(1, main.Player.Stats.SentInvites);
		// Once the player has a friend, OnAddFriend no longer opens the explanation dialog.
		AddFriend(main, "1", "Ann", 3);
		list.OnAddFriend();
		Assert.False(list.DialogBox.activeSelf);
		// After Quit the saved player is read back, and it must still hold the counted invite.
		Engine.Quit();
		Assert.Equal(1, SavedPlayer().Stats.SentInvites);
	}

	[Fact]
	public void ReceivedInviteShowsTheInvitedPanelGivesGoldAndReachesTheServer()
	{
		Main main = SignedInWithFacebook();
		main.Player.Nickname = "Invitee";
		// This player's save is the cloud save, so the menu's check restores nothing.
		Engine.Pause(true);
		AwaitRequests();
		// This is the gold before the invite; it is compared at the end with the 500 the invite
		// grants.
		int gold = main.Player.StrongMoney;

		// The Facebook deep link of an app request, then the main menu as the scene holds it.
		main.SendMessage("OnFacebookAppLink", new Result { Url = "https://fb.me/app?request_ids=123,456" });
		GameObject menu = new GameObject("MainMenu", typeof(AudioSource));
		GameObject credits = new GameObject("Credits");
		credits.SetActive(false);
		GameObject invited = new GameObject("PanelInvited");
		invited.SetActive(false);
		new GameObject("invited_desc", typeof(Text)).transform.SetParent(invited.transform);
		invited.AddComponent<UIInvited>();
		MainMenu mainMenu = menu.AddComponent<MainMenu>();
		mainMenu.GameCredits = credits.AddComponent<Credits>();
		mainMenu.MenuCanvas = new GameObject("MenuCanvas");
		mainMenu.PanelLock = new GameObject("PanelLock");
		mainMenu.PanelInvited = invited;

		GameServerRequest processed = null;
		// Polls the server's request objects until a processFBAppRequest has succeeded. The id it
		// sent, 123, is the first of the two ids in the link.
		Await(() => (processed = Server.GetComponentsInChildren<GameServerRequest>().FirstOrDefault(r => r.Method == "processFBAppRequest" && r.State == GameServerRequest.EState.SUCCESS)) != null);
		Assert.Equal("123", processed.ResponseDatas["reqid"]);
		Assert.True(invited.activeSelf);
		// Once the request is processed, the pending invite id is cleared.
		Assert.Null(main.Account.FacebookInviteId);
		Await(() => !invited.activeSelf);
		Assert.Equal(gold + 500, main.Player.StrongMoney);
		Assert.True(main.Player.Invited);
	}
}
