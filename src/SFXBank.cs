/*
 * Plays and stops sounds by name through child objects of the current bank instance that hold an
 * AudioSource. Instance is set on enable and cleared on disable, and both static calls return
 * early while it is null or while the player's sound is off.
 */
using UnityEngine;
using System.Collections.Generic;

public class SFXBank : MonoBehaviour
{
	/// <summary>
	/// Name-to-child cache shared by every instance; only children that had an AudioSource are
	/// stored, and it is emptied on each enable and disable.
	/// </summary>
	static private Dictionary<string, GameObject> 	m_SFXBank = new Dictionary<string, GameObject>();
	public static SFXBank							Instance = null;

	void Start()
	{
		Instance = this;
	}

	void OnEnable()
	{
		Instance = this;
		m_SFXBank.Clear();
	}

	void OnDisable()
	{
		Instance = null;
		m_SFXBank.Clear();
	}

	protected static AudioSource FindSFX(string _ID)
	{
		GameObject	sfx = null;
		AudioSource	source = null;

		if(m_SFXBank.TryGetValue(_ID, out sfx) == true)
		{
			source = sfx.GetComponent<AudioSource>();
		}
		else
		{
			// On a cache miss, the bank's children are searched by name; a child without an
			// AudioSource is not cached, and the error below is logged.
			sfx = UnityTools.FindChildByName(Instance.gameObject, _ID);
			if(sfx != null)
			{
				source = sfx.GetComponent<AudioSource>();
				if(source != null)
				{
					m_SFXBank[_ID] = sfx;
				}
			}
			else
			{
				Debug.LogWarning("Could not find sound " + _ID);
				return null;
			}
		}

		if(source == null)
		{
			Debug.LogError("Could not find AudioSource for sound "+_ID);
		}

		return source;
	}

	static public void PlaySFX(string _ID, float _Delay = 0)
	{
		if(Instance == null)
		{
			Debug.LogError("SFXBank instance not created");
			return;
		}

		if(Singleton<Main>.Instance.Player.EnableSound == false)
			return;

		AudioSource	source = FindSFX(_ID);
		if(source != null)
		{
			if(_Delay > 0.0f)
			{
				source.PlayDelayed(_Delay);
			}
			else
			{
				source.Play();
			}
		}
	}

	static public void StopSFX(string _ID)
	{
		if(Instance == null)
		{
			Debug.LogError("SFXBank instance not created");
			return;
		}

		if(Singleton<Main>.Instance.Player.EnableSound == false)
			return;

		AudioSource	source = FindSFX(_ID);
		if(source != null)
		{
			source.Stop();
		}
	}
}
