using UnityEngine;
using System.Collections.Generic;

public class TutorialData : SaveCheck {

	public enum ETutorialState {
		INTRO,
		HEART, // explain upgrade heart: -1/+1/free
		TREASURE, // explain Gold: +1 per quest + boss chains
		LIBRARY, // explain Experience: +1 per quest running the full streak + boss
		LAIR, // explain units: swords/shield/quiver for archers. You can't deal wounds directly.
		START_FIGHT, // explain Fight button
		BUILD_LAIR, // explain how to build 1/2/3 type of units, enemy turn
		FINISH_ROOMS_INTRO,
		SHOW_ENEMY,
		SHOW_CHAIN, // Show the suggested chain to attack
		CHAIN_ATTACK_1, // explain first attack
		SHOW_ENEMY_TURN, // enemy turn
		SHOW_GOLD, // explain gold
		CHAIN_GOLD, // a chain of treasure to earn 3~5 gold
		SHOW_JOKER, // explain the joker
		CHAIN_ATTACK_2, // second attack
		SHOW_LIFE, // explain the heart
		CHAIN_LIFE, // last chain before dealing damage
		SHOW_FINISH_FIGHT, // explain end of fight
		DONE_FIRST_FIGHT, // explain you can close the panel and see the rewards
		SECOND_FIGHT, // explain upgraded chain count
		SHOW_SPELLS, // explain spells
		WAIT_CHAMPION, // explain champions are activated
		SHOW_GOBLIN_CHAMPION, // goblin champion animation
		SHOW_ENEMY_CHAMPION, // enemy champion animation
		DONE_SECOND_FIGHT,
		THIRD_FIGHT, // explain you can always skip the turn, and reveal a book frame instead of a tile
		SHOW_FIGHT_HELP, // explain the help button + table description
		DONE,
	}

	public enum EObjective {
		NONE,
		TOUCH,
		SELECT_HEART = 10,
		SELECT_TREASURE,
		SELECT_LIBRARY,
		SELECT_LAIR,
		SELECT_TRAINING,
		UPGRADE_HEART = 20,
		UPGRADE_TREASURE,
		UPGRADE_LIBRARY,
		UPGRADE_LAIR,
		UPGRADE_TRAINING,
		SELECT_FIGHT = 30,
	}

	/// <summary>
	/// Field default is DONE so a save with no "state" key means the tutorial was finished; the
	/// constructor resets it to INTRO for a fresh player.
	/// </summary>
	protected TutorialData.ETutorialState m_State = TutorialData.ETutorialState.DONE;
	public TutorialData.ETutorialState State {
		get { return m_State; }
		// Every setter flags the data as changed so the next save includes it.
		set { m_State = value; Changed(); }
	}

	protected TutorialData.EObjective m_Objective;
	public TutorialData.EObjective Objective {
		get { return m_Objective; }
		set { m_Objective = value; Changed(); }
	}

	protected int m_StateParams;
	public int StateParams {
		get { return m_StateParams; }
		set { m_StateParams = value; Changed(); }
	}

	public bool Restore;

	public TutorialData() {
		m_State = TutorialData.ETutorialState.INTRO;
		m_Objective = TutorialData.EObjective.NONE;
		m_StateParams = 0;
		Restore = false;
	}

	// Serialize into dictionnary

	public void Serialize(ref Dictionary<string, object> _Data) {
		// Enums are stored as ints, so the declared order of both enums is part of the save
		// format; inserting or reordering values breaks existing saves.
		_Data["state"] = (int)m_State;
		_Data["obj"] = (int)m_Objective;
		_Data["param"] = m_StateParams;
		Saved();
	}

	// Deserialize from save table

	public void Deserialize(ref Dictionary<string, object> _Data) {
		object lValue;
		if (_Data.TryGetValue("state", out lValue)) {
			// Convert.ToInt32 accepts whatever numeric type the save table handed back (int, long,
			// double).
			int lStateValue = System.Convert.ToInt32(lValue);
			m_State = (TutorialData.ETutorialState)lStateValue;
		} else {
			m_State = TutorialData.ETutorialState.DONE;
		}
		if (_Data.TryGetValue("obj", out lValue)) {
			int lObjValue = System.Convert.ToInt32(lValue);
			m_Objective = (TutorialData.EObjective)lObjValue;
		} else {
			m_Objective = TutorialData.EObjective.NONE;
		}
		if (_Data.TryGetValue("param", out lValue)) {
			m_StateParams = System.Convert.ToInt32(lValue);
		} else {
			m_StateParams = 0;
		}

		// Tutorial in progress when saving: restore it
		if (m_State != TutorialData.ETutorialState.DONE) {
			// Restore tells the tutorial flow to resume from this state instead of starting over.
			Restore = true;

			// A fight can't be resumed mid-battle, so any state inside the first fight rewinds to
			// the Fight button. This relies on SHOW_ENEMY..DONE_FIRST_FIGHT staying contiguous in
			// the enum.
			if (m_State >= TutorialData.ETutorialState.SHOW_ENEMY && m_State <= TutorialData.ETutorialState.DONE_FIRST_FIGHT) {
				m_State = TutorialData.ETutorialState.START_FIGHT;
				m_Objective = TutorialData.EObjective.SELECT_FIGHT;
			}
			// States strictly between SECOND_FIGHT and DONE_SECOND_FIGHT keep their state but lose
			// any pending objective.
			if (m_State > TutorialData.ETutorialState.SECOND_FIGHT && m_State < TutorialData.ETutorialState.DONE_SECOND_FIGHT) {
				m_Objective = TutorialData.EObjective.NONE;
			}
			// Anything after THIRD_FIGHT but before DONE rewinds to THIRD_FIGHT.
			if (m_State > TutorialData.ETutorialState.THIRD_FIGHT && m_State < TutorialData.ETutorialState.DONE) {
				m_State = TutorialData.ETutorialState.THIRD_FIGHT;
				m_Objective = TutorialData.EObjective.NONE;
			}
		}

		Saved();
	}

}
