/*
 * Shows a screen while a Facebook login runs after an invite, and grants a one-time 500-gold
 * reward tracked by Player.Invited. Start picks the first message and a wait of 4 s for a player
 * not yet invited, or 2 s otherwise. Update reads the AccountManager every frame and moves through
 * a small state machine. It starts a login or a social refresh, restores an account whose identity
 * already exists, and writes the outcome into the description. DONE hides the object when m_Timer
 * drops below zero, and OnTouch either cuts the first wait short or closes the screen in DONE.
 */
using UnityEngine;
using UnityEngine.UI;



//======================================================================================
public class UIInvited : MonoBehaviour {

	//==================================================================
	private enum EState {
		/// <summary>
		/// Waiting for the start timer before any account call.
		/// </summary>
		NONE,
		/// <summary>
		/// Waiting for a Login or CheckSavedGame outcome.
		/// </summary>
		LOGIN,
		/// <summary>
		/// Waiting for the retry login after the existing account was deleted.
		/// </summary>
		RESTORE,
		/// <summary>
		/// Waiting for RefreshSocialLogin to finish.
		/// </summary>
		REFRESH_FACEBOOK,
		/// <summary>
		/// Result shown; the timer or a touch hides the screen.
		/// </summary>
		DONE,
	}

	//==================================================================
	private Text		m_Description;
	private float		m_Timer;
	private EState	m_State;

	//Initialization
	private void Start () {
		m_Description = UnityTools.FindChildComponentdByName<Text>(base.gameObject, "invited_desc");

		//First login
		if(false == Singleton<Main>.Instance.Player.Invited) {
			m_Description.text = LocalisedText.Instance.GetTagged("received_fbinvite_desc", new string[] { "value", 500.ToString() });
			m_Timer = 4.0f;
		}
		//
		else {
			m_Description.text = LocalisedText.Instance.Get("authenticating");
			m_Timer = 2.0f;
		}

		m_State = EState.NONE;
	}

