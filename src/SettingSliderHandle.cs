/*
 * Forwards drag and end-of-drag positions on the handle, pixel-adjusted for the canvas, to onDrag,
 * which must be assigned before dragging.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SettingSliderHandle : MonoBehaviour, IDragHandler, IEndDragHandler
{
    public Canvas canvas;
    public System.Action<Vector2> onDrag;

    public void OnDrag(PointerEventData eventData)
    {
        var handlePosition = RectTransformUtility.PixelAdjustPoint(eventData.position, transform, canvas);
        onDrag(handlePosition);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        var handlePosition = RectTransformUtility.PixelAdjustPoint(eventData.position, transform, canvas);
        onDrag(handlePosition);
    }
}
