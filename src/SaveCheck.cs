/// <summary>
/// Dirty flag: it starts as changed, Saved clears it and Changed sets it again.
/// </summary>
public class SaveCheck
{
	protected bool m_Changed = true;

	public virtual void Saved()
	{
		m_Changed = false;
	}

	public virtual void Changed()
	{
		m_Changed = true;
	}

	public virtual bool HasChanged()
	{
		return m_Changed;
	}
}
