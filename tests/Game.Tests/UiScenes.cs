using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>Builders for the dialog scenes, as the scenes hold them.</summary>
    public static class UiScenes
    {
        public const string DIALOG = "TwistTheBall-PlatformJumper/Scene/Dialog";

        /// <summary>A root with a backdrop Image and the sliding panel as child 0.</summary>
        public static T dialog<T>(string name) where T : Dialog
        {
            var root = Kit.obj(name, null, typeof(Image));
            Kit.obj("Panel", root.transform);
            return root.AddComponent<T>();
        }

        static GameObject buttonGroup(string name, Transform parent, int buttons)
        {
            var group = Kit.obj(name, parent);
            for (int i = 0; i < buttons; i++) Kit.text("Label", Kit.button("Button" + i, group.transform).transform);
            return group;
        }

        public static void registerDialog()
        {
            StandIn.RegisterScene(DIALOG, () =>
            {
                var go = Kit.inactive("Dialog");
                go.AddComponent<Image>();
                var panel = Kit.obj("Panel", go.transform);
                var d = go.AddComponent<DialogSampleScript>();
                d.dialogTitle = Kit.text("Title", Kit.obj("TitleBox", panel.transform).transform);
                d.dialogBody = Kit.text("Body", Kit.obj("BodyBox", panel.transform).transform);
                d.dialogBody3Buttons = Kit.text("Body3", Kit.obj("Body3Box", panel.transform).transform);
                d.group1Button = buttonGroup("Group1", panel.transform, 1);
                d.group2Buttons = buttonGroup("Group2", panel.transform, 2);
                d.group3Buttons = buttonGroup("Group3", panel.transform, 3);
                go.SetActive(true);
            });
        }

        /// <summary>The shown dialog's buttons (of its active group).</summary>
        public static Button[] dialogButtons()
        {
            var d = Object.FindObjectOfType<DialogSampleScript>();
            return d == null ? new Button[0] : d.GetComponentsInChildren<Button>();
        }
    }
}
