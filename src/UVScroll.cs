using UnityEngine;

/// <summary>
/// Scrolls the texture of the object's renderer while Running.
/// </summary>
public class UVScroll : MonoBehaviour
{
	public bool Running;
	public Vector2 Speed = new Vector2(0.0f, 1.0f); // texture sizes per second

	void Update()
	{
		Renderer lRenderer = GetComponent<Renderer>();
		if (Running && lRenderer != null && lRenderer.materials.Length > 0)
		{
			lRenderer.materials[0].mainTextureOffset += Speed * Time.deltaTime;
		}
	}
}
