/*
 * Base for dialogs that animate in and out around a background group at child index 0. On Start it
 * initializes Device if that has not been done, then runs showDialog. showDialog slides the group
 * down, fades the root Image in, calls onDialogAppeared when the fade ends and plays an optional
 * sound. While the dialog is enabled it receives back presses from BackPressHandler. Closing plays
 * the reverse animation, then runs the callbacks and the subclass's removeSelf.
 */
using DG.Tweening;
using QuaroNor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dialog.cs is the super abstract class of all types of dialogs such as DialogLogin,
/// DialogSample, ....
///
/// It is in charge of control common behaviors of any dialogs.
/// </summary>
[RequireComponent(typeof (Image))]
public abstract class Dialog : MonoBehaviour, BackPressListener
{
    public AudioClip openingSound;

    //runs at closing dialog
    public System.Action onClosed = null;

    protected virtual void Start()
        {
            // A zero matchedWidthWidth is read as Device not yet set up, so initialize runs at
            // most once here before the entry animation.
            if (Device.matchedWidthWidth == 0)
            {
                Device.initialize();
            }

            showDialog();
        }

    protected virtual void showDialog()
        {
            TransformEffect.slideDown(transform.GetChild(0));
            // From() runs the fade from alpha 0 up to the Image's current alpha over 0.3 s.
            // onDialogAppeared fires only when that fade ends.
            transform.GetComponent<Image>().DOFade(0, 0.3f).From().OnComplete(onDialogAppeared);

            if(openingSound != null)
            {
                SoundManager.instance.playClip(openingSound);
            }
        }

    //runs exactly after dialog appears
    protected virtual void onDialogAppeared()
    {

    }

    /// <summary>
    /// Only the height is animated, over 0.2 s. The width is kept from the group's current
    /// sizeDelta.x.
    /// </summary>
    protected void setBackgroundHeight(float height)
    {
        var bgGroup = transform.GetChild(0).GetComponent<RectTransform>();
        bgGroup.DOSizeDelta(new Vector2(bgGroup.sizeDelta.x, height), 0.2f);
    }

    private void OnEnable()
        {
            BackPressHandler.addListener(this);
        }

    private void OnDisable()
        {
            BackPressHandler.removeListener(this);
        }

    public virtual bool onBackPress()
        {
            QuaroNor.SoundManager.playSoundOnClick();
            closeDialog();
            // Always returns true, and only after the close animation has been started.
            return true;
        }

    public virtual void onClickButtonClose()
    {
        QuaroNor.SoundManager.playSoundOnClick();
        closeDialog();
    }

    public void closeDialog()
    {
        closeDialog(null);
    }

    public virtual void closeDialog(System.Action onComplete)
    {
        //close with complete effect
        GetComponent<Image>().DOFade(0, 0.3f);
        // The callbacks wait for the slide-up tween to complete. They run in this order: onClosed,
        // then the per-call onComplete, then removeSelf, so both callbacks run before the subclass
        // removes the dialog.
        TransformEffect.slideUp(transform.GetChild(0)).OnComplete(() =>
        {
            if (onClosed != null) onClosed();
            if (onComplete != null) onComplete();
            removeSelf();
        });
    }

    protected abstract void removeSelf();
}
