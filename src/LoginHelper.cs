/*
 * Runs Facebook or Google sign-in, then registers the resulting profile with the backend through
 * ParseClient.signup. Facebook goes through FacebookHelper.login, onLoginFacebookCompleted and
 * fetchFBProfile. Google goes through GoogleSignInManager and signInGoogleCallback. Both paths end
 * in syncDataToParse, which fires listener.loginStart, shows a progress indicator and picks the
 * follow-up from the signup result code. The static listener is shared state: setListener stores
 * it and invokeCallback consumes it once. Failures go to onLoginFailed, which notifies the
 * listener, hides the indicator and shows a localized error dialog.
 */
using Lean.Localization;
using QuaroNor;
using QuaroNor.Parse;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Facebook.Unity;

public class LoginHelper
{
    /// <summary>
    /// Only one pending observer exists at a time; invokeCallback clears it after notifying, so
    /// each login that needs a notification needs its own setListener call.
    /// </summary>
    private static LoginListener listener = null;

    /// <summary>
    /// Passed as the background flag when syncDataToParse shows the "Synchronizing your data"
    /// indicator, so it must be set before login starts.
    /// </summary>
    public static bool showIndicatorBackground = false;
    /// <summary>
    /// Sign-in success alone is not enough: the profile fetch must also succeed before syncing. A
    /// failed login or a failed fetch both show the default network error.
    /// </summary>
    private static Action<bool> onLoginFacebookCompleted = delegate (bool isSuccess)
    {
        if (isSuccess)
        {
            FacebookHelper.fetchFBProfile(delegate (FacebookUser facebookUser)
            {
                syncDataToParse(facebookUser.email, facebookUser.name, "Facebook", facebookUser.id);
            }, delegate ()
            {
                onLoginFailed();
            });
        }
        else
        {
            onLoginFailed();
        }
    };

