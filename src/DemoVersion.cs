/*
 * Shows a demo notice on the scene's Canvas. If an expiration date has been set and has passed, it
 * turns the notice into a red warning and quits the application. UpdateDemo runs as a
 * self-restarting coroutine: it creates the label once, keeps the notice visible only through the
 * first ten-second wait, then checks expiry and starts itself again. SetExpirationDate writes a
 * static field, so the date is shared by every instance and applies from the next check on.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class DemoVersion : Singleton<DemoVersion>
{
    const string demoNormalText = "Demo version not for distribution.";
    const string demoExpiredText = "Demo expired ! Application will quit in few seconds...";
    /// <summary>
    /// The minimum DateTime means no expiry is set; both checks below treat only later dates as a
    /// real expiration.
    /// </summary>
    private static DateTime expirationDate = new DateTime(1,1,1);

    private GameObject text;
    private GameObject UICanvas;
    private bool messageAlreadyDisplayed = false;

    void Start () 
    {
        UICanvas = null;
        text = null;
        StartCoroutine(UpdateDemo());
    }

    public static void SetExpirationDate( DateTime date )
    {
        expirationDate = date;
    }

    IEnumerator UpdateDemo()
    {
        Debug.Log("Update Demo Version Status");

        // Look for UI
        if( UICanvas == null )
            try  
            {
                UICanvas = GameObject.Find("Canvas");
            }
            catch (Exception e)
            {
                Debug.LogError("Demo UI Canvas Not Found " + e.Message);
                yield break;
            }
        
        // UI found + label
        if( UICanvas != null && text == null )
        {
            text = (GameObject)Instantiate(Resources.Load("DemoVersionText"));
            text.transform.SetParent(UICanvas.transform, false);
            text.GetComponent<Text>().text = demoNormalText;
            if (expirationDate.CompareTo(new DateTime(1, 1, 1)) > 0)
                text.GetComponent<Text>().text += "Expire on " + expirationDate.ToShortDateString();
        }

        // Clear text
        if (messageAlreadyDisplayed && text != null)
            text.GetComponent<Text>().text = string.Empty;
        else
            messageAlreadyDisplayed = true;

        // On the first pass messageAlreadyDisplayed was false, so the notice stays up during this
        // wait; every later pass clears the text before waiting.
        yield return new WaitForSeconds(10);

        if (expirationDate.CompareTo(new DateTime(1, 1, 1)) > 0 &&
            expirationDate.CompareTo(DateTime.Now) < 0 &&
            text != null)
        {
            Debug.Log("Demo Expired");
            text.GetComponent<Text>().text = demoExpiredText;
            text.GetComponent<Text>().color = Color.red;
            yield return new WaitForSeconds(5);
            Application.Quit();
            yield break;
        }

        // Starting a new coroutine instead of looping ends this one, so the expiry check repeats
        // roughly every ten seconds while the object lives.
        StartCoroutine(UpdateDemo());
    }

    void Update()
    {

    }
}
