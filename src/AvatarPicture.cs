/*
 * Shows a friend's avatar on the attached RawImage, or the texture the image had before any avatar
 * was set. Setting FBFriend runs Refresh, which shows a cached Picture, starts a download when
 * only a URL exists, or restores the original texture. m_CurrentFBFriend holds the last Id
 * handled, so assigning a friend with the same Id again does nothing until a null friend or a
 * failed download clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AvatarPicture : MonoBehaviour 
{
    protected AccountManager.FBFriend m_FBFriend;
    public float Delay;

    protected RawImage m_Image;
    protected Texture m_Original;
    protected string m_CurrentFBFriend = string.Empty;

    public AccountManager.FBFriend FBFriend
    {
        get
        {
            return m_FBFriend;
        }
        set
        {
            m_FBFriend = value;
            Refresh();
        }
    }

    private void Refresh()
    {
        if (m_Image == null)
        {
            m_Image = GetComponent<RawImage>();
        }

        // Captured once, on the first refresh that finds an image, so every later fallback returns
        // to the texture shown before any avatar.
        if (m_Original == null && m_Image != null)
        {
            m_Original = m_Image.texture;
        }

        if (m_FBFriend != null)
        {
            if (m_FBFriend.Id != m_CurrentFBFriend)
            {
                m_CurrentFBFriend = m_FBFriend.Id;
                if (m_FBFriend.Picture != null)
                {
                    ActivatePicture();
                }
                else
                {
                    if (!string.IsNullOrEmpty(m_FBFriend.PictureURL))
                    {
                        StartCoroutine(DownloadAvatar());
                    }
                    else
                    {
                        ActivatePicture();
                    }
                }
            }
        }
        else
        {
            m_CurrentFBFriend = string.Empty;
            ActivatePicture();
        }
    }

    private void ActivatePicture()
    {
        if (m_Image != null)
        {
            if (m_FBFriend != null && m_FBFriend.Picture != null)
            {
                m_Image.texture = m_FBFriend.Picture;
            }
            else
            {
                m_Image.texture = m_Original;
            }
        }
        else
        {
            Debug.LogError("RawImage component is missing");
        }
    }

    private IEnumerator DownloadAvatar()
    {
        // Kept locally so that, if FBFriend changes during the wait or download, the texture is
        // still stored on the friend who requested it.
        AccountManager.FBFriend friend = m_FBFriend;

        if (Delay > 0f)
        {
            yield return new WaitForSeconds(Delay);
            // The delay applies once; later downloads start at once.
            Delay = 0f;
        }

        WWW www = new WWW(friend.PictureURL);
        yield return www;

        // Caching the texture on the friend lets later refreshes skip the download. A failed
        // download keeps no texture, and the next refresh of this friend tries again.
        if (string.IsNullOrEmpty(www.error))
        {
            friend.Picture = www.texture;
        }
        else if (friend == m_FBFriend)
        {
            // A failure for a friend who has since been replaced leaves the newer friend's Id
            // alone.
            m_CurrentFBFriend = string.Empty;
        }

        // Runs even after a failure, so the original texture is restored when the current friend
        // has no picture.
        ActivatePicture();
    }
}
