/*
 * Fills a modal dialog's title, message and buttons, then brings it in. Each call first clears the
 * listeners on every button and on the cover, so handlers from an earlier showing never stack up.
 * Every click goes through Run, which dismisses the dialog when its handler is null.
 */
using System;
using Promises;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Modal dialog with up to three buttons. A button shown without a handler dismisses the dialog;
/// one with a handler only runs it. With TapOut, tapping the cover runs onCoverBackground.
/// </summary>
public sealed class DialogView : View
{
    [Flags]
    public enum Options
    {
        ButtonA = 1 << 0,
        ButtonB = 1 << 1,
        ButtonCancel = 1 << 2,
        TapOut = 1 << 3,
    }

    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Button buttonA;
    [SerializeField] private TMP_Text buttonAText;
    [SerializeField] private Button buttonB;
    [SerializeField] private TMP_Text buttonBText;
    [SerializeField] private Button buttonCancel;
    [SerializeField] private TMP_Text buttonCancelText;
    [SerializeField] private Button coverButton;

    public void ConfigureAndShowDialog(string title, string message, string buttonA, string buttonB, Action onA)
    {
        // Only A and B are shown. B gets no handler, so tapping it dismisses the dialog, while A
        // runs onA.
        ConfigureAndShowDialog(title, message, buttonA, buttonB, null, onA, options: Options.ButtonA | Options.ButtonB);
    }

    /// <summary>
    /// Only the buttons named in options are shown; buttonC is the cancel button.
    /// </summary>
    public void ConfigureAndShowDialog(string title, string message, string buttonA, string buttonB = null, string buttonC = null,
        Action onA = null, Action onB = null, Action onC = null, Action onCoverBackground = null, Options options = Options.ButtonA)
    {
        titleText.SetText(title);
        messageText.SetText(message);

        // Each flag test masks one bit. With ButtonA|TapOut (1|8 = 9), 9 & 1 is 1, so A shows, and
        // 9 & 2 is 0, so B is hidden.
        Configure(this.buttonA, buttonAText, buttonA, onA, (options & Options.ButtonA) != 0);
        Configure(this.buttonB, buttonBText, buttonB, onB, (options & Options.ButtonB) != 0);
        Configure(buttonCancel, buttonCancelText, buttonC, onC, (options & Options.ButtonCancel) != 0);

        // Cleared even without TapOut, so a cover listener from an earlier showing cannot act this
        // time.
        coverButton.onClick.RemoveAllListeners();
        if ((options & Options.TapOut) != 0)
        {
            coverButton.onClick.AddListener(() => Run(onCoverBackground));
        }

        TransitionIn();
    }

    public IPromise Dismiss()
    {
        return TransitionOut();
    }

    private void Configure(Button button, TMP_Text label, string text, Action action, bool visible)
    {
        button.gameObject.SetActive(visible);
        label.gameObject.SetActive(visible);
        label.SetText(text);

        // Hidden buttons still get a listener, but an inactive button object receives no clicks.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => Run(action));
    }

    private void Run(Action action)
    {
        if (action == null)
        {
            Dismiss();
            return;
        }

        action();
    }
}
