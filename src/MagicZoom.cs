/*
 * Pulses the object forever: after timeDelay it grows to 1.1 scale over timeZoom, shrinks back to
 * 1, and the two callbacks restart each other.
 */
using UnityEngine;
using DG.Tweening;

public class MagicZoom : MonoBehaviour
{
	public float timeZoom = 0.1f;
	public float timeDelay = 0.5f;
	// Use this for initialization
	void Start ()
	{
		zoomIn ();
	}
	
	void zoomIn(){
		this.transform.DOScale (1.1f, this.timeZoom).SetDelay (this.timeDelay).SetEase (Ease.Linear).OnComplete(zoomOut) ;
	}
	void zoomOut(){
		this.transform.DOScale (1f, this.timeZoom).SetEase (Ease.Linear).OnComplete (zoomIn);
	}
}
