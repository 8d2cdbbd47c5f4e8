/*
 * Fills the player summary panel with the avatar portrait, level, name, health, mana and
 * experience, and swaps that panel with the friends list. Start returns early until Main reports
 * ready, and Update keeps calling Start until it completes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHeart : MonoBehaviour
{
    public GameObject BtFriends;
    public UIFriendsList PanelFriends;
    public GameObject PanelAvatar;

    private bool m_IsReady;

    void Start()
    {
        m_IsReady = false;

        if (PanelFriends == null || BtFriends == null)
        {
            Debug.LogError("Please specify Friends panel & button");
        }

        if (PanelAvatar == null)
        {
            PanelAvatar = UnityTools.FindChildByName(gameObject, "bg_avatar_panel");
            if (PanelAvatar == null)
            {
                Debug.LogError("Please specify Avatar panel");
            }
        }

        if (Singleton<Main>.Instance.IsReady())
        {
            PlayerData playerData = Singleton<Main>.Instance.Player;

            // Only the portrait whose index matches the player's avatar stays active. For i = 2,
            // the child looked up is "mini_avatar_02_bg".
            for (int i = (int)EAvatar.WITCH; i < (int)EAvatar.COUNT; ++i)
            {
                GameObject go = UnityTools.FindChildByName(gameObject, "mini_avatar_0" + i + "_bg");
                if (go != null)
                {
                    go.SetActive(i == (int)playerData.Avatar);
                }
                else
                {
                    Debug.LogError("Could not find avatar portrait " + ((EAvatar)i).ToString());
                }
            }

            Text text = UnityTools.FindChildComponentdByName<Text>(gameObject, "avatar_lvl");
            if (text != null)
            {
                text.text = playerData.Level.ToString();
            }

            text = UnityTools.FindChildComponentdByName<Text>(gameObject, "avatar_name");
            if (text != null)
            {
                text.text = playerData.Nickname;
            }

            text = UnityTools.FindChildComponentdByName<Text>(gameObject, "life_amount");
            if (text != null)
            {
                text.text = playerData.MaxHealth.ToString();
            }

            text = UnityTools.FindChildComponentdByName<Text>(gameObject, "mana_amount");
            if (text != null)
            {
                text.text = playerData.MaxMana.ToString();
            }

            Slider slider = UnityTools.FindChildComponentdByName<Slider>(gameObject, "Slider_exp");
            if (slider != null)
            {
                slider.value = playerData.GetPercentForNextLevel();
                // The slider is kept at 0.001 or more, so it never shows as exactly empty.
                if (slider.value < 0.001f)
                {
                    slider.value = 0.001f;
                }
            }

            text = UnityTools.FindChildComponentdByName<Text>(gameObject, "exp_text");
            if (text != null)
            {
                // The figures shown are relative to the current level. If level 3 starts at 1000
                // XP, level 4 starts at 1500 XP and the player has 1200 XP, the text reads "200 /
                // 500".
                long xp = playerData.Experience - playerData.GetXpForLevel(playerData.Level);
                long tnl = playerData.GetXpForLevel(playerData.Level + 1) - playerData.GetXpForLevel(playerData.Level);
                text.text = xp.ToString() + " / " + tnl.ToString();
            }
            m_IsReady = true;
        }
    }

    void Update()
    {
        if (!m_IsReady)
        {
            // Start is retried each frame until Main is ready and the values have been filled in.
            Start();
        }

        if (PanelFriends != null && PanelAvatar != null)
        {
            // The avatar panel is visible exactly when the friends list is not opened, and the
            // friends object is deactivated once it is active but no longer opened.
            PanelAvatar.SetActive(!PanelFriends.IsOpened());
            if (PanelFriends.gameObject.activeSelf && !PanelFriends.IsOpened())
            {
                PanelFriends.gameObject.SetActive(false);
            }
        }
    }

    public void OnFriends()
    {
        // The tutorial can block opening the friends list.
        if (!Tutorial.AllowOther())
        {
            return;
        }

        if (PanelFriends != null)
        {
            PanelFriends.Open();
        }
    }
}
