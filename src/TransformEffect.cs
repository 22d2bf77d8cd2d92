/*
 * Builds DOTween tweens for panels and dialogs, each lasting DURATION (0.3 s): slides that move a
 * transform one screen height along local y, and zooms that scale it to or from 0.8 while fading
 * its CanvasGroup if it has one. Most methods return their tween so callers can chain or wait on
 * it; zoomAndFadeIn returns nothing.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The entrance and exit moves of panels and dialogs.
/// </summary>
public static class TransformEffect
{
    private const float DURATION = 0.3f;

    /// <summary>
    /// Comes in from above the screen to where it stands.
    /// </summary>
    public static Tween slideDown(Transform target)
    {
        return slideIn(target, Device.expandedHeight);
    }

    /// <summary>
    /// Leaves upwards, off the screen.
    /// </summary>
    public static Tween slideUp(Transform target)
    {
        return slideOut(target, Device.expandedHeight);
    }

    public static Tween slideDownForCanvasMatchedWidth(Transform target)
    {
        return slideIn(target, Device.matchedWidthHeight);
    }

    public static Tween slideUpForCanvasMatchedWidth(Transform target)
    {
        return slideOut(target, Device.matchedWidthHeight);
    }

    private static Tween slideIn(Transform target, float screenHeight)
    {
        // From() makes the tween start at y + screenHeight and end at the current y; with y 0 and
        // height 1280 it goes 1280 to 0, OutBack overshooting slightly before settling.
        return target.DOLocalMoveY(target.localPosition.y + screenHeight, DURATION).From().SetEase(Ease.OutBack);
    }

    private static Tween slideOut(Transform target, float screenHeight)
    {
        // Ends one screen height above where it started and stays there; with y 0 and height 1280
        // it goes 0 to 1280.
        return target.DOLocalMoveY(target.localPosition.y + screenHeight, DURATION).SetEase(Ease.InBack);
    }

    public static void zoomAndFadeIn(params Transform[] targets)
    {
        foreach (Transform target in targets)
        {
            target.DOScale(0.8f, DURATION).From().SetEase(Ease.OutBack);
            CanvasGroup group = target.GetComponent<CanvasGroup>();
            if (group != null)
            {
                // From() fades from 0 up to the group's current alpha.
                group.DOFade(0, DURATION).From();
            }
        }
    }

    public static Tween zoomAndFadeOut(Transform target)
    {
        CanvasGroup group = target.GetComponent<CanvasGroup>();
        if (group != null)
        {
            // Only the scale tween is returned; the fade runs alongside for the same duration.
            group.DOFade(0, DURATION);
        }
        return target.DOScale(0.8f, DURATION).SetEase(Ease.InBack);
    }
}
