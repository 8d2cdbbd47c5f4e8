using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Helpers for the server, friends and invite tests. While waiting for the game server stand-in,
/// frames run about 1 ms apart, so a reply takes a few frames of game time, not thousands.
/// </summary>
public abstract class ServerGameTest : GameTest
{
	protected static GameServer Server { get { return Singleton<GameServer>.Instance; } }

	protected static void Await(Func<bool> _Done)
	{
		Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return _Done(); }, 5000));
	}

	/// <summary>Makes the call with a handler and waits until the handler saw the answer.</summary>
	protected static GameServerRequest Call(Func<GameServerRequest.ResultHandler, GameServerRequest> _Call)
	{
		GameServerRequest seen = null;
		_Call(_Sender => seen = (GameServerRequest)_Sender);
		Await(() => seen != null);
		return seen;
	}

	/// <summary>Waits until no request is running.</summary>
	protected static void AwaitRequests()
	{
		Await(() => Server.GetComponentsInChildren<GameServerRequest>().All(r => r.State != GameServerRequest.EState.RUNNING));
	}

	/// <summary>The game started on the server stand-in, once the account has started and its
	/// anonymous profile exists.</summary>
	protected static Main StartOnServer()
	{
		ServerFixture.Start();
		return Online(StartGame());
	}

	/// <summary>Quits and starts the game again on the server, on the same data folder (or another one).</summary>
	protected static Main RestartOnServer(string _DataPath = null)
	{
		return Online(Restart(_DataPath));
	}

	static Main Online(Main _Main)
	{
		Engine.RunFrame();
		Await(() => Server.HasServerAccount && _Main.Account.State != AccountManager.EState.BUSY);
		return _Main;
	}

	/// <summary>The friends panel as the scene holds it (one friend slot, the dialog box), opened.</summary>
	protected static UIFriendsList OpenFriendsList()
	{
		GameObject root = new GameObject("PanelFriends", typeof(Animator));
		GameObject slot = Child(root, "PanelFriend", typeof(RectTransform));
		foreach (string name in new[] { "friend_facebook", "friend_mail", "friend_grid", "mini_avatar_01_bg", "mini_avatar_02_bg", "mini_avatar_03_bg" }) {
			Child(slot, name);
		}
		foreach (string name in new[] { "friend_name", "friend_level", "taunt" }) {
			Child(slot, name, typeof(Text));
		}
		Child(slot, "friend_raw", typeof(RawImage));
		Child(slot, "button_taunt", typeof(Button));
		Child(slot, "button_delete", typeof(Button));
		slot.AddComponent<UIFriend>();
		Child(root, "friends_nbpages", typeof(Text));
		Child(root, "button_left", typeof(Button));
		Child(root, "button_right", typeof(Button));
		UIFriendsList list = root.AddComponent<UIFriendsList>();
		list.PanelFriend = slot;
		list.DialogBox = Child(root, "DialogBox");
		list.m_DialogText = Child(list.DialogBox, "dialog_text", typeof(Text)).GetComponent<Text>();
		list.m_DialogInput = Child(Child(list.DialogBox, "input_row"), "input", typeof(InputField)).GetComponent<InputField>();
		Child(list.m_DialogInput.gameObject, "Hint", typeof(Text));
		list.m_BtDialogOk = Child(list.DialogBox, "ok");
		list.m_BtDialogCancel = Child(list.DialogBox, "cancel");
		list.m_BtDialogMiddle = Child(list.DialogBox, "middle");
		Engine.RunFrame();
		list.Open();
		Engine.RunFrames(10);
		return list;
	}

	/// <summary>A friend as a save holds it.</summary>
	protected static FriendData AddFriend(Main _Main, string _Id, string _Name, int _Level)
	{
		Dictionary<string, object> data = new Dictionary<string, object> { { "uid", _Id }, { "nick", _Name }, { "lvl", _Level } };
		FriendData friend = new FriendData(ref data);
		_Main.Player.Friends.Add(friend);
		_Main.Player.Changed();
		return friend;
	}

	protected static PlayerData SavedPlayer()
	{
		PlayerData player = new PlayerData();
		player.Load();
		return player;
	}

	protected static bool InputShown(UIFriendsList _List)
	{
		return _List.m_DialogInput.transform.parent.gameObject.activeSelf;
	}
}

