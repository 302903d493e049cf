/*
 * A static call turns a notification type into translated text, adds any extra words after a
 * space, and hands it to the enabled manager. When none is registered, the manager is found by a
 * scene search. Its coroutine shows the message for showTime seconds, then blanks it. Without a
 * manager or text, the message only goes to the log.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Shows a short localised message on the current scene's UI and clears it after showTime.
public class NotificationsManager : MonoBehaviour
{
    public enum NotificationType { Red, Blue, GPError, DataSaved }

    public Text notificationText;
    public float showTime = 3f;

    static NotificationsManager instance;

    void Awake()
    {
        if (notificationText == null)
        {
            notificationText = GetComponentInChildren<Text>(true);
        }
        if (notificationText != null)
        {
            // The text starts blank until the first notification.
            notificationText.text = string.Empty;
        }
    }

    void OnEnable()
    {
        instance = this;
    }

    void OnDisable()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static void ShowNotification(NotificationType type, string extra = "")
    {
        string message = GetMessage(type);
        if (!string.IsNullOrEmpty(extra))
        {
            message += " " + extra;
        }

        if (instance == null)
        {
            instance = FindObjectOfType<NotificationsManager>();
        }
        if (instance == null || instance.notificationText == null)
        {
            Debug.Log("Notification: " + message);
            return;
        }
        // Stopping the running coroutine keeps an older message's timer from blanking the new one
        // early, so each message gets the full showTime.
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.ShowCor(message));
    }

    IEnumerator ShowCor(string message)
    {
        notificationText.text = message;
        yield return new WaitForSeconds(showTime);
        notificationText.text = string.Empty;
    }

    static string GetMessage(NotificationType type)
    {
        switch (type)
        {
            case NotificationType.Red:
                return LocalisationManager.Translate("TeamRedNotificationText");
            case NotificationType.Blue:
                return LocalisationManager.Translate("TeamBlueNotificationText");
            case NotificationType.GPError:
                return LocalisationManager.Translate("GPErrorNotificationText");
            // DataSaved and any other value use the saved text.
            default:
                return LocalisationManager.Translate("DataSavedNotificationText");
        }
    }
}
