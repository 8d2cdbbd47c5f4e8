using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Free values attached to an object, such as the in-app item a store button sells.
/// </summary>
public class UserParams : MonoBehaviour
{
	public Dictionary<string, object> Params = new Dictionary<string, object>();
}
