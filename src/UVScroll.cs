using UnityEngine;

/// <summary>
/// Scrolls the texture of the object's renderer while Running.
/// </summary>
public class UVScroll : MonoBehaviour
{
	public bool Running;
}
