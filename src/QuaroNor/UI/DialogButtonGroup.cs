/*
 * Gives a group of buttons one shared width at Start. Each label's ContentSizeFitter is switched
 * on briefly to measure the label's preferred width. The widest value is clamped, every label is
 * set to it, and each parent button is set to that width plus padding on both sides. A null list
 * leaves everything as it is.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    public class DialogButtonGroup : MonoBehaviour
    {
        public List<ContentSizeFitter> fitters;

        public float maxWidth = 350f;

        public float minWidth = 240f;

        public float padding = 60f;

        private void Start()
        {
            if (fitters == null)
            {
                return;
            }

            float maxTextWidth = 0f;

            //foreach disable fitter, get max width
            foreach (ContentSizeFitter fitter in fitters)
            {
                fitter.enabled = true;


                RectTransform childTransform = fitter.GetComponent<RectTransform>();
                // The forced rebuild makes the fitter apply its size now, so sizeDelta.x is
                // measured this frame. Disabling the fitter afterwards stops it from overriding
                // the width set below.
                LayoutRebuilder.ForceRebuildLayoutImmediate(childTransform);

                float childWidth = childTransform.sizeDelta.x;

                if (maxTextWidth < childWidth)
                {
                    maxTextWidth = childWidth;
                }

                fitter.enabled = false;
            }

            //clamp
            maxTextWidth = Mathf.Clamp(maxTextWidth, minWidth, maxWidth);


            //foreach set width parent button
            foreach (ContentSizeFitter fitter in fitters)
            {
                RectTransform childTransform = fitter.GetComponent<RectTransform>();
                childTransform.sizeDelta = new Vector2(maxTextWidth, childTransform.sizeDelta.y);

                RectTransform parentTransform = fitter.transform.parent.GetComponent<RectTransform>();
                parentTransform.sizeDelta = new Vector2(maxTextWidth + 2*padding, parentTransform.sizeDelta.y);
            }
        }
    }
}
