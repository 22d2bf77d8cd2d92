/*
 * Shows the shared "Dialog" scene with given texts and button actions. Each show method makes a
 * DialogListener and returns it at once, while a coroutine on GameSystem loads the scene
 * additively. Once the scene has loaded, the coroutine finds the DialogSampleScript and passes it
 * the texts with that same listener. Actions set on the listener right after the call are
 * therefore in place before the dialog can show.
 */
using System;
using System.Collections;
using Lean.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuaroNor.UI
{
    /// <summary>
    /// What a dialog's buttons do. Returned at once, before the dialog scene has loaded, so the
    /// caller can still set the actions.
    /// </summary>
    public class DialogListener
    {
        /// <summary>
        /// button3Action and onDismissed have no chained setters and are assigned directly.
        /// </summary>
        public Action button1Action;
        public Action button2Action;
        public Action button3Action;
        public Action onDismissed;

        public DialogListener setOnButton1Click(Action action)
        {
            button1Action = action;
            return this;
        }

        public DialogListener setOnButton2Click(Action action)
        {
            button2Action = action;
            return this;
        }
    }

    /// <summary>
    /// Opens the "Dialog" scene additively and fills its DialogSampleScript.
    /// </summary>
    public static class DialogUtil
    {
        private const string SCENE_DIALOG = "TwistTheBall-PlatformJumper/Scene/Dialog";

        public static DialogListener showDialogConfirm(string title, string message, string button)
        {
            DialogListener listener = new DialogListener();
            GameSystem.instance.StartCoroutine(show(dialog => dialog.showDialogConfirm(title, message, button, listener)));
            return listener;
        }

        public static DialogListener showDialog2Buttons(string title, string message, string button1, string button2)
        {
            DialogListener listener = new DialogListener();
            GameSystem.instance.StartCoroutine(show(dialog => dialog.showDialog2Buttons(title, message, button1, button2, listener)));
            return listener;
        }

        /// <summary>
        /// The returned listener is dropped, so the OK button gets no extra action.
        /// </summary>
        public static void showDialogUnknownError()
        {
            showDialogConfirm(LeanLocalization.GetTranslationText("error"),
                LeanLocalization.GetTranslationText("network_error_msg"),
                LeanLocalization.GetTranslationText("ok"));
        }

        private static IEnumerator show(Action<DialogSampleScript> fill)
        {
            // FindObjectOfType returns whichever matching object Unity finds first, so with two
            // dialog scenes loaded at once the fill may reach the older one.
            yield return SceneManager.LoadSceneAsync(SCENE_DIALOG, LoadSceneMode.Additive);
            fill(UnityEngine.Object.FindObjectOfType<DialogSampleScript>());
        }
    }
}
