/*
 * Base for animated panels: Open activates the object and plays panel_in, Close plays panel_out,
 * and IsOpened is true only while panel_in is the animator's current state.
 */
using UnityEngine;

public class UIBasePanel : MonoBehaviour {

	protected bool m_Ready;
	protected Animator m_Animator;

	// Use this for initialization
	protected virtual void Start() {
		if (m_Animator == null) {
			m_Animator = gameObject.GetComponent<Animator>();
			if (m_Animator == null) {
				Debug.LogError("Missing animator");
			}
			m_Ready = true;
		}
	}

	public virtual void Open() {
		gameObject.SetActive(true);
		// Open can run before Unity calls Start, so Start is run here to fetch the Animator first.
		if (!m_Ready) {
			Start();
		}
		if (m_Animator != null) {
			m_Animator.SetBool("isHidden", false);
			m_Animator.Play("panel_in", 0, 0f);
		}
	}

	public virtual void Close () {
		if (m_Animator == null || !gameObject.activeSelf) {
			return;
		}
		m_Animator.SetBool("isHidden", true);
		m_Animator.Play("panel_out", 0, 0f);
	}

	public virtual bool IsOpened() {
		if (m_Animator == null || !gameObject.activeSelf) {
			return false;
		}
		return m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_in");
	}
}
