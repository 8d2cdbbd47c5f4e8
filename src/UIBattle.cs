/*
 * Drives the in-battle HUD: the player's portrait, level, health and mana bars, the enemy group
 * bar with its champion or friend avatar, and the active-spell buttons. Start finds each child
 * object by name once, fills the static parts from the player's data, registers itself as
 * Battle.UIBattle, and then calls SetupUI. SetupUI sets up the opponent display and ends in
 * UpdateUI, which sets the bars and texts. UpdateUI reads only Battle's current values, so it can
 * be called again whenever those values change. The button handlers are gated by the Ready flag,
 * the tutorial and the battle state.
 */
using UnityEngine;
using UnityEngine.UI;

// Handle battle UI
public class UIBattle : MonoBehaviour
{
	/// <summary>
	/// Stays false until OnEndLoading sets it. The help, surrender and spell handlers each check it
	/// first and return while it is false.
	/// </summary>
	public bool Ready;

	public UIScore ScoreUI;
	public UITuto TutoUI;
	public UITilesHelp HelpUI;						// UI for the help tiles panel						
	public UIBattleEnd BattleEndUI;					// battle end ui result
	public GameObject HelpAttackChain;
	public GameObject HelpSpells;
	public GameObject[] EnemyArrows;				// Arrow overlay around enemy group UI
	public GameObject[] PlayerArrows;				// Arrow overlay around player UI
	
	private SliderAnim m_HealthSlider;         		// player HP bar slider
	private SliderAnim m_ManaSlider;				// player mana bar slider
	private SliderAnim m_EnemiesSlider;        		// enemies bar slider
	private GameObject m_PlayerLose;
	private GameObject m_PlayerLow;					// player ui, low life layer
	private GameObject m_EnemyLose;
	private GameObject m_FriendLose;				// friend lose layer
	private GameObject[] m_EnemyAvatar;				// avatar picture beside enemies count
	private GameObject[] m_FriendAvatar;			// avatar picture beside name if it's a friend
	private Text m_EnemyName;
	private Text m_EnemyLevel;
	private Text m_EnemyHealth;
	private Text m_PlayerLevel;
	private Text m_PlayerHealth;
	private Text m_PlayerMana;

	
	// --------------------------------------------------------------------------------
	// Start
	// --------------------------------------------------------------------------------
	private void Start() 
	{
        PlayerData player = Main.Instance.Player;
        
		// missing references
		if (this.ScoreUI == null)
		{
			// These checks only log the missing reference, and Start carries on either way.
			Debug.LogError("Please specify the UIScore in the editor");
		}
		if (this.TutoUI == null)
		{
			Debug.LogError("Please specify the UITuto in the editor");
		}
		if (this.HelpUI == null)
		{
			Debug.LogError("Please specify the UITilesHelp in the editor");
		}
		if (this.BattleEndUI == null)
		{
			Debug.LogError("Please specify the BattleEnd UI in the editor");
		}
		if (this.EnemyArrows == null || this.PlayerArrows == null)
		{
			Debug.LogError("Please specify the arrows GameObject in the editor");
		}
		
		// player portrait
		GameObject bgDown = UnityTools.FindChildByName(this.gameObject, "bg_down");
		// Only the portrait whose number matches the player's avatar stays active. For avatar
		// value 2 the child looked up is "mini_avatar_02_bg". A missing child is logged and
		// skipped.
		for (int i = (int)EAvatar.WITCH; i < (int)EAvatar.COUNT; ++i)
		{
			string avatarBgName = "mini_avatar_0"+i+"_bg";
			GameObject go = UnityTools.FindChildByName(bgDown, avatarBgName);
			if (go != null)
			{
				go.SetActive(i == (int)player.Avatar);
			}
			else
			{
				Debug.LogError("Battle UI missing portrait for "+(EAvatar)i);
			}
		}
		m_PlayerLevel = UnityTools.FindChildComponentdByName<Text>(bgDown, "player_level");
        m_PlayerLevel.text = player.Level.ToString();

		// slider mana
		GameObject sliderMana = UnityTools.FindChildByName(this.gameObject, "Slider_mana");
		if (sliderMana != null)
		{
			// Reuses a SliderAnim already on the slider object or adds one, so UpdateUI has one to
			// call Go on whenever the slider object exists.
			this.m_ManaSlider = sliderMana.GetComponent<SliderAnim>();
			if (this.m_ManaSlider == null)
			{
				this.m_ManaSlider = sliderMana.AddComponent<SliderAnim>();
			}
		}
		else
		{
			Debug.LogError("Battle UI missing mana slider");
		}
		m_PlayerMana = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "mana_text");
		// This shows the maximum only until UpdateUI replaces it with "current / max".
		m_PlayerMana.text = player.MaxMana.ToString();
        
