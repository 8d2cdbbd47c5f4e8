/*
 * Registers the device for Android push messages through the GCM wrapper and forwards the
 * resulting token to the game server. Start does this only if the network is reachable and the
 * first sender id is set. It installs the callbacks and then calls Register. The registered and
 * unregistered callbacks set or clear m_PushToken and reset m_TokenSent. Update then retries
 * delivery every RETRY_DELAY seconds while a token is held but not yet sent. It tries only when
 * the server account exists and a ping reports a connection.
 */
using AndroidNative;
using UnityEngine;
using System.Collections.Generic;
using System;

public class PushManager : Singleton<PushManager> 
{
    const float RETRY_DELAY = 30.0f;

    /// <summary>
    /// ANDROID SENDER ID
    /// </summary>
    public string[] ANDROID_SENDER_IDS;

    /// <summary>
    /// Describes the latest GCM event; each callback overwrites it rather than appending.
    /// </summary>
    private string _text = "(null)";

    protected bool m_TokenSent = false;
    /// <summary>
    /// Starts at zero, so the first send attempt happens on the first Update that sees a token;
    /// later attempts wait RETRY_DELAY seconds.
    /// </summary>
    protected float m_Timer = 0.0f;

    // Logic
    protected string m_PushToken = string.Empty;
    public string PushToken { get { return m_PushToken; } }

    void Start ()
    {
        // Only if internet is available
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // We need at least one sender id
            if (ANDROID_SENDER_IDS == null || ANDROID_SENDER_IDS.Length < 1 || string.IsNullOrEmpty(ANDROID_SENDER_IDS[0]))
            {
                Debug.LogError("Please specify at least one SENDER ID");
                return;
            }

            // Start
            GCM.Initialize();

            //sets the error callback
            GCM.SetErrorCallback((string errorId) =>
            {
                Debug.Log("Error!!! " + errorId);
                _text = "Error: " + errorId;
            });

            //sets the message callback
            GCM.SetMessageCallback((Dictionary<string, object> table) =>
            {
                Debug.Log("Message!!!");
                _text = "Message: " + System.Environment.NewLine;

                foreach (string key in table.Keys)
                {
                    _text += key + "=" + table[key] + System.Environment.NewLine;
                }
            });

            //sets the registred callback
            GCM.SetRegisteredCallback((string registrationId) =>
            {
                Debug.Log("Registered!!! " + registrationId);
                _text = "Register: " + registrationId;

                // Send to service
                m_PushToken = registrationId;
                // Clearing the flag makes Update send this token, even if an earlier token was
                // already delivered.
                m_TokenSent = false;
            });


            //sets the unregistred callback
            GCM.SetUnregisteredCallback((string registrationId) =>
            {
                Debug.Log("Unregistered!!! " + registrationId);
                _text = "Unregister: " + registrationId;

                // Reset Token
                m_PushToken = string.Empty;
                m_TokenSent = false;
            });

            //sets del messages callback
            GCM.SetDeleteMessagesCallback((int total) =>
            {
                Debug.Log("DeleteMessages!!! " + total);
                _text = "DeleteMessages: " + total;
            });

            GCM.Register(ANDROID_SENDER_IDS);
        }
    }

    void Update()
    {
        // Do we have a token and have not sent it yet...
        if (string.IsNullOrEmpty(m_PushToken) == false && m_TokenSent == false)
        {
            m_Timer -= Time.deltaTime;
            if (m_Timer < 0.0f)
            {
                // The timer is reset before pinging, so a slow or failed ping waits the full delay
                // instead of starting a new ping every frame.
                m_Timer = RETRY_DELAY;
                if (Singleton<GameServer>.Instance.HasServerAccount == true)
                {
                    Singleton<GameServer>.Instance.Ping
                        ((_Connected) =>
                            {
                                // The token is checked again because the unregistered callback can
                                // clear it while the ping is still pending.
                                if (_Connected == true && string.IsNullOrEmpty(m_PushToken) == false)
                                {
                                    Singleton<GameServer>.Instance.SetPushToken(m_PushToken, null);
                                    m_TokenSent = true;
                                }
                            
                            }, 4.0f);
                }
            }
        }
    }
}
