/*
 * Plays the startup animations in two groups. doAppear shows the first list, then the second;
 * doDisappear hides the second list, then the first. A null or empty list calls its callback at
 * once, so the chain still goes on.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class StartupAnimController : MonoBehaviour {

	public List<StartupBaseAnim> firstStartupAnim;
	public List<StartupBaseAnim> secondStartupAnim;

	/// <summary>
	/// All items start together, but only the last item gets the callback, so the next group waits
	/// on that item alone.
	/// </summary>
	private static Action<bool, List<StartupBaseAnim>, TweenCallback> doAction = (isActionShow, list, callback)=> {
		if (list == null || list.Count == 0) {
			if (callback != null) {
				callback();
			}
			return;
		}
		for (int i = 0 ; i < list.Count ; i++) {
			if (i == list.Count - 1) {
				if (isActionShow) {
					list[i].show(callback);
				} else {
					list[i].hide(callback);
				}
			} else {
				if (isActionShow) {
					list[i].show();
				} else {
					list[i].hide();
				}
			}
		}
	};

	public void doAppear(TweenCallback onComplete = null) {
		doAction (true, firstStartupAnim, ()=> {
            doAction (true, secondStartupAnim, onComplete);
		});
	}

	internal void doDisappear(TweenCallback onComplete = null) {
		doAction (false, secondStartupAnim, ()=> {
			doAction (false, firstStartupAnim, onComplete);
		});
	}
}
