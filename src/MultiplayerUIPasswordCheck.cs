/*
 * Gates joining a password-protected room: the room password comes in through SetPassword, and the
 * typed one arrives from the input field's end-edit event. CheckPassword then either asks the
 * network launcher to join or flashes the field red. FindComponents wires the field and captures
 * its starting color, which every reset and flash returns to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerUIPasswordCheck : UISingleScreenBase
{
    public InputField passwordInputField;
    string roomPassword;
    string enteredPassword;

    NetworkLauncher networkLauncher;
    Image inputFieldImage;
    Color defaultColor;
    readonly Color wrongPasswordColor = new Color(1f, 0f, 0f);
    float flasShowTime;
    readonly float flasMaxShowTime = 0.5f;

    /// <summary>
    /// Clears both passwords and the field, so SetPassword has to be called after activation for
    /// the check to have a room password to compare.
    /// </summary>
    protected override void ActionsOnActivation()
    {
        inputFieldImage.color = defaultColor;
        passwordInputField.text = null;
        roomPassword = null;
        enteredPassword = null;
    }

    protected override void ActionsOnDeactivation()
    {
    }

    public void SetPassword(string newPassWord)
    {
        roomPassword = newPassWord;
    }

    public void EnterPassword(string passWord)
    {
        enteredPassword = passWord;
    }

    public void CheckPassword()
    {
        if (enteredPassword == roomPassword)
        {
            networkLauncher.JoinRoomWithPassword();
        }
        else
        {
            StartCoroutine(WrongPasswordVisualisationCor());
        }
    }

    /// <summary>
    /// Fades from red to the captured default over 0.5 seconds; at 0.25 seconds the blend factor is
    /// 0.5, giving the midpoint color. The final assignment lands exactly on the default, since the
    /// loop can exit short of a factor of 1.
    /// </summary>
    protected IEnumerator WrongPasswordVisualisationCor()
    {
        flasShowTime = 0;
        while (flasShowTime < flasMaxShowTime)
        {
            inputFieldImage.color = Color.Lerp(wrongPasswordColor, defaultColor, flasShowTime / flasMaxShowTime);
            flasShowTime += Time.deltaTime;
            yield return null;
        }
        inputFieldImage.color = defaultColor;
    }

    protected override void FindComponents()
    {
        base.FindComponents();
        InputField.SubmitEvent submitEvent = new InputField.SubmitEvent();
        submitEvent.AddListener(EnterPassword);
        passwordInputField.onEndEdit = submitEvent;
        networkLauncher = FindObjectOfType<NetworkLauncher>();
        inputFieldImage = passwordInputField.GetComponent<Image>();
        defaultColor = inputFieldImage.color;
    }
}
