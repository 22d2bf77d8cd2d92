/*
 * Custom horizontal slider: pointer down and drag positions are clamped between the min and max
 * markers, turned into a 0–1 value and sent to onValueChanged. In free mode the handle and fill
 * follow the pointer; with slideByStep set only the value is reported and the handle moves only
 * through setValue.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SettingSlider : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
{
	public bool slideByStep;
	public Canvas canvas;
	public Transform handle;
	public Transform minPosition;
	public Transform maxPosition;
	public RectTransform fill;
	public RectTransform bg;

	public System.Action<float> onValueChanged;
	private float handlePosX;

	/// <summary>
	/// Moves the min marker one step in from -width/2 of the background: width 600 with 4 steps
	/// puts it at -300 + 150 = -150.
	/// </summary>
	public void splitSteps(int numStep) {
		Vector3 currentLocalPos = minPosition.localPosition;
		currentLocalPos.x = -bg.rect.width / 2 + bg.rect.width / numStep;
		minPosition.localPosition = currentLocalPos;
	}

	void onSlide(Vector2 handlePosition) {
		// Clamping is in world x; onValueChanged is invoked without a null check, so it must be
		// assigned before any pointer event.
		handlePosX = Mathf.Clamp(handlePosition.x, minPosition.position.x, maxPosition.position.x);
        if (!slideByStep) {
            handle.position = new Vector2(handlePosX, handle.position.y);
            // Fill width is the handle's local x measured from -width/2 of the background, plus a
            // fixed 50.
            var fillWidth = handle.localPosition.x + bg.rect.width / 2f + 50f;
            fill.sizeDelta = new Vector2(fillWidth, fill.sizeDelta.y);
        }
        var fillPercent = (handlePosX - minPosition.position.x) / (maxPosition.position.x - minPosition.position.x);
        onValueChanged(Mathf.Clamp01(fillPercent));
    }

	public void  setValue (float value)
	{
		// Inverse of onSlide's percentage, without reporting the value: 0.5 with markers at world
		// x 100 and 300 puts the handle at 200.
		var newHandlePosX = value * (maxPosition.position.x - minPosition.position.x) + minPosition.position.x;
		handle.position = new Vector2(newHandlePosX, handle.position.y);

		var fillWidth = handle.localPosition.x + bg.rect.width / 2 + 50;
		fill.sizeDelta = new Vector2(fillWidth, fill.sizeDelta.y);
	}

    public void OnPointerDown(PointerEventData eventData)
    {
		var handlePosition = RectTransformUtility.PixelAdjustPoint(eventData.position, transform, canvas); 
        onSlide(handlePosition);
    }

    public void OnDrag(PointerEventData eventData)
    {
		var handlePosition = RectTransformUtility.PixelAdjustPoint(eventData.position, transform, canvas); 
        onSlide(handlePosition);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
		var handlePosition = RectTransformUtility.PixelAdjustPoint(eventData.position, transform, canvas); 
		onSlide(handlePosition);
    }
}
