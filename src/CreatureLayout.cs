/*
 * Builds a random look for a creature from its child objects. Start groups the children whose
 * names contain "head", "belt", "body", "feet" or "hands", and hides them all. One child per group
 * is then shown at random, and again every second.
 */
using UnityEngine;

public class CreatureLayout : MonoBehaviour 
{
    enum EPart
    {
       head = 0, 
       belt,
       body,
       feet,
       hands,
       COUNT 
    };

    private GameObject[][] m_Parts;
    private float m_RandomCooldown;
	
    // Use this for initialization
	void Start () 
    {
        m_Parts = new GameObject[(int)EPart.COUNT][];

        string[] names = System.Enum.GetNames(typeof(EPart));

        // Inactive children are not returned. Every object has one Transform, so each child is
        // counted and stored once.
        Component[] components = gameObject.GetComponentsInChildren(typeof(Transform));

        // Enum values come in order, so COUNT ends the loop. Each part takes two passes: one
        // counts matches to size its array, one fills it. A child whose name holds two part names
        // joins both groups.
        foreach (EPart part in System.Enum.GetValues(typeof(EPart)))
        {
            if (part == EPart.COUNT)
            {
                break;
            }
            uint cpt = 0;
            foreach (Component c in components)
            {
                if (c.gameObject.name.Contains(names[(int)part]))
                {
                    ++cpt;
                }
            }
            if (cpt == 0)
            {
                continue;
            }
            // Parts with no matching child keep a null entry, which RandomizeCreature skips.
            m_Parts[(int)part] = new GameObject[cpt];
            cpt = 0;
            foreach (Component c in components)
            {
                if (c.gameObject.name.Contains(names[(int)part]))
                {
                    GameObject go = (GameObject)c.gameObject;
                    m_Parts[(int)part][cpt++] = go;
                    go.SetActive(false);
                }
            }

        }
        m_RandomCooldown = 1.0f;
        RandomizeCreature();
	}
	
	// Update is called once per frame
	void Update () 
    {
        m_RandomCooldown -= Time.deltaTime;
        if (m_RandomCooldown <= 0.0f)
        {
            // Adding one second instead of resetting keeps the overshoot: −0.02 becomes 0.98.
            ++m_RandomCooldown;
            RandomizeCreature();
        }
	}

    void RandomizeCreature()
    {
        for (uint p = 0; p < (uint)EPart.COUNT; ++p)
        {
            if (m_Parts[p] == null)
            {
                continue;
            }
            foreach (GameObject go in m_Parts[p])
            {
                go.SetActive(false);
            }
            // Random.Range on ints excludes the upper bound, so every drawn index is valid.
            int part = Random.Range(0, m_Parts[p].Length);
            m_Parts[p][part].SetActive(true);
        }
    }
}