		// slider life
		GameObject sliderLife = UnityTools.FindChildByName(this.gameObject, "Slider_life");
		if (sliderLife != null)
		{
			this.m_HealthSlider = sliderLife.GetComponent<SliderAnim>();
			if (this.m_HealthSlider == null)
			{
				this.m_HealthSlider = sliderLife.AddComponent<SliderAnim>();
			}
		}
		else
		{
			Debug.LogError("Battle UI missing health slider");
		}
		m_PlayerHealth = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "life_text");
		m_PlayerHealth.text = player.MaxHealth.ToString();
		
		// slider enemy
		GameObject sliderEnemy = UnityTools.FindChildByName(this.gameObject, "Slider_ennemies");
		if (sliderEnemy != null)
		{
			this.m_EnemiesSlider = sliderEnemy.GetComponent<SliderAnim>();
			if (this.m_EnemiesSlider == null)
			{
				this.m_EnemiesSlider = sliderEnemy.AddComponent<SliderAnim>();
			}
		}
		else
		{
			Debug.LogError("Battle UI missing enemies slider");
		}
		m_EnemyLevel = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "EnemyLevel");
		m_EnemyHealth = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "EnemyLife");
		Debug.LogWarning("TODO: Enemy champion name?");
		m_EnemyName = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "EnemyName");
		
		// player lose
		m_PlayerLose = UnityTools.FindChildByName(this.gameObject, "mini_avatar_lose");
		if (this.m_PlayerLose != null)
		{
			// The lose and low-health overlays start hidden, and UpdateUI turns them on from
			// Battle's values.
			this.m_PlayerLose.SetActive(false);
		}
		else
		{
			Debug.LogError("Battle UI missing player lose layer");
		}
		// player low
		m_PlayerLow = UnityTools.FindChildByName(this.gameObject, "mini_avatar_red");
		if (this.m_PlayerLow != null)
		{
			this.m_PlayerLow.SetActive(false);
		}
		else
		{
			Debug.LogError("Battle UI missing player low layer");
		}
		// enemy lose
		m_EnemyLose = UnityTools.FindChildByName(this.gameObject, "champion_lose");
		if (this.m_EnemyLose != null)
		{
			this.m_EnemyLose.SetActive(false);
		}
		else
		{
			Debug.LogError("Battle UI missing enemy lost layer");
		}
		// enemy avatars
		GameObject bgChampion = UnityTools.FindChildByName(this.gameObject, "bg_champions_mini");
		// Each of the three enemy avatars is found by the lowercased EEnemyChampion name of its
		// index. Index i therefore lines up with the champion value that SetupUI compares against.
		this.m_EnemyAvatar = new GameObject[3];
		for (int i = 0; i < 3; ++i)
		{
			this.m_EnemyAvatar[i] = UnityTools.FindChildByName(bgChampion, ((EEnemyChampion)(i)).ToString().ToLower());
		}
		// friend avatars
		this.m_FriendAvatar = new GameObject[3];
		for (int i = (int)EAvatar.WITCH; i < (int)EAvatar.COUNT; i++)
		{
			// Slot i-1 holds the friend portrait for avatar value i. SetupUI uses the same offset.
			this.m_FriendAvatar[i-1] = UnityTools.FindChildByName(bgChampion, "friend_avatar_0"+i+"_bg");
		}
		m_FriendLose = UnityTools.FindChildByName(this.gameObject, "friend_avatar_lose");
		if (this.m_FriendLose != null)
		{
			this.m_FriendLose.SetActive(false);
		}
		else
		{
			Debug.LogError("Battle UI missing friend lost layer");
		}
		
		// update spells UI
		for (int i = 0; i < PlayerData.MAX_ACTIVE_SPELLS; ++i)
		{
			// Spell slot i maps to a panel named spell0(i+1)_panel, so slot 0 maps to
			// spell01_panel. Slots whose panel is absent are skipped.
			GameObject spellPanel = UnityTools.FindChildByName(this.gameObject, "spell0"+(i+1)+"_panel");
			// The bool cast uses UnityEngine.Object's conversion, which is false for null or
			// destroyed objects.
			if ((bool)spellPanel)
			{
				GameObject spellButton = UnityTools.FindChildByName(spellPanel, "spell_button");
				Image spellImage = spellButton.GetComponent<Image>();
				Button button = spellButton.GetComponent<Button>();
				if (player.GetActiveSpell(i) != SpellType.INVALID)
				{
					// Sprites for each button state are loaded from Resources/Spells using the
					// spell type name with the _normal, _p and _dis suffixes. The _p sprite serves
					// as both the pressed and the highlighted state.
					spellImage.sprite = Resources.Load<Sprite>("Spells/ico_"+player.GetActiveSpell(i)+"_normal");
                    
					// setup spell button
					SpriteState spriteState = new SpriteState();
                    spriteState.pressedSprite = Resources.Load<Sprite>("Spells/ico_"+player.GetActiveSpell(i)+"_p");
                    spriteState.highlightedSprite = Resources.Load<Sprite>("Spells/ico_"+player.GetActiveSpell(i)+"_p");
                    spriteState.disabledSprite = Resources.Load<Sprite>("Spells/ico_"+player.GetActiveSpell(i)+"_dis");
                    button.spriteState = spriteState;

					SpellData spellData = player.GetSpellData(player.GetActiveSpell(i));
					// Preload is called here while the HUD is built, before any cast.
					spellData.Preload();

					// end turn icon
					GameObject endTurnIcon = UnityTools.FindChildByName(spellPanel, "ico_endturn");
					endTurnIcon.SetActive(spellData.EndTurn);
					// spell levels
					for (int j = 0; j < 3; j++)
					{
						GameObject spellIconLevel = UnityTools.FindChildByName(spellPanel, "ico_spell_lvl"+(j+1));
						// One icon is shown per level. A level 2 spell lights lvl1 and lvl2,
						// because j = 0 and 1 satisfy Level > j, and hides lvl3.
						spellIconLevel.SetActive(spellData.Level > j);
					}
					// spell cost
					Text displayManaCost = UnityTools.FindChildComponentdByName<Text>(spellPanel, "cost_Text");
					displayManaCost.text = spellData.GetManaCost().ToString();
				}
				else
				{
					// no spell 
					spellButton.SetActive(false);	// hide spellbutton
					// An empty slot hides its button, glow, end-turn icon and all three level
					// icons, but the panel itself stays visible.
					GameObject spellGlow = UnityTools.FindChildByName(spellPanel, "spell_glow");
					spellGlow.SetActive(false);		// hide spell glow
					GameObject endTurnIcon = UnityTools.FindChildByName(spellPanel, "ico_endturn");
					endTurnIcon.SetActive(false);	// hide endturn icon
					// hide spell levels
					for (int j = 0; j < 3; j++)
					{
						GameObject spellIconLevel = UnityTools.FindChildByName(spellPanel, "ico_spell_lvl"+(j+1));
						spellIconLevel.SetActive(false);
					}
				}
			}
		}
		
		Battle.UIBattle = this;

		// setup Battle
		this.BattleEndUI.gameObject.SetActive(false);
		
		// Runs last, after every field above is resolved and the end panel is hidden.
		this.SetupUI();
	}

	/// <summary>
	/// Refreshes the parts that depend on the opponent. Start must have resolved the fields before
	/// this runs. A friend opponent shows the friend's nickname and avatar, hides every champion
	/// avatar and opens the tutorial panel. Any other opponent gets a blank name, hidden friend
	/// avatars and only the champion avatar whose index equals Battle.EnemyChampion.
	/// </summary>
	public void SetupUI()
	{
        PlayerData player = Main.Instance.Player;
        
		// level
		m_PlayerLevel.text = player.Level.ToString();
		// enemy level
		m_EnemyLevel.text = Battle.EnemyLevel.ToString();

		// check friend and enemy avatars
		if (Battle.EnemyFriend != null)
		{
			this.m_EnemyName.text = Battle.EnemyFriend.Nickname;
			
			// friend avatar sprite
			for (int i = (int)EAvatar.WITCH; i < (int)EAvatar.COUNT; ++i)
			{
				this.m_FriendAvatar[i-1].SetActive((int)Battle.EnemyFriend.Avatar == i);
			}
			
			// hide enemy avatars
			for (int i = 0; i < 3; ++i)
			{
				this.m_EnemyAvatar[i].SetActive(false);
			}
			
			// tuto session
			string tutoText = LocalisedText.Instance.GetTagged("friend_fight_" + Battle.EnemyChampion.ToString().ToLower(), "friend", Battle.EnemyFriend.Nickname) + "\n\n";
			// The intro puts the friend's nickname in place of its "friend" tag. A non-empty taunt
			// is then appended after a heading line; otherwise a no-taunt line is appended.
			if (!string.IsNullOrEmpty(Battle.EnemyFriend.TauntToPlayer))
			{
				tutoText += LocalisedText.Instance.Get("friend_fight_taunt") + "\n" + Battle.EnemyFriend.TauntToPlayer;
			}
			else
			{
				tutoText += LocalisedText.Instance.Get("friend_fight_notaunt");
			}
			
			this.TutoUI.Open(tutoText, LocalisedText.Instance.Get("friend_fight_info"));
		}
		else
		{
			m_EnemyName.text = string.Empty;

			// hide friend avatars
			for (int i = (int)EAvatar.WITCH; i < (int)EAvatar.COUNT; ++i)
			{
				this.m_FriendAvatar[i-1].SetActive(false);
			}

			// display enemy champion avatar
			for (int i = 0; i < 3; ++i)
			{
				this.m_EnemyAvatar[i].SetActive(i == (int)Battle.EnemyChampion);
			}
		}

		UpdateUI();
	}
	
	/// <summary>
	/// Maps Battle's counters onto the bars and texts. Each bar gets current divided by max,
	/// floored at 0.001. With 3 of 12 enemies left the enemy bar goes to 0.25, and with 0 left it
	/// goes to 0.001 rather than 0.
	/// </summary>
	public void UpdateUI()
	{
		m_EnemyLose.SetActive(Battle.EnemiesGroupSize <= 0);
		// The friend lose layer appears only when the opponent is a friend and the group is gone.
		// The enemy lose layer shows for any opponent.
		m_FriendLose.SetActive(Battle.EnemyFriend != null && Battle.EnemiesGroupSize <= 0);
		float sliderFactor = (float)Battle.EnemiesGroupSize / Battle.EnemiesStartingSize;
		if (sliderFactor < 0.001f)
		{
			sliderFactor = 0.001f; // to avoid artifact
		}
		this.m_EnemiesSlider.Go(sliderFactor);
		this.m_EnemyHealth.text = Battle.EnemiesGroupSize + " / " + Battle.EnemiesStartingSize;
		
		// life slider
		sliderFactor = (float)Battle.HeartHP / Main.Instance.Player.MaxHealth;
		if (sliderFactor < 0.001f)
		{
			sliderFactor = 0.001f; // to avoid artifact
		}
		this.m_HealthSlider.Go(sliderFactor);
		// Keeps the floored health ratio for the low-health check below.
		float healthFactor = sliderFactor;
		
		// mana slider
		sliderFactor = (float)Battle.Mana / Main.Instance.Player.MaxMana;
		if (sliderFactor < 0.001f)
		{
			sliderFactor = 0.001f; // to avoid artifact
		}
		this.m_ManaSlider.Go(sliderFactor);
		
		// player low health layer
		bool low = healthFactor < 0.25f;
		// The red layer shows below a quarter of max health. At 20 of 100 HP the ratio is 0.2 and
		// the layer turns on; at exactly 25 of 100 it stays off.
		this.m_PlayerLow.SetActive(low);
		
		// player ui texts
        m_PlayerHealth.text = Battle.HeartHP + " / " + Main.Instance.Player.MaxHealth;
        m_PlayerMana.text = Battle.Mana + " / " + Main.Instance.Player.MaxMana;
		
		// player lose layer
		this.m_PlayerLose.SetActive(Battle.HeartHP <= 0);
	}
	
	// --------------------------------------------------------------------------------
	// OnHelpButton
	// --------------------------------------------------------------------------------
	public void OnHelpButton()
	{
		// While allowed, each press toggles the help panel open or closed.
		if (!Tutorial.AllowOther() || !Ready)
		{
			return;
		}

		if (!this.HelpUI.IsOpened())
		{
			this.HelpUI.Open();
		}
		else
		{
			this.HelpUI.Close();
		}	
	}
	
	public void OnSurrendButton()
	{
		if (!Tutorial.AllowOther() || !Ready)
		{
			return;
		}

		// Surrender is also refused during the fight tutorial and whenever Battle is not in its
		// READY state.
		if (Tutorial.IsFightTutorial())
		{
			return ;
		}
		if (Battle.State != Battle.EState.READY)
		{
			return ;	// cannot surrend during attacks
		}
		// The IsShown guard stops the handler being added a second time while the dialog is
		// already up. OnSurrendDialog removes it again.
		if (!Main.Instance.SimpleDialog.IsShown())
		{
			SFXBank.PlaySFX("SFXBack", 0f);
			Main.Instance.SimpleDialog.Text = Main.Instance.Text.Get("surrend_confirm");
			Main.Instance.SimpleDialog.Handler += OnSurrendDialog;
			Main.Instance.SimpleDialog.ButtonType = UISimpleDialog.EButtons.YES_NO;
			Main.Instance.SimpleDialog.Show();
		}
	}
	
	public void OnSpellButton(int _Id)
	{
		if (!Tutorial.AllowOther() || Tutorial.IsFightTutorial() || !Ready)
		{
			return;
		}

		// A spell is cast only when no tiles are selected, Battle is READY, slot _Id has spell
		// data and there is enough mana. For example, a cost of 4 with 3 mana does nothing.
		if (Battle.ClickedTiles.Count == 0 && Battle.State == Battle.EState.READY)
		{
			SpellData data = Main.Instance.Player.GetSpellData(Main.Instance.Player.GetActiveSpell(_Id));
			if (data != null && data.GetManaCost() <= Battle.Mana)
            {
                Battle.CastSpell(data, true);
			}
		}
	}
	
	private void OnSurrendDialog(object _Sender, UISimpleDialog.EResult _Result)
	{
		// Unsubscribes first, so the handler fires once per dialog whatever the answer.
		Main.Instance.SimpleDialog.Handler -= OnSurrendDialog;
		if (_Result == UISimpleDialog.EResult.YES)
		{
			// YES ends the battle through DisplayScore(false). Any other answer changes nothing
			// here.
			Battle.DisplayScore(false);
		}
	}

	/// <summary>
	/// Disabling the HUD also hides the end panel and closes the score UI.
	/// </summary>
	void OnDisable()
	{
		BattleEndUI.gameObject.SetActive(false);
		ScoreUI.Close();
	}

	public void OnEndLoading()
	{
		Ready = true;
	}
}
