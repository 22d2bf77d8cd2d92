/*
 * Signs the player in with Google through a single, lazily built instance. The first getInstance
 * call sets the plugin's configuration to ask for an ID token and the email, so signIn and signOut
 * only run after it. signIn starts the plugin's task and a coroutine on GameSystem checks it once
 * per frame. When the task finishes, the coroutine hands it to the callback on the main thread.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Google;

namespace QuaroNor
{
    /// <summary>
    /// Signs in with Google; the callback runs on the main thread once the sign-in has finished.
    /// </summary>
    public class GoogleSignInManager
    {
        public const string WEB_CLIENT_ID = "000000000000-musicgame.apps.googleusercontent.com";

        private static GoogleSignInManager instance;

        public static GoogleSignInManager getInstance()
        {
            if (instance == null)
            {
                instance = new GoogleSignInManager();
                GoogleSignIn.Configuration = new GoogleSignInConfiguration
                {
                    WebClientId = WEB_CLIENT_ID,
                    RequestIdToken = true,
                    RequestEmail = true
                };
            }
            return instance;
        }

        public void signIn(Action<Task<GoogleSignInUser>> callback)
        {
            GameSystem.instance.StartCoroutine(waitFor(GoogleSignIn.DefaultInstance.SignIn(), callback));
        }

        public void signOut()
        {
            GoogleSignIn.DefaultInstance.SignOut();
        }

        private static IEnumerator waitFor(Task<GoogleSignInUser> task, Action<Task<GoogleSignInUser>> callback)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }
            // The finished task goes over whatever its outcome, so the callback checks IsFaulted
            // and IsCanceled before reading Result, which throws on a failed task.
            callback(task);
        }
    }
}
