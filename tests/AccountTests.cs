using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using GamesTools;
using AState = AccountManager.EState;
using Method = GameServer.EAuthMethod;

/// <summary>
/// The server account and sign-in and the cloud save restore, through AccountManager, the
/// profile panel (UIAccount) and the main menu's account part, against the server stand-in.
/// </summary>
public class AccountTests : ServerGameTest
{
	/// <summary>Ends this install (quit) and starts the game in the data folder _Folder (under
	/// DataPath; null: DataPath itself), as another install or the same one started again.</summary>
	Main RestartIn(string _Folder)
	{
		// A null folder restarts on the same data, so it plays as the next start of this install;
		// a name gives a separate folder with no local save. One frame runs before the new Main is
		// returned, and callers read its account state straight away.
		Main main = Restart(_Folder == null ? DataPath : Path.Combine(DataPath, _Folder));
		Engine.RunFrame();
		return main;
	}

	static void WaitFor(Main _Main, AState _State)
	{
		// Await polls until the account reaches the state; it does not check how the account got
		// there.
		Await(() => _Main.Account.State == _State);
	}

	/// <summary>The profile panel as the scene holds it, opened.</summary>
	static UIAccount OpenPanel()
	{
		// The panel needs an Animator beside it, and Open runs only after every child exists,
		// since later steps find the Text and InputField children by their names.
		GameObject go = new GameObject("PanelAccount");
		go.AddComponent<Animator>();
		UIAccount panel = go.AddComponent<UIAccount>();
		panel.PanelNoAccount = Child(go, "PanelNoAccount");
		panel.PanelLogin = Child(go, "PanelLogin");
		panel.PanelLoggedIn = Child(go, "PanelLoggedIn");
		foreach (string name in new[] { "account_title", "account_desc", "account_infos" }) {
			Child(go, name).AddComponent<Text>();
		}
		Child(go, "LoginEmail").AddComponent<RectTransform>().gameObject.AddComponent<Button>();
		foreach (string name in new[] { "Email", "Password", "PasswordConfirm" }) {
			// The inputs and their validity checks sit under PanelLogin, yet Find still reaches
			// them because it searches by name from the panel's root.
			Child(panel.PanelLogin, "Input" + name).AddComponent<InputField>();
			Child(panel.PanelLogin, "Check" + name).AddComponent<UIValidInvalid>();
		}
		panel.Open();
		return panel;
	}

	static T Find<T>(UIAccount _Panel, string _Name) where T : Component
	{
		return UnityTools.FindChildComponentdByName<T>(_Panel.gameObject, _Name);
	}

	/// <summary>The main menu as the scene holds it.</summary>
	static void BuildMainMenu()
	{
		GameObject menu = new GameObject("MainMenu");
		menu.AddComponent<AudioSource>();
		MainMenu mainMenu = menu.AddComponent<MainMenu>();
		mainMenu.GameCredits = Child(menu, "Credits").AddComponent<Credits>();
		// Credits and the invite panel start hidden.
		mainMenu.GameCredits.gameObject.SetActive(false);
		mainMenu.MenuCanvas = Child(menu, "MenuCanvas");
		mainMenu.PanelLock = Child(menu, "PanelLock");
		mainMenu.PanelInvited = Child(menu, "PanelInvited");
		mainMenu.PanelInvited.SetActive(false);
	}

	[Fact]
	public void StartWithoutAccountCreatesTheAnonymousProfileKeptByTheNextStart()
	{
		Main main = StartOnServer();
		Assert.Equal(AState.NOT_READY, main.Account.State);
		Assert.Equal(Method.NONE, Server.AuthMethod);
		string id = Server.UserId;

		main = RestartIn(null);
		Assert.Equal(AState.NOT_READY, main.Account.State);
		Assert.Equal(id, Server.UserId);
	}

	[Theory]
	[InlineData(Method.FACEBOOK)]
	[InlineData(Method.GOOGLE)]
	public void SocialSignInFromTheProfilePanelIsLoggedInAndKeptByTheNextStart(Method _Method)
	{
		Main main = StartOnServer();
		UIAccount panel = OpenPanel();
		Assert.True(panel.PanelNoAccount.activeSelf);
		// Facebook goes through OnLoginAccount and Google through OnLoginGoogle; only the chosen
		// method's social id is checked as non-empty.
		if (_Method == Method.FACEBOOK) panel.OnLoginAccount(); else panel.OnLoginGoogle();
		Await(() => panel.PanelLoggedIn.activeSelf);
		Assert.Equal(AState.LOGGED_IN, main.Account.State);
		Assert.Equal(_Method, Server.AuthMethod);
		Assert.NotEmpty(_Method == Method.FACEBOOK ? Server.FacebookId : Server.GoogleId);
		Assert.Contains(Server.FriendCode, Find<Text>(panel, "account_infos").text);
		string id = Server.UserId;

		main = RestartIn(null);
		Assert.Equal(AState.LOGGED_IN, main.Account.State);
		Assert.Equal(id, Server.UserId);
		Assert.Equal(_Method, Server.AuthMethod);
	}

