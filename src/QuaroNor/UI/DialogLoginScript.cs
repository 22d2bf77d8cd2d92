using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuaroNor.UI
{
    /// <summary>
    /// DialogLoginScript.cs is a dialog which is loaded in everyplace requiring user login
    /// action. It contains 2 buttons: one for signing in Google, one for signing in
    /// Facebook.
    ///
    /// It uses a app's custom "LoginHelper" to support signing in these networks. LoginHelper
    /// will call a callback to notify about login success and failure.
    ///
    /// </summary>
    public class DialogLoginScript : Dialog
    {
        /// <summary>
        /// The constructor runs when Unity creates the component, before Start, so LoginHelper
        /// already holds startLogin and closeDialog as callbacks.
        /// </summary>
        public DialogLoginScript()
        {
            LoginHelper.showIndicatorBackground = false;

            LoginHelper.setListener(new LoginListener
            (
                startLogin,
                closeDialog
            ));
        }

        private string lastScreen;

        protected override void Start()
        {
            base.Start();
            lastScreen = GameSystem.currentScene;
            GameSystem.currentScene = "Login";
        }

        void startLogin()
        {
            // GameObject.Find returns only active objects, so "LoginButtons" must still be active
            // here.
            GameObject.Find("LoginButtons").gameObject.SetActive(false);
        }

        //on Button Login with facebook click
        public void signInFacebook()
        {
            LoginHelper.logInFacebook();
        }

        //on Button Login with google click
        public void signInGoogle()
        {
            LoginHelper.signInGoogle();
        }

        protected override void removeSelf()
        {
            // currentScene is restored before the additive dialog scene is unloaded.
            GameSystem.currentScene = lastScreen;
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogLogin");
        }
    }
}