    /// <summary>
    /// Both a faulted and a canceled task pass an empty message, which onLoginFailed replaces with
    /// the localized network error text. Only the first inner exception is logged, read as a
    /// SignInException for its Status.
    /// </summary>
    private static Action<Task<Google.GoogleSignInUser>> signInGoogleCallback = delegate (Task<Google.GoogleSignInUser> task) {
        if (task.IsFaulted)
        {
            using (IEnumerator<Exception> enumerator = task.Exception.InnerExceptions.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    Google.GoogleSignIn.SignInException signInError = (Google.GoogleSignIn.SignInException)enumerator.Current;
                    Log("xxx Got Error: " + signInError.Status + " " + signInError.Message);
                }
                else {
                    Log("xxx Got Unexpected Exception?!?" + task.Exception);
                }
            }
            onLoginFailed(string.Empty);
        }
        else if (task.IsCanceled)
        {
            Log("xxx Canceled");
            onLoginFailed(string.Empty);
        }
        else
        {
            string displayName = task.Result.DisplayName;
            string email = task.Result.Email;
            string userId = task.Result.UserId;
            Log("xxx: " + displayName);
            Log("xxx: " + email);
            Log("xxx: " + userId);
            syncDataToParse(email, displayName, "Google", userId);
        }
    };

    private static void Log(System.Object message)
    {
        Utils.Log("LoginHelper", message);
    }

    public static void logInFacebook()
	{
        FacebookHelper.login(onLoginFacebookCompleted);
	}

    internal static void setListener(LoginListener callback)
    {
        listener = callback;
    }

    public static void signInGoogle()
    {
        try
        {
            // In the Windows editor the Google SDK is bypassed, and a fixed profile goes straight
            // to syncDataToParse.
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                syncDataToParse("tester@mail.example", "Test User", "Google", "100000000000000000000");
            }
            else
            {
                GoogleSignInManager.getInstance().signIn(signInGoogleCallback);
            }
            // The click sound plays after either path has started; an exception thrown earlier
            // skips it and goes to onLoginFailed instead.
            SoundManager.playSoundOnClick();
        }
        catch (Exception e)
        {
            Log("signInGoogle exception:" + e.Message);
            onLoginFailed(string.Empty);
        }
    }

    /// <summary>
    /// Runs the same reload-then-notify pair that the success cases in syncDataToParse run inline.
    /// </summary>
    private static void afterLogin()
    {
        Songbook.reloadSongList();
        invokeCallback();
    }

    /// <summary>
    /// providerId must not be null, because Equals is called on it. For a Facebook user with id
    /// "123", both providerUid and facebookId are sent as "123"; a Google login sends only the four
    /// base keys.
    /// </summary>
    private static void syncDataToParse(string email, string name, string providerId, string providerUid)
    {
        if (listener != null && listener.loginStart != null)
        {
            listener.loginStart();
        }
        GameSystem.showIndicator(true, "Synchronizing your data", showIndicatorBackground);

        Dictionary<string, string> values = new Dictionary<string, string>{
			{"displayName", name},
			{"providerId", providerId},
			{"providerUid", providerUid},
			{"email", email}
		};
        if (providerId.Equals("Facebook"))
        {
            values.Add("facebookId", providerUid);
        }
        ParseClient.signup(values, delegate (int code)
        {
            GameSystem.showIndicator(false, true);
            // Only 201 leads to the first-login gem scene; 200 and 250 join an existing account. 140
            // also signs out of the provider. Any other code hides the indicator but leaves the
            // listener set.
            switch (code)
            {
                case ParseClient.CODE_PARSE_FIRST_LOGIN:
                    Songbook.reloadSongList();
                    invokeCallback();
                    // Started on GameSystem.instance because this static class is not a
                    // MonoBehaviour and cannot run coroutines itself.
                    GameSystem.instance.StartCoroutine(showRewardForFirstLogin());
                    break;
                case ParseClient.CODE_PARSE_CLOUD_SUCCESS:
                case ParseClient.CODE_ACCEPTED_LOGIN:
                    Songbook.reloadSongList();
                    invokeCallback();
                    break;
                case ParseClient.CODE_DENIED_LOGIN:
                    // A denied login signs out of the matching provider; a Facebook denial also
                    // deletes the prefs_logged_in_fb key. Any other provider only notifies.
                    if ("Google".Equals(providerId))
                    {
                        GoogleSignInManager.getInstance().signOut();
                    }
                    else if ("Facebook".Equals(providerId))
                    {
                        FB.LogOut();
                        PlayerPrefs.DeleteKey("prefs_logged_in_fb");
                    }
                    invokeCallback();
                    break;
                case ParseClient.CODE_PARSE_CLOUD_ERROR:
                    invokeCallback();
                    break;
            }
        });
    }

    /// <summary>
    /// Waits 0.2 s, then loads the reward scene additively, so the current scene stays loaded;
    /// LoginRewardScene.removeSelf unloads the same path.
    /// </summary>
    private static System.Collections.IEnumerator showRewardForFirstLogin()
    {
        yield return new WaitForSeconds(0.2f);
        SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/FirstLoginReward", LoadSceneMode.Additive);
    }

    /// <summary>
    /// Notifies the listener before the dialog opens. A null or empty message falls back to
    /// "network_error_msg", and the title and button text use the "error" and "ok" keys.
    /// </summary>
    private static void onLoginFailed(string message = "")
    {
        invokeCallback();
        GameSystem.showIndicator(false, true);
        if (string.IsNullOrEmpty(message))
        {
            message = LeanLocalization.GetTranslationText("network_error_msg");
        }
        DialogUtil.showDialogConfirm(LeanLocalization.GetTranslationText("error"), message, 
            LeanLocalization.GetTranslationText("ok"));
    }

    /// <summary>
    /// A listener installed from inside loginComplete is cleared right afterwards, because the null
    /// assignment runs after the call.
    /// </summary>
    private static void invokeCallback()
    {
        if (listener != null)
        {
            listener.loginComplete();
            listener = null;
        }
    }
}
