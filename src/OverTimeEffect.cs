using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on a tile. Each Apply() is one turn of damage, or healing when Damage is negative.
/// </summary>
public class OverTimeEffect : MonoBehaviour {

	public GameObject FXOnApply;
	public int Damage;
	public int NbTurns = 3;
	public List<GameObject> FXToDestroy = new List<GameObject>();

	// Use this for initialization
	public void Start () {
	
	}
	
	// Update is called once per frame
	public void Update () {
	
	}

	public void Apply()
	{
		if( Damage != 0 )
		{
			// Apply damage	
			Tile Hit = gameObject.GetComponent<Tile>();
			if( Hit != null )
			{
				// Positive damage stops at 0, leaves a dead tile at 0, and queues it in ClickedTiles
				// only once. Negative damage is applied unclamped.
				if( Damage > 0  && Hit.Health > 0)
				{
					Hit.Health -= Damage;
					// Death
					if( Hit.Health <= 0 )
					{
						Hit.Health = 0;
						if( !Battle.ClickedTiles.Contains(Hit.TileId) )
						{
							Battle.ClickedTiles.Add(Hit.TileId);		
						}
					}
				}
				else if( Damage < 0 )
				{
					Hit.Health -= Damage;
				}
			}
			if( FXOnApply != null )
			{
				GameObject ApplyFX = GameObject.Instantiate(FXOnApply);
				ApplyFX.transform.parent = gameObject.transform;
				ApplyFX.transform.localPosition = new Vector3(0,TilesFactory.TileSize.y,0);
				ApplyFX.SetActive(true);
				Destroy(ApplyFX, 2.0f);
			}
		}
		
		// With NbTurns 3, the third Apply removes the FX and this component. NbTurns 0 or less
		// never expires.
		if( NbTurns > 0 )
		{
			NbTurns--;
			if( NbTurns == 0 )
			{
				// Remove
				foreach( GameObject fx in FXToDestroy )
				{
					Destroy(fx);
				}
				FXToDestroy.Clear();
				if( FXOnApply != null )
				{
					Destroy(FXOnApply);
					FXOnApply = null;
				}
				Destroy(this);
			}
		}
	}
}
