/*
 * Fills the three spell-help labels with localised tutorial strings once at startup. Each label is
 * found by its child name, and each string by its text key.
 */
using UnityEngine;
using UnityEngine.UI;

//-----------------------------------------------------------------------------
// UISpellsHelp Class:
//-----------------------------------------------------------------------------
public class UISpellsHelp : MonoBehaviour 
{
	void Start () 
	{
		Text pTurnText = UnityTools.FindChildComponentdByName<Text>(gameObject, "TurnText");
		pTurnText.text = Singleton<Main>.Instance.Text.Get("tuto_spell_turn");

		Text pLevelText = UnityTools.FindChildComponentdByName<Text>(gameObject, "LevelText");
		pLevelText.text = Singleton<Main>.Instance.Text.Get("tuto_spell_level");

		Text pCostText = UnityTools.FindChildComponentdByName<Text>(gameObject, "CostText");
		pCostText.text = Singleton<Main>.Instance.Text.Get("tuto_spell_cost");
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
