using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One message at a time, shown until its close condition holds; the condition is checked each
/// frame once the popup is fully in and the message has shown for minimumShowTime.
/// </summary>
public sealed class PopupMessage : View
{
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Image iconImage;
    [SerializeField] private float minimumShowTime = 3f;

    private string message;
    private Sprite icon;
    private Func<bool> closeCondition;
    private float shownAt;

    /// <summary>
    /// Replaces any message already showing.
    /// </summary>
    public void DisplayMessage(string message, Sprite icon, Func<bool> closeCondition)
    {
        this.message = message;
        this.icon = icon;
        this.closeCondition = closeCondition;
        shownAt = Time.time;

        messageText.SetText(message);
        iconImage.sprite = icon;

        TransitionIn();
    }

    /// <summary>
    /// Hides the message showing and returns the action that shows it again, or null when none
    /// shows.
    /// </summary>
    public Action Hide()
    {
        if (closeCondition == null)
        {
            return null;
        }

        var hiddenMessage = message;
        var hiddenIcon = icon;
        var hiddenCondition = closeCondition;
        Close();

        return () => DisplayMessage(hiddenMessage, hiddenIcon, hiddenCondition);
    }

    private void Update()
    {
        if (ViewState == ViewState.In && Time.time >= shownAt + minimumShowTime && closeCondition != null && closeCondition())
        {
            Close();
        }
    }

    private void Close()
    {
        closeCondition = null;
        TransitionOut();
    }
}
