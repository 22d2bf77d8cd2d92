/*
 * Serializable wrapper for a list of button transforms, so it can be edited in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace QuaroNor.UI
{
    [System.Serializable]
    public class FlyingButton
    {
        public List<Transform> buttons;
    }
}
