using UnityEngine;

/// <summary>
/// Scrolls the texture of the object's renderer while Running.
/// </summary>
public class UVScroll : MonoBehaviour
{
	public bool Running;
	public Vector2 Speed = new Vector2(0.0f, 1.0f); // texture sizes per second

	private Renderer m_Renderer;

	void Start()
	{
		m_Renderer = GetComponent<Renderer>();
	}

	void Update()
	{
		if (Running && m_Renderer != null && m_Renderer.materials.Length > 0)
		{
			m_Renderer.materials[0].mainTextureOffset += Speed * Time.deltaTime;
		}
	}
}