public class ServerTests : ServerGameTest
{
	[Fact]
	public void RewardIsListedAndAcknowledged()
	{
		StartOnServer();
		Assert.Equal(GameServerRequest.EState.SUCCESS, Call(h => Server.GetRewards(h)).State);
		GameServerReward reward = Assert.Single(Server.Rewards);
		Assert.Equal(GameServerReward.EType.WEAK, reward.RewardType);
		Assert.Equal(100, reward.RewardValue);
		Assert.Equal(reward.Id, Call(h => Server.AckReward(reward.Id, h)).ResponseDatas["id"]);
		Assert.Empty(Server.Rewards);
		Call(h => Server.GetRewards(h));
		Assert.Empty(Server.Rewards);
	}

	[Fact]
	public void AutosaveUploadsOnceThePlayerHasANicknameAndARestoreReadsItBack()
	{
		Main main = StartOnServer();
		main.Player.StrongMoney = 42;
		// Saved on the device, but with no nickname nothing is uploaded.
		Engine.RunFrames(60 * 45);
		Assert.Equal(GameServerRequest.EErrorCode.GAMESAVE_NOT_FOUND, Call(h => Server.GetMySaveGame(false, h)).ErrorCode);
		main.Player.Nickname = "Cloud";
		main.Player.Changed();
		// The next autosave uploads: more than 40 s have passed since the start.
		Engine.RunFrames(60 * 3);
		AwaitRequests();

		// The local save is lost, the login kept: a reinstall.
		Engine.Quit();
		File.Delete(Path.Combine(DataPath, "savegame.dat"));
		main = RestartOnServer();
		Assert.True(string.IsNullOrEmpty(main.Player.Nickname));
		main.Account.CheckSavedGame();
		Await(() => main.Account.State != AccountManager.EState.BUSY);
		Assert.Equal("Cloud", main.Player.Nickname);
		Assert.Equal(42, main.Player.StrongMoney);
	}

	[Fact]
	public void UnknownFriendCodeReachesTheCallerAsItsErrorCode()
	{
		StartOnServer();
		GameServerRequest unknown = Call(h => Server.AddFriend("000000", h));
		Assert.Equal(GameServerRequest.EState.ERROR, unknown.State);
		Assert.Equal(GameServerRequest.EErrorCode.FRIEND_CODE_NOT_FOUND, unknown.ErrorCode);
	}

	[Fact]
	public void OtherCallsReachTheServerAndTheirHandlersSeeTheAnswer()
	{
		StartOnServer();
		string me = Server.UserId;
		GameServerRequest notifications = Call(h => Server.GetNotifications(h));
		GameServerNotification notification = new GameServerNotification();
		Assert.True(notification.Deserialize((Dictionary<string, object>)Assert.Single((List<object>)notifications.RawResponseDatas)));
		Assert.Equal(GameServerNotification.EType.INFO, notification.NotifType);

		List<GameServerRequest> answers = new List<GameServerRequest> {
			Call(h => Server.AckNotification(notification.NotifId, false, h)),
			Call(h => Server.GetPromotions(h)),
			Call(h => Server.GetAppConfig(h)),
			Call(h => Server.TimeSync(h)),
			Call(h => Server.SetProfileDetails("Renamed", h)),
			Call(h => Server.SetPushToken("token", h)),
			Call(h => Server.SendSocialPoint(me, h)),
		};
		Assert.All(answers, r => Assert.Equal(GameServerRequest.EState.SUCCESS, r.State));
		Assert.True(Convert.ToInt64(answers[3].ResponseDatas["time"]) > 0);
		Assert.Equal("Renamed", answers[4].ResponseDatas["name"]);
	}
}
