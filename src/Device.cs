/*
 * Works out virtual canvas sizes from the real screen's aspect ratio against a 1080 by 1920
 * portrait reference, and maps screen pixels to canvas-local points. initialize fills the static
 * size fields once; later calls return early because expandedWidth is then positive, so the fields
 * read zero until it has run.
 */
using UnityEngine;

public class Device : MonoBehaviour {
    //Reference resolution
    public const float refWidth = 1080;
    public const float refHeight = 1920;

    public static float expandedWidth;
    public static float expandedHeight;
    public static float matchedWidthWidth;
    public static float matchedWidthHeight;
    public static float matchedHeightWidth;
    public static float matchedHeightHeight;
    public static float screenAspectRatio;

    public static void initialize() {
        if(expandedWidth > 0) return;
        screenAspectRatio = (float)Screen.width / (float)Screen.height;

        // Expanded keeps one reference side and grows the other, so it always covers the
        // reference: a 1080x2340 screen (aspect about 0.46, below 0.5625) gives 1080 by 2340, and
        // a 1536x2048 screen (0.75) gives 1440 by 1920.
        if (screenAspectRatio < 9f/16f) {
            expandedWidth = refWidth;
            expandedHeight = expandedWidth / screenAspectRatio;
        }
        else {
            expandedHeight = refHeight;
            expandedWidth = expandedHeight * screenAspectRatio;
        }

        // The matched pairs fix one side whatever the aspect: width 1080 or height 1920.
        matchedWidthWidth = refWidth;
        matchedWidthHeight = matchedWidthWidth / screenAspectRatio;

        matchedHeightHeight = refHeight;
        matchedHeightWidth = matchedHeightHeight * screenAspectRatio;

        Debug.Log("screenWidth = " + Screen.width + ", screenHeight = " + Screen.height);
        Debug.Log("expandedWidth = " + expandedWidth + ", expandedHeight = " + expandedHeight);
        Debug.Log("matchedWidthWidth = " + matchedWidthWidth + ", matchedWidthHeight = " + matchedWidthHeight);
        Debug.Log("matchedHeightWidth = " + matchedHeightWidth + ", matchedHeightHeight = " + matchedHeightHeight);
    }

    public static bool isEditor()
    {
        // True only for the macOS and Windows editor platforms.
        return Application.platform == RuntimePlatform.OSXEditor ||
        Application.platform == RuntimePlatform.WindowsEditor;
    }

    /// <summary>
    /// Scales pixels by canvas size over screen size, then moves the origin from the bottom-left
    /// corner to the canvas centre; on a 540x960 screen with a 1080x1920 canvas, (270, 480) maps to
    /// (0, 0).
    /// </summary>
    public static Vector2 screenPointToLocalPointInCanvasOverlay(Vector2 screenPoint, Canvas canvas)
    {
        RectTransform rectTransform = canvas.GetComponent<RectTransform>();
        Vector2 sizeDelta = rectTransform.sizeDelta;
        float ratioX = sizeDelta.x/ Screen.width;
        float ratioY = sizeDelta.y/ Screen.height;
        return new Vector2(screenPoint.x*ratioX - sizeDelta.x/2, screenPoint.y*ratioY- sizeDelta.y /2);
    }
}
