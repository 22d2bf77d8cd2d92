using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace QuaroNor.UI
{
/// <summary>
/// DialogSampleScript.cs is a BaseDialog which is created to triger in other scripts
/// without duplicating the code in creating dialog such as positioning, fading, sliding,
/// etc.
///
/// It supports creating 3 types of dialogs.
/// 1) A dialog with 1 button
/// 2) A dialog with 2 horizontal buttons
/// 3) A dialog with 3 vertical buttons.
/// 
/// Those buttons with their own information including label, length, colors, 
/// actions, etc, also needs to be sent to this script.
///
/// Usage:
///
/// - Attach this script onto a Dialog GameObject as a component.
/// - The scene or any other script which wants to trigger this dialog should load this dialog scene
///   and call one of the 3 of these showDialogXXX() functions.
/// </summary>
    public class DialogSampleScript : Dialog
    {
        public Text dialogTitle;
        public Text dialogBody;
        public Text dialogBody3Buttons;
        public GameObject group1Button;
        public GameObject group2Buttons;
        public GameObject group3Buttons;

        private Text bodyText;

        // Dialog listener instance
        private DialogListener listener;

        //min dialog height
        float minDialogHeight = 600;

        /// <summary>
        /// Show dialog with one confirm button.
        /// This is special dialog.
        /// Common behavior when click to the confirm button is close the dialog.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="description">Description.</param>
        /// <param name="confirmButtonLabel">Confirm button label.</param>
        /// <param name="listener">Listener.</param>
        public void showDialogConfirm
        (
            string title,
            string description,
            string confirmButtonLabel,
            DialogListener listener
        )
        {
            // Exactly one button group is active. The one- and two-button layouts share
            // dialogBody, so the three-button body's container is hidden.
            group1Button.SetActive(true);
            group2Buttons.SetActive(false);
            group3Buttons.SetActive(false);
            
            dialogBody3Buttons.transform.parent.gameObject.SetActive(false);

            dialogTitle.text = title;
            // bodyText records which Text holds the description; updateDialogHeight measures it.
            bodyText = dialogBody;
            bodyText.text = description;

            group1Button.transform.GetChild(0).GetComponentInChildren<Text>().text = confirmButtonLabel;

            // The dialog starts closing before the action runs, so the action runs while the
            // slide-out plays.
            group1Button.transform.GetChild(0).GetComponent<Button>().onClick.AddListener
            (
                () =>
                {
                    SoundManager.playSoundOnClick();
                    closeDialog();
                    // The listener may be null here; the button still closes the dialog.
                    if (listener != null && listener.button1Action != null)
                    {
                        listener.button1Action();
                    }
                }
            );

            //update text & dialog height
            updateDialogHeight(0);
            
            // Kept so removeSelf can call onDismissed.
            this.listener = listener;
        }

        /// <summary>
        /// Shows the dialog with two normal buttons in bottom (left and right buttons)
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="description">Description.</param>
        /// <param name="leftButtonText">Left button text.</param>
        /// <param name="rightButtonText">Right button text.</param>
        /// <param name="listener">Listener.</param>
        public void showDialog2Buttons
        (
            string title,
            string description,
            string leftButtonText,
            string rightButtonText,
            DialogListener listener
        )
        {
            group1Button.SetActive(false);
            group2Buttons.SetActive(true);
            group3Buttons.SetActive(false);
            dialogBody3Buttons.transform.parent.gameObject.SetActive(false);
            

            dialogTitle.text = title;
            bodyText = dialogBody;
            bodyText.text = description;

            group2Buttons.transform.GetChild(0).GetComponentInChildren<Text>().text = leftButtonText;

            // The left button maps to button1Action and the right to button2Action. These handlers
            // read listener without a null check, so a listener is required.
            group2Buttons.transform.GetChild(0).GetComponentInChildren<Button>().onClick.AddListener
            (
                () =>
                {
                    SoundManager.playSoundOnClick();
                    closeDialog();
                    if (listener.button1Action != null)
                    {
                        listener.button1Action();
                    }
                }
            );

            group2Buttons.transform.GetChild(1).GetComponentInChildren<Text>().text = rightButtonText;

            group2Buttons.transform.GetChild(1).GetComponentInChildren<Button>().onClick.AddListener
            (
                () =>
                {
                    SoundManager.playSoundOnClick();
                    closeDialog();
                    if (listener.button2Action != null)
                    {
                        listener.button2Action();
                    }
                }
            );
            //update text & dialog height
            updateDialogHeight(0);
            
            this.listener = listener;
        }
        
        /// <summary>
        ///  Shows the dialog with up to 3 vertical buttones
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="description">Description.</param>
        /// <param name="topButtonLabel">Top button label.</param>
        /// <param name="midButtonLabel">Mid button label.</param>
        /// <param name="bottomButtonLabel">Bottom button label.</param>
        /// <param name="listener">Listener.</param>
        public void showDialog3Buttons
        (
            string title, 
            string description,
            string topButtonLabel,
            string midButtonLabel,
            string bottomButtonLabel,
            DialogListener listener
        )
        {
            group1Button.SetActive(false);
            group2Buttons.SetActive(false);
            group3Buttons.SetActive(true);
            // This layout uses its own body text, so the shared body is hidden.
            dialogBody.transform.parent.gameObject.SetActive(false);

            dialogTitle.text = title;
            bodyText = dialogBody3Buttons;
            bodyText.text = description;

            group3Buttons.transform.GetChild(0).GetComponentInChildren<Text>().text = topButtonLabel;

            group3Buttons.transform.GetChild(0).GetComponent<Button>().onClick.AddListener
            (
                () =>
                {
                    SoundManager.playSoundOnClick();
                    closeDialog();
            if (listener.button1Action != null)
                    {
                        listener.button1Action();
                    }
                }
            );

            group3Buttons.transform.GetChild(1).GetComponentInChildren<Text>().text = midButtonLabel;

            group3Buttons.transform.GetChild(1).GetComponent<Button>().onClick.AddListener
            (
                () =>
                {
                    SoundManager.playSoundOnClick();
                    closeDialog();
                    if (listener.button2Action != null)
                    {
                        listener.button2Action();
                    }
                }
            );

            group3Buttons.transform.GetChild(2).GetComponentInChildren<Text>().text = bottomButtonLabel;

            group3Buttons.transform.GetChild(2).GetComponent<Button>().onClick.AddListener
            (
                () =>
                {
                    SoundManager.playSoundOnClick();
                    closeDialog();
                    if (listener.button3Action != null)
                    {
                        listener.button3Action();
                    }
                }
            );

            //update text & dialog height
            updateDialogHeight(group3Buttons.GetComponent<RectTransform>().sizeDelta.y);
            
            this.listener = listener;
        }

        /// <summary>
        /// Height is title + body + 150 + extra, at least minDialogHeight. E.g. title 100 and body
        /// 200 with no extra gives 450, raised to 600; with 300 extra it gives 750.
        /// </summary>
        private void updateDialogHeight(float additionalHeight)
        {   
            // Rebuilds first so the body's sizeDelta reflects the new description before it is
            // read.
            LayoutRebuilder.ForceRebuildLayoutImmediate(bodyText.GetComponent<RectTransform>());

            float titleHeight = dialogTitle.transform.parent.GetComponent<RectTransform>().sizeDelta.y;
            float textHeight = bodyText.GetComponent<RectTransform>().sizeDelta.y;

            float adaptedHeight = titleHeight + textHeight + 150 + additionalHeight;
            float height = Mathf.Max(adaptedHeight, minDialogHeight);

            RectTransform backgroundTransform = transform.GetChild(0).GetComponent<RectTransform>();

            backgroundTransform.sizeDelta = new Vector2(backgroundTransform.sizeDelta.x, 
                                                        height);

            // Runs after all labels are set, so the refresh sees the new texts.
            UppercaseHelper.updateAllObjects();
        }

        protected override void removeSelf()
        {
            // Runs on every close path, after the slide-out, and so after any button action.
            if (listener != null && listener.onDismissed != null)
                listener.onDismissed();

            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/Dialog");
        }
    }
}
