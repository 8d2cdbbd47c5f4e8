/*
 * Carousel of teaser pictures, each with a localized title. Start checks the inspector arrays and
 * shows picture 0. The left and right buttons and the swipe events move a wrapping index, and
 * UpdatePicture activates only the matching picture and sets its title. Swipe handlers are
 * subscribed in OnEnable and removed in OnDisable. The m_SlideRegistered flag keeps either side
 * from running twice in a row.
 */
using UnityEngine;
using UnityEngine.UI;

// display game teaser
public class UIBonus : MonoBehaviour 
{
	public GameObject[] PicturesList;       // list of all pictures teaser
	public string[] PicturesName;		// Picture titles. Use an empty string or a fewer count array to use default title (game_title key)
	private Text m_Title;
	private int m_CurrentPic;
	private bool m_SlideRegistered;

	//-------------------------------------------------------------------------
	// Start
	//-------------------------------------------------------------------------
	private void Start()
	{
		// random pictures teaser game play picture
		if (this.PicturesList == null || this.PicturesList.Length < 1)
		{
			Debug.LogError("Please specify the Pictures List");
			// With no pictures, Start stops before finding the title, and no picture is shown.
			return;
		}
		if (this.PicturesName == null || this.PicturesName.Length != this.PicturesList.Length)
		{
			// A name array of the wrong length is only logged, and UpdatePicture falls back to the
			// default title for each index it lacks.
			Debug.LogError("Missing or invalid Pictures Name array");
		}

		m_Title = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "bonus_title");
		m_CurrentPic = 0;
		this.UpdatePicture();
	}

	//-------------------------------------------------------------------------
	// UpdatePicture
	//-------------------------------------------------------------------------
	private void UpdatePicture()
	{
		if (this.PicturesList == null)
		{
			return;
		}

		for (int i = 0; i < PicturesList.Length; ++i)
		{
			PicturesList[i].SetActive(i == m_CurrentPic);
		}

		// The title uses PicturesName[i] as a text key when that entry exists and is non-empty,
		// and the game_title key otherwise. With 4 pictures and 2 names, pictures 2 and 3 get the
		// default title.
		if (this.PicturesName != null && m_CurrentPic < PicturesName.Length && !string.IsNullOrEmpty(PicturesName[m_CurrentPic]))
		{
			m_Title.text = Main.Instance.Text.Get(PicturesName[m_CurrentPic]);
		}
		else
		{
			m_Title.text = Main.Instance.Text.Get("game_title");
		}
	}

	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------
	private void Update () 
	{
	}

	//-------------------------------------------------------------------------
	// OnBtLeft
	//-------------------------------------------------------------------------
	public void OnBtLeft()
	{
		m_CurrentPic--;
		// Wraps around, so going left from picture 0 shows the last picture.
		if (m_CurrentPic < 0)
		{
			m_CurrentPic = PicturesList.Length - 1;
		}
		UpdatePicture();
	}

	//-------------------------------------------------------------------------
	// OnBtRight
	//-------------------------------------------------------------------------
	public void OnBtRight()
	{
		m_CurrentPic++;
		// Wraps around, so going right from the last picture returns to picture 0.
		if (m_CurrentPic >= PicturesList.Length)
		{
			m_CurrentPic = 0;
		}
		UpdatePicture();
	}

	//-------------------------------------------------------------------------
	// OnBtBack
	//-------------------------------------------------------------------------
	public void OnBtBack()
	{
		// Loads the main_menu scene by name.
		Application.LoadLevel("main_menu");
	}
	
	private void OnEnable()
	{
		// Skips when already subscribed or when Main has no instance. The flag is set only if a
		// SlideEvent exists, so a later enable can still subscribe.
		if (m_SlideRegistered || Main.Instance == null)
		{
			return;
		}
		SlideEvent slide = Main.Instance.Slide;
		if (slide != null)
		{
			slide.Left += OnLeft;
			slide.Right += OnRight;
			m_SlideRegistered = true;
		}	
	}
	
	private void OnDisable()
	{
		if (!m_SlideRegistered || Main.Instance == null)
		{
			return;
		}
		SlideEvent slide = Main.Instance.Slide;
		if (slide != null)
		{
			slide.Left -= OnLeft;
			slide.Right -= OnRight;
			m_SlideRegistered = false;
		}			
	}
	
	/// <summary>
	/// A left swipe shows the next picture and a right swipe shows the previous one, the reverse of
	/// the button names.
	/// </summary>
	private void OnLeft(object _Sender, object _Args)
	{
		OnBtRight();
	}
	
	private void OnRight(object _Sender, object _Args)
	{
		OnBtLeft();
	}
}
