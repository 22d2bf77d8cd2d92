using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>First-commit components run on the engine and tween stand-ins over frames.</summary>
    public class EngineJobsTests : EngineTest
    {
        [Fact]
        public void DeviceInitializeExpandsTheReferenceSizeToATallScreen()
        {
            // Only the height changes; the width stays at the 1080 the EngineTest constructor
            // sets, so the screen is taller than the 1080×1920 reference.
            Screen.height = 2340;
            Device.initialize();
            Assert.Equal(1080, Device.expandedWidth);
            Assert.Equal(2340, Device.expandedHeight, 1);
            // The reference height scaled by the width-to-height ratio: 1920 × 1080 / 2340 ≈
            // 886.2, checked to one decimal place.
            Assert.Equal(1920 * (1080f / 2340f), Device.matchedHeightWidth, 1);
        }

        [Fact]
        public void StartupAnimationsAppearThenDisappearInGroupsAndCallBack()
        {
            var canvas = Kit.obj("Canvas", null, typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1080, 1920);
            var mover = Kit.obj("Title", canvas.transform).AddComponent<StartupMoveAnim>();
            mover.transform.localPosition = new Vector3(0, 300, 0);
            mover.moveFrom = StartupMoveAnim.MoveDirection.Left;
            var fader = Kit.obj("Menu", canvas.transform).AddComponent<StartupFadeAnim>();
            var controller = canvas.AddComponent<StartupAnimController>();
            controller.firstStartupAnim = new List<StartupBaseAnim> { mover };
            controller.secondStartupAnim = new List<StartupBaseAnim> { fader };
            // One frame lets the components start; the mover, set to come from the left, is then
            // parked one canvas width (1080) left of where it was placed.
            StandIn.Frame();
            Assert.Equal(new Vector3(-1080, 300, 0), mover.transform.localPosition);

            bool appeared = false, disappeared = false;
            controller.doAppear(() => appeared = true);
            Assert.True(Kit.until(() => appeared, 120));
            // Appear brings the mover back to its placed position and the fader to full alpha
            // before the callback is seen.
            Assert.Equal(new Vector3(0, 300, 0), mover.transform.localPosition);
            Assert.Equal(1, fader.GetComponent<CanvasGroup>().alpha);

            controller.doDisappear(() => disappeared = true);
            StandIn.RunSeconds(0.3f);
            // After 0.3 s the second group's fader is transparent but the callback has not run;
            // the mover returns to its left-hand start afterwards.
            Assert.Equal(0, fader.GetComponent<CanvasGroup>().alpha);
            Assert.False(disappeared);
            Assert.True(Kit.until(() => disappeared, 60));
            Assert.Equal(new Vector3(-1080, 300, 0), mover.transform.localPosition);
        }

        [Fact]
        public void TweenUtilsCallsBackOnceWhenEveryObjectHasFinished()
        {
            var objects = new List<GameObject>();
            for (int i = 0; i < 3; i++) objects.Add(Kit.inactive("Item" + i));
            int calls = 0;
            TweenUtils.scaleObjects(objects, 0.5f, Ease.OutBack, false, () => calls++);
            StandIn.RunSeconds(0.2f);
            // By 0.2 s the second object is active and the third not yet, so they start one after
            // another; the callback waits for the last one.
            Assert.True(objects[1].activeSelf);
            Assert.False(objects[2].activeSelf);
            Assert.Equal(0, calls);
            StandIn.RunSeconds(0.4f);
            Assert.Equal(1, calls);
            Assert.All(objects, o => Assert.Equal(1.5f, o.transform.localScale.x, 3));

            // An empty list has nothing to finish, and the test expects no callback from it, so
            // calls stays at 1.
            TweenUtils.moveObjects(new List<GameObject>(), 100, Ease.Linear, true, () => calls++);
            StandIn.RunSeconds(1);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void SettingSliderStepsItsValueFromADrag()
        {
            var canvas = Kit.obj("Canvas", null, typeof(Canvas)).GetComponent<Canvas>();
            var slider = Kit.obj("Slider", canvas.transform).AddComponent<SettingSlider>();
            slider.canvas = canvas;
            slider.bg = (RectTransform)Kit.obj("Bg", slider.transform).transform;
            slider.bg.sizeDelta = new Vector2(600, 40);
            slider.fill = (RectTransform)Kit.obj("Fill", slider.transform).transform;
            slider.handle = Kit.obj("Handle", slider.transform).transform;
            slider.minPosition = Kit.obj("Min", slider.transform).transform;
            slider.maxPosition = Kit.obj("Max", slider.transform).transform;
            slider.maxPosition.localPosition = new Vector3(300, 0, 0);
            slider.splitSteps(4);
            // With the max point at 300, splitting into four steps puts the min point at −150.
            Assert.Equal(-150, slider.minPosition.localPosition.x);

            slider.slideByStep = true;
            var values = new List<float>();
            // The raw value is recorded, then the slider is snapped to thirds: 0.4667 × 3 = 1.4
            // rounds to 1, giving 1/3.
            slider.onValueChanged = v => { values.Add(v); slider.setValue(Mathf.Round(v * 3) / 3); };
            slider.OnPointerDown(new PointerEventData(null) { position = new Vector2(-200, 0) });
            slider.OnDrag(new PointerEventData(null) { position = new Vector2(60, 0) });
            // Past either end the value clamps: −200 gives 0 and 900 gives 1, while 60 gives (60 +
            // 150) / 450 ≈ 0.4667.
            slider.OnEndDrag(new PointerEventData(null) { position = new Vector2(900, 0) });

            Assert.Equal(new[] { 0f, 0.4666667f, 1f }, values.ToArray(), new FloatComparer());
            Assert.Equal(300, slider.handle.position.x);
            Assert.Equal(650, slider.fill.sizeDelta.x);
        }

        /// <summary>
        /// Matches floats within 1e-4 despite rounding; every hash is 0, so each comparison falls
        /// to Equals.
        /// </summary>
        class FloatComparer : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return Mathf.Abs(a - b) < 1e-4f; }
            public int GetHashCode(float f) { return 0; }
        }
    }
}