	[Fact]
	public void ACancelledSignInShowsTheSignInChoicesAgain()
	{
		Main main = StartOnServer();
		UIAccount panel = OpenPanel();
		// The cancel flag is static, so the finally block resets it even if the login throws,
		// keeping other tests' logins unaffected.
		Facebook.Unity.FB.LoginCancelled = true;
		try {
			panel.OnLoginAccount();
			Engine.RunFrame();
		} finally {
			Facebook.Unity.FB.LoginCancelled = false;
		}
		Assert.True(panel.PanelNoAccount.activeSelf);
		Assert.Equal(AState.NOT_READY, main.Account.State);
	}

	[Theory]
	[InlineData(0, true)]
	[InlineData(7200, false)]
	public void EmailSignInOnAnotherInstallRestoresTheCloudSaveWithMorePlayTime(long _LocalPlayTime, bool _Restored)
	{
		Main main = StartOnServer();
		string email = Guid.NewGuid().ToString("N") + "@test";
		main.Player.Nickname = "cloud";
		main.Player.Experience = 1234;
		// The cloud save holds 3600 s of play. In the fresh install, 0 s is less, so the save is
		// restored (nickname "cloud", experience 1234); 7200 s is more, so the local data stays
		// (null, 0).
		main.Player.Stats.TotalPlayTime = 3600;
		main.Account.CreateAccount(Method.EMAIL, email, "secret");
		WaitFor(main, AState.LOGGED_IN);
		string id = Server.UserId;
		// The pause saves, then uploads (Main.AutoSave).
		Engine.Pause(true);
		// The test waits until every request has left RUNNING, so the upload has ended before the
		// restart.
		Await(() => UnityEngine.Object.FindObjectsOfType<GameServerRequest>().All(r => r.State > GameServerRequest.EState.RUNNING));

		main = RestartIn("fresh");
		WaitFor(main, AState.NOT_READY);
		main.Player.Stats.TotalPlayTime = _LocalPlayTime;
		BuildMainMenu();
		int ends = 0;
		main.Account.AccountHandler += _Account => ends++;
		main.Account.Login(Method.EMAIL, false, email, "secret");
		// Signed in, then the menu's cloud save check.
		Await(() => ends == 2);
		Assert.Equal(AState.LOGGED_IN, main.Account.State);
		Assert.Equal(id, Server.UserId);
		Assert.Equal(_Restored ? "cloud" : null, main.Player.Nickname);
		Assert.Equal(_Restored ? 1234 : 0, main.Player.Experience);
	}

	[Fact]
	public void WrongPasswordEndsInErrorWithTheServerMessageShownByThePanel()
	{
		Main main = StartOnServer();
		string email = Guid.NewGuid().ToString("N") + "@test";
		main.Account.CreateAccount(Method.EMAIL, email, "secret");
		WaitFor(main, AState.LOGGED_IN);
		// Forgotten on this device: the panel offers to sign in.
		main.Account.DeleteAccount();
		Assert.False(Server.HasServerAccount);
		UIAccount panel = OpenPanel();
		// BUSY serves as the "handler not yet called" value; the handler overwrites it with the
		// state the sign-in ended in.
		AState ended = AState.BUSY;
		GameServerRequest.EErrorCode code = GameServerRequest.EErrorCode.NONE;
		main.Account.AccountHandler += _Account => { ended = _Account.State; code = _Account.ServerError; };
		Find<InputField>(panel, "InputEmail").text = email;
		Find<InputField>(panel, "InputPassword").text = "wrong!";
		panel.OnLoginEmail();
		// The server's error text shown by the panel marks the end of the attempt.
		Await(() => Find<Text>(panel, "account_desc").text == "Wrong password");
		Assert.Equal(AState.ERROR, ended);
		Assert.Equal(GameServerRequest.EErrorCode.CLIENT_NOT_AUTHENTICATED, code);
		// The panel clears the error.
		Assert.Equal(AState.NOT_READY, main.Account.State);
		Assert.False(Server.HasServerAccount);
	}

	[Fact]
	public void OfflineStartEndsInAServerError()
	{
		// StartGame, unlike StartOnServer, gives no server, so the account's request fails with an
		// HTTP error.
		Main main = StartGame();
		WaitFor(main, AState.ERROR);
		Assert.Equal(AccountManager.EError.SERVER_ERROR, main.Account.Error);
		Assert.Equal(GameServerRequest.EErrorCode.HTTP_ERROR, main.Account.ServerError);
		Assert.NotEmpty(main.Account.ErrorMessage);
		Assert.False(Server.HasServerAccount);
	}
}
