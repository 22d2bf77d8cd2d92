/*
 * Turns drag callbacks from a UIDragNDropListener into vertical swipe events. It registers itself
 * as the listener's handler, records the drag's start and latest pointer positions, and on drop
 * fires swipe up, swipe down or cancel before forwarding the drop.
 */
using System;
using UnityEngine;

public class SwipeDetector : MonoBehaviour, UIDragNDropHandler {
	
	/// <summary>
	/// A minimum vertical travel in pointer pixels.
	/// </summary>
	const float SWIPE_THRESHOLD = 20f;

	public UIDragNDropListener dragListener;
    public Action<UnityEngine.EventSystems.PointerEventData> DLG_OnBeginDrag;
    public Action<UnityEngine.EventSystems.PointerEventData> DLG_OnDrag;
    public Action<UnityEngine.EventSystems.PointerEventData> DLG_OnDrop;
	public Action DLG_OnSwipeLeft;
	public Action DLG_OnSwipeRight;
	public Action DLG_OnSwipeUp;
	public Action DLG_OnSwipeDown;
	public Action DLG_OnCancelSwipe;

	/// <summary>
	/// Latest pointer position during the drag.
	/// </summary>
	private Vector2 fingerDown;
	/// <summary>
	/// Position where the drag started.
	/// </summary>
	private Vector2 fingerUp;

	void Start()
    {
        dragListener.handler = this;
    }

    public void onBeginDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		// Both start at the press point, so a drop without movement measures zero.
		fingerUp = eventData.position;
		fingerDown = eventData.position;

        if (DLG_OnBeginDrag != null)
            DLG_OnBeginDrag(eventData);
	}

	public void onDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		fingerDown = eventData.position;

        if (DLG_OnDrag != null)
			DLG_OnDrag(eventData);
    }

	public void onDrop(UnityEngine.EventSystems.PointerEventData eventData) {
		fingerDown = eventData.position;

		checkSwipe();

		if(DLG_OnDrop != null)
			DLG_OnDrop(eventData);
	}

	void checkSwipe() {
		//Check if Vertical swipe

		if (verticalMove() > SWIPE_THRESHOLD)
		{
			if (fingerDown.y - fingerUp.y > 0)//up swipe
			{
				OnSwipeUp();
			}
			else if (fingerDown.y - fingerUp.y < 0)//Down swipe
			{
				OnSwipeDown();
			}
			// Resets the start to the current point, so travel is measured afresh from here.
			fingerUp = fingerDown;
		}
		else {
            if (DLG_OnCancelSwipe != null)
                DLG_OnCancelSwipe();
		}
	}
		
	float verticalMove()
	{
		return Mathf.Abs(fingerDown.y - fingerUp.y);
	}

	float horizontalValMove()
	{
		return Mathf.Abs(fingerDown.x - fingerUp.x);
	}

	//////////////////////////////////CALLBACK FUNCTIONS/////////////////////////////
	void OnSwipeUp()
	{
        if (DLG_OnSwipeUp != null)
			DLG_OnSwipeUp();
	}

	void OnSwipeDown()
	{
        if (DLG_OnSwipeDown != null)
			DLG_OnSwipeDown();
	}

	void OnSwipeLeft()
	{
		if (DLG_OnSwipeLeft != null)
			DLG_OnSwipeLeft();
	}

	void OnSwipeRight()
	{
		if (DLG_OnSwipeRight != null)
			DLG_OnSwipeRight();
	}
}
