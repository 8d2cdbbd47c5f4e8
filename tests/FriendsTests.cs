using System.Collections.Generic;
using System.IO;
using System.Threading;
using GamesTools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FriendsTests : ServerGameTest
{
	[Theory]
	[InlineData(3, "1 / 1", 3, "F0")]
	[InlineData(4, "2 / 2", 1, "F3")]
	public void FriendsListShowsThreeAPage(int _Friends, string _LastPage, int _OnLastPage, string _FirstOnLastPage)
	{
		Main main = StartGame();
		for (int i = 0; i < _Friends; i++) {
			AddFriend(main, i.ToString(), "F" + i, 3);
		}
		UIFriendsList list = OpenFriendsList();
		list.OnRight();
		Assert.Equal(_LastPage, UnityTools.FindChildComponentdByName<Text>(list.gameObject, "friends_nbpages").text);
		Assert.Equal(_OnLastPage, list.GetComponentsInChildren<UIFriend>().Length);
		Assert.Equal(_FirstOnLastPage, UnityTools.FindChildComponentdByName<Text>(list.gameObject, "friend_name").text);
	}

	[Fact]
	public void AFriendPictureThatFailsToDownloadIsNotKept()
	{
		StartGame();
		RawImage image = new GameObject("picture").AddComponent<RawImage>();
		Texture blank = image.texture = new Texture2D();
		AccountManager.FBFriend friend = new AccountManager.FBFriend { Id = "1", PictureURL = "http://127.0.0.1:1/picture.png" };
		image.gameObject.AddComponent<AvatarPicture>().FBFriend = friend;
		// Nothing listens there, so the download fails at once.
		Engine.RunUntil(() => { Thread.Sleep(1); return friend.Picture != null; }, 300);
		Assert.Null(friend.Picture);
		Assert.Same(blank, image.texture);
	}

	[Fact]
	public void TauntTypedInTheDialogIsKeptForAConfirmedFriendOnly()
	{
		Main main = StartGame();
		FriendData confirmed = AddFriend(main, "1", "Ann", 3);
		AddFriend(main, "2", "Bob", 2);
		UIFriendsList list = OpenFriendsList();
		UIFriend[] slots = list.GetComponentsInChildren<UIFriend>();
		Assert.Equal(2, slots.Length);

		// A friend not yet confirmed (level 2) is in prison: an info dialog, no taunt to type.
		slots[1].OnTaunt();
		Assert.True(list.DialogBox.activeSelf);
		Assert.False(InputShown(list));
		list.OnDialogMiddle();

		slots[0].OnTaunt();
		Assert.True(InputShown(list));
		list.m_DialogInput.text = "Beware";
		list.OnDialogOk();
		Assert.Equal("Beware", confirmed.TauntFromPlayer);
		Engine.Quit();
		Assert.Equal("Beware", SavedPlayer().GetFriendById("1").TauntFromPlayer);
	}

	[Fact]
	public void FriendRemovedFromTheListIsSavedRemovedAndAServerErrorShown()
	{
		Main main = StartOnServer();
		AddFriend(main, "unknown", "Ann", 3);
		UIFriendsList list = OpenFriendsList();
		// Saved with the friend: the removal alone must make the next save.
		Engine.Pause(true);
		Assert.NotNull(SavedPlayer().GetFriendById("unknown"));

		Assert.Single(list.GetComponentsInChildren<UIFriend>()).OnDelete();
		list.OnDialogOk();
		Assert.Empty(main.Player.Friends);
		Assert.Empty(list.GetComponentsInChildren<UIFriend>());
		Engine.Pause(true);
		Assert.Empty(SavedPlayer().Friends);
		// The server knows no such friend: its message is shown.
		Await(() => main.SimpleDialog.IsShown());
		Assert.Contains("Friend id not found", main.SimpleDialog.Text);
	}

	[Fact]
	public void ServerFriendJoinsWithItsGameIsSavedAndRemovedFromTheServer()
	{
		StartOnServer();
		string myId = Server.UserId, myCode = Server.FriendCode;

		// The friend, on another device: level 3, a taunt for this player, adds this player by
		// code, and its save is uploaded.
		Main main = RestartOnServer(Path.Combine(DataPath, "friend"));
		main.Account.PauseTasks = true;
		main.Player.Nickname = "Bob";
		main.Player.Experience = 2000;
		AddFriend(main, myId, "", 3).TauntFromPlayer = "Hi";
		Call(h => Server.AddFriend(myCode, h));
		Engine.Pause(true);
		AwaitRequests();

		// Back on this device: the account's tasks read the friends list, then the friend's game.
		main = RestartOnServer(DataPath);
		Await(() => main.Player.Friends.Count == 1);
		FriendData bob = main.Player.Friends[0];
		// Saved before the friend's game arrives: that sync alone must make the next save.
		Engine.Pause(true);
		Await(() => bob.TauntToPlayer == "Hi");
		Assert.Equal("Bob", bob.Nickname);
		Assert.True(bob.Confirmed);
		Engine.Pause(true);
		Assert.Equal("Hi", SavedPlayer().Friends[0].TauntToPlayer);

		UIFriendsList list = OpenFriendsList();
		Assert.Single(list.GetComponentsInChildren<UIFriend>()).OnDelete();
		list.OnDialogOk();
		AwaitRequests();
		Call(h => Server.GetFriends(h));
		Assert.Empty(Server.Friends);
	}
}

public class FriendFightTests : BoardTest
{
	[Fact]
	public void NextFightCanBeAgainstAConfirmedFriendAndIsCountedForThem()
	{
		StartBattle();
		PlayerData player = Singleton<Main>.Instance.Player;
		player.Experience = 2000;
		Dictionary<string, object> data = new Dictionary<string, object> { { "uid", "1" }, { "nick", "Ann" }, { "lvl", 3 } };
		FriendData ann = new FriendData(ref data);
		player.Friends.Add(ann);

		// The score panel's Fight button; a draw that picks a friend (one in ten).
		Random.InitState(55);
		Battle.Play();
		Assert.Same(ann, Battle.EnemyFriend);
		Battle.DisplayScore(true);
		Engine.Quit();
		PlayerData saved = new PlayerData();
		saved.Load();
		Assert.Equal(1, saved.GetFriendById("1").PlayerFights);
		Assert.Equal(1, saved.GetFriendById("1").PlayerWins);
	}
}