	//Update
	private void Update () {
		AccountManager	account = Singleton<Main>.Instance.Account;
		switch(m_State) {
			//
			case EState.NONE : {
				//Error
				if(AccountManager.EState.ERROR == account.State) {
					m_State = EState.LOGIN;
				}
				//
				else {
					m_Timer -= Time.deltaTime;
					if(m_Timer < 0.0f) {
						// Login starts only from NOT_READY or LOGGED_IN; other account states are
						// waited out.
						if(AccountManager.EState.NOT_READY == account.State || AccountManager.EState.LOGGED_IN == account.State) {
							//First login, or restore
							if(string.IsNullOrEmpty(Singleton<Main>.Instance.Player.Nickname)
							|| string.IsNullOrEmpty(Singleton<GameServer>.Instance.FacebookId)
							|| AccountManager.EState.LOGGED_IN != account.State) {
								// A full login runs when the nickname or Facebook id is empty or
								// the account is NOT_READY; only a logged-in player with both gets
								// the lighter refresh.
								account.Login(GameServer.EAuthMethod.FACEBOOK, true, string.Empty, string.Empty);
								m_State = EState.LOGIN;
							}
							//Request invitation
							else {
								account.RefreshSocialLogin(GameServer.EAuthMethod.FACEBOOK);
								m_State = EState.REFRESH_FACEBOOK;
							}
						}
					}
				}

				break;
			}
			//
			case EState.LOGIN : {
				//Error
				if(AccountManager.EState.ERROR == account.State) {
					// If the server reports the identity already exists and the local player has
					// no nickname, the local account is deleted and login retried with false, and
					// return skips the rest of this frame.
					if(AccountManager.EError.SERVER_ERROR == account.Error) {
						//Already exist
						if(GameServerRequest.EErrorCode.IDENTITY_ALREADY_EXIST == account.ServerError && string.IsNullOrEmpty(Singleton<Main>.Instance.Player.Nickname)) {
							account.DeleteAccount();
							account.Login(GameServer.EAuthMethod.FACEBOOK, false, string.Empty, string.Empty);
							m_State = EState.RESTORE;
							return;
						}
					}
					//Error
					if(AccountManager.EError.USER_CANCELLED != account.Error) {
						// A user cancel shows no account error text, only the fallback lines.
						m_Description.text = account.ErrorMessage + "\n";
					}
					else {
						m_Description.text = string.Empty;
					}
					m_Description.text += LocalisedText.Instance.GetTagged("received_fbinvite_error", new string[] { "value", LocalisedText.Instance.Get("profile") }) + "\n\n";
					m_Description.text += LocalisedText.Instance.GetTagged("received_fbinvite_gold", new string[] { "value", 500.ToString() });
					m_State = EState.DONE;
					account.Reset();
				}

				//Logged in
				if(AccountManager.EState.LOGGED_IN == account.State) {
					//First launch
					if(false == Singleton<Main>.Instance.Player.Invited) {
						m_Description.text = LocalisedText.Instance.GetTagged("reward_gold", new string[] { "value", 500.ToString() });
					}
					//Restored
					else {
						m_Description.text = LocalisedText.Instance.Get("restored_cloud_savedgame");
					}
					m_State = EState.DONE;
				}

				// Both the error and the success branches reach here in the same frame, so the 2.5
				// s display timer is set and the 500 gold is granted even after an error; setting
				// Invited keeps the grant to one.
				if(EState.DONE == m_State) {
					m_Timer = 2.5f;

					//
					if(false == Singleton<Main>.Instance.Player.Invited) {
						Singleton<Main>.Instance.Player.StrongMoney	+= 500;
						Singleton<Main>.Instance.Player.Invited		= true;
					}
				}
				break;
			}
			//
			case EState.RESTORE : {
				//
				if(AccountManager.EState.LOGGED_IN == account.State) {
					// After the retry succeeds, the saved game is checked and LOGIN reports the
					// final outcome on a later frame.
					account.CheckSavedGame();
					m_State = EState.LOGIN;
				}
				//
				if(AccountManager.EState.ERROR == account.State) {
					m_Description.text = account.ErrorMessage + "\n";
					m_Description.text += LocalisedText.Instance.GetTagged("received_fbinvite_error", new string[] { "value", LocalisedText.Instance.Get("profile") }) + "\n\n";
					m_Description.text += LocalisedText.Instance.GetTagged("received_fbinvite_gold", new string[] { "value", 500.ToString() });
					m_State = EState.DONE;
					account.Reset();
					// The gold the message tells of, granted as a failed login grants it.
					if(false == Singleton<Main>.Instance.Player.Invited) {
						Singleton<Main>.Instance.Player.StrongMoney	+= 500;
						Singleton<Main>.Instance.Player.Invited		= true;
					}
				}
				break;
			}
			//
			case EState.REFRESH_FACEBOOK : {
				//Success
				if(AccountManager.EState.LOGGED_IN == account.State) {
					//Must restore gift
					if(false == Singleton<Main>.Instance.Player.Invited) {
						// A logged-in player still lacking the reward passes through LOGIN, whose
						// logged-in branch grants the gold; otherwise the screen closes at once,
						// since OnTouch hides it in DONE.
						m_State = EState.LOGIN;
					}
					//Close directly
					else {
						m_State	= EState.DONE;
						OnTouch();
					}
				}
				else if(AccountManager.EState.ERROR == account.State) {
					//Cancelled
					if(AccountManager.EState.ERROR == account.State) {
						m_Description.text = account.ErrorMessage + "\n";
						m_Description.text += LocalisedText.Instance.GetTagged("received_fbinvite_error", new string[] { "value", LocalisedText.Instance.Get("profile") }) + "\n\n";
						// Unlike the LOGIN and RESTORE errors, this path grants no gold and leaves
						// Invited unchanged; the timer is not reset here.
						m_State = EState.DONE;
						account.Reset();
					}
				}
				break;
			}
			//
			case EState.DONE: {
				m_Timer -= Time.deltaTime;
				if(m_Timer < 0.0f) {
					OnTouch();
				}
				break;
			}
		};
	}

	//Callbacks
	public void OnTouch () {
		// A touch during the first wait zeroes the timer, so the next Update with elapsed time
		// starts the account call; touches in the waiting states are ignored.
		if(m_State == EState.NONE) {
			m_Timer = 0.0f;
		}

		if(m_State == EState.DONE) {
			// The same hide used when the DONE timer runs out.
			base.gameObject.SetActive(false);
		}
	}
}
