/*
 * Shows a Google Mobile Ads banner at the top of the screen unless the player has ads disabled;
 * otherwise it rotates short statistics lines in the nopub_info text. CreateBanner makes the
 * banner from Start and OnEnable, and DestroyBanner removes it on disable, on destroy, or when
 * DisableAds turns on during play. m_DisplayingAd is read from the player in Start, and Update
 * itself only switches it from on to off.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using GoogleMobileAds.Api;

public class UIAdBanner : MonoBehaviour {

	private const string _TAG = "[AdBanner] ";
	private const string AD_UNIT_ID = "ca-app-pub-0000000000000000/0000000000";
	
	private bool m_Ready;
	private bool m_DisplayingAd;
	/// <summary>
	/// Starts at 10, so the first statistic appears about 10 s after start rather than 20.
	/// </summary>
	private float m_Timer = 10f;
	private enum EInfo {
		NOTHING,
		TOTAL_GOLD,
		TOTAL_EXPERIENCE,
		WIN_RATIO,
		CURRENT_WIN_STREAK,
		BEST_WIN_STREAK,
		BEST_SCORE,
		BEST_ENEMY_LEVEL,
		FRIEND_WINS,
		COUNT
	}
	private EInfo m_PreviousInfo;
	private Text m_InfoText;

	private BannerView m_BannerView;

	private void CreateBanner() {
		// Guards against a second banner, since both Start and OnEnable call this. Unity runs
		// OnEnable before Start, while m_DisplayingAd is still false, so the first OnEnable
		// creates nothing.
		if (m_DisplayingAd && m_BannerView == null) {
			if (AD_UNIT_ID != string.Empty) {
				Debug.Log(_TAG + "ADMOB banner init");
				AdSize lAdSize = AdSize.SmartBanner;
				m_BannerView = new BannerView(AD_UNIT_ID, lAdSize, AdPosition.Top);
				// The simulator and the listed devices are registered as test devices, so the
				// library serves them test ads.
				AdRequest lAdRequest = new AdRequest.Builder()
					.AddTestDevice(AdRequest.TestDeviceSimulator)             // Simulator.
						.AddTestDevice("TEST_DEVICE_ID_1") // My test device.
						.AddTestDevice("TEST_DEVICE_ID_2")
						.Build();
				m_BannerView.LoadAd(lAdRequest);
			}
		}
	}

	private void DestroyBanner () {
		if (m_BannerView != null) {
			m_BannerView.Hide();
			m_BannerView.Destroy();
			m_BannerView = null;
		}
	}

	private void Start () {
		m_DisplayingAd = ! Singleton<Main>.Instance.Player.DisableAds;
		m_Ready = true;
		Debug.Log(_TAG + "Display Ads is " + (m_DisplayingAd ? "ON" : "OFF"));
		CreateBanner();
		m_InfoText = UnityTools.FindChildComponentdByName<Text>(gameObject, "nopub_info");
		if (m_InfoText != null) {
			m_InfoText.text = string.Empty;
		}
	}

	private void Update () {
		// If Start never completed (Main not yet ready), initialisation is retried each frame
		// until it is.
		if (!m_Ready) {
			if (Singleton<Main>.Instance != null && Singleton<Main>.Instance.IsReady()) {
				Start();
			}
		}
		if (m_DisplayingAd) { 
			if (Singleton<Main>.Instance.Player.DisableAds) {
				m_DisplayingAd = false;
				DestroyBanner();
			}
		} else if (m_InfoText != null) {
			m_Timer += Time.deltaTime;
			// A line stays visible for 18 s and the text is blank for the last 2 s, then a new
			// line is picked and the cycle restarts.
			if (m_Timer > 18f) {
				m_InfoText.text = string.Empty;
			}
			if (m_Timer > 20f) {
				DisplayRandomInfo();
				m_Timer = 0f;
			}
		}
	}

	private void DisplayRandomInfo() {
		PlayerData lPlayer = Singleton<Main>.Instance.Player;
		PlayerStats lStats = lPlayer.Stats;
		LocalisedText lText = LocalisedText.Instance;
		int lNumTries = 0;
		EInfo lInfo = EInfo.NOTHING;
		// At most four draws are made. A draw misses when it lands on NOTHING, repeats the
		// previous info, or hits a stat with nothing worth showing, such as a zero best score or
		// no qualifying friend.
		while (lInfo == EInfo.NOTHING && lNumTries < 4) {
			lInfo = (EInfo) Random.Range(0, (int)EInfo.COUNT);
			if (lInfo == m_PreviousInfo) {
				lInfo = EInfo.NOTHING;
			}
			lNumTries ++;
			switch (lInfo) {
			case EInfo.NOTHING:
				// nothing
				break;
			case EInfo.BEST_ENEMY_LEVEL:
				if (lStats.BestEnemyLevel > 0) {
					m_InfoText.text = lText.Get("best_enemy_level") + " " + lStats.BestEnemyLevel.ToString();
				} else {
					lInfo = EInfo.NOTHING;
				}
				break;
			case EInfo.CURRENT_WIN_STREAK:
				m_InfoText.text = lText.Get("current_win_streak") + " " + lStats.WinStreak.ToString();
				break;
			case EInfo.BEST_WIN_STREAK:
				if (lStats.BestWinStreak > 0) {
					m_InfoText.text = lText.Get("best_win_streak") + " " + lStats.BestWinStreak.ToString();
				} else {
					lInfo = EInfo.NOTHING;
				}
				break;
			case EInfo.BEST_SCORE:
				if (lStats.BestScore > 0) {
					m_InfoText.text = lText.Get("best_score") + " " + lStats.BestScore.ToString();
				} else {
					lInfo = EInfo.NOTHING;
				}
				break;
			case EInfo.TOTAL_GOLD:
				m_InfoText.text = lText.Get("total_gold") + " " + lStats.TotalGold.ToString();
				break;
			case EInfo.TOTAL_EXPERIENCE:
				m_InfoText.text = lText.Get("total_experience") + " " + lPlayer.Experience.ToString();
				break;
			case EInfo.WIN_RATIO:
				// The win ratio is truncated to a whole percent; e.g. 0.456 gives 45, and anything
				// under 1% is skipped.
				int lRatioPercent = (int)(lStats.GetWinRatio(lPlayer.Level) * 100f);
				if (lRatioPercent > 0) {
					m_InfoText.text = lText.Get("current_win_ratio") + " " + lRatioPercent + "%";
				} else {
					lInfo = EInfo.NOTHING;
				}
				break;
			case EInfo.FRIEND_WINS:
				if (lPlayer.Friends != null && lPlayer.Friends.Count > 0) {
					List<FriendData> lWinners = new List<FriendData>();
					foreach (FriendData lFriend in lPlayer.Friends) {
						// Only friends with more than one recorded win are candidates, and one of
						// them is picked at random.
						if (lFriend.PlayerWins > 1) {
							lWinners.Add(lFriend);
						}
					}
					if (lWinners.Count > 0) {
						int lRand = Random.Range(0, lWinners.Count);
						m_InfoText.text = lText.GetTagged("friend_random_wins", new string[] { "player", lWinners[lRand].Nickname }) + " " + lWinners[lRand].PlayerWins;
					} else {
						lInfo = EInfo.NOTHING;
					}

				} else {
					lInfo = EInfo.NOTHING;
				}
				break;
			default:
				Debug.LogError("Info type not implemented: " + lInfo.ToString());
				lInfo = EInfo.NOTHING;
				break;
			}
		}
		// If every draw missed, the text is left as it was and NOTHING is remembered, so no type
		// is excluded next time.
		m_PreviousInfo = lInfo;
	}

	private void OnEnable() {
		CreateBanner();
	}

	private void OnDisable() {
		DestroyBanner();
	}

	private void OnDestroy() {
		DestroyBanner();
	}
}
