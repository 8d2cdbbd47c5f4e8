/*
 * When EventAttack is called, turns on the TrainingDummy animator if one is set and replays
 * mannequin_anim from its start.
 */
using UnityEngine;

public class GoblinEventListener : MonoBehaviour {

    public Animator TrainingDummy;

	void Start () {}
	void Update () {}

    public void EventAttack()
    {
        if (TrainingDummy != null)
        {
            TrainingDummy.enabled = true;
            TrainingDummy.Play("mannequin_anim", 0, 0);
        }
    }
}
