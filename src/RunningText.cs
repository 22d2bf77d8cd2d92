/*
 * Scrolls a text element that is wider than its parent back and forth. Start waits two seconds,
 * then checkOverlap measures the overflow and sets the starting x; Update bounces the text between
 * the overflow edges plus padding. Text that fits has no overlap and never moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RunningText : MonoBehaviour
{
	public float speedX;
	public bool debug;
	private float overlap;
	private float contentWidth;
	private float initialPosX;
	private float parentWidth = 1080;
	public float padding = 5;
	private float speed;
	IEnumerator Start ()
	{
		yield return new WaitForSeconds (2);
		initialPosX = this.transform.localPosition.x;
		checkOverlap ();
		speed = speedX;
		if (debug) {
			Debug.LogError ("Start save speed=" + speed);
		}
	}

	void Awake ()
	{
		speed = speedX;
		if (debug) {
			Debug.LogError ("Awake save speed=" + speed);
		}
	}



	public void checkOverlap ()
	{
		RectTransform rect = this.GetComponent<RectTransform> ();
		if (rect == null) {
			return;
		}
		contentWidth = rect.sizeDelta.x;

		parentWidth = this.transform.parent.GetComponent<RectTransform> ().rect.width;
		// overlap is how much wider the text is than its parent; 1200 wide in a 1000 parent gives
		// overlap 200 and a starting x of 100.
		overlap = contentWidth - parentWidth;
		if (overlap > 0) {
			initialPosX = overlap / 2;
		} else {
			initialPosX = 0;
		}
		this.transform.localPosition = new Vector3 (initialPosX, this.transform.localPosition.y, this.transform.localPosition.z);
		if (debug) {
			Debug.LogError ("checkOverLap=" + overlap + "  text=" + GetComponent<Text> ().text + "  parentWidth=" + parentWidth + "  contentWidth=" + contentWidth + "  initialPosX=" + initialPosX);
		}
	}

	void Update ()
	{
		if (overlap > 0) {
			// Turns at ±(overlap/2 + padding): with overlap 200 and padding 5 the text runs
			// between x -105 and 105, and positive speed moves it left.
			if (this.transform.localPosition.x <= -overlap / 2 - padding) { 
				speed = -speedX; 
			} else if (this.transform.localPosition.x >= overlap / 2 + padding ) {
				speed = speedX; 
			}
			if(debug)
				Debug.Log(  "x=" + this.transform.localPosition.x +  "overlap=" + overlap + "speed=" +  speed+"/speedX="+speedX);
			// Unscaled time keeps it moving while time scale is zero, and a frame longer than 0.5
			// s moves nothing to avoid a jump.
			float deltaTime = Time.unscaledDeltaTime;
			if (deltaTime > 0.5f) {
				deltaTime = 0;
			}
			this.transform.localPosition += Vector3.left * speed * deltaTime;
		}
	}
}
