/*
 * Wraps the Facebook SDK in static calls for logging in, reading the user's profile, listing
 * friends and sending invites, each reporting back through a callback. When Device.isEditor() is
 * true, each call skips the SDK and uses fixed test data or a log line instead. Log-in state and
 * the profile id are kept in PlayerPrefs, so isLoggedIn and getFacebookId reflect only what login
 * and fetchFBProfile have saved. The three small classes at the end hold the profile and friend
 * data those calls hand back.
 */
using System.Collections.Generic;
using System;
using Facebook.Unity;
using QuaroNor;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
public class FacebookHelper
{
	private static void Log(object message) {
		Utils.Log ("FacebookHelper", message);
	}

	/// <summary>
	/// When Device.isEditor() is true, success is reported at once without contacting Facebook. The
	/// catch reports false when starting the log-in throws.
	/// </summary>
	public static void login(Action<bool> callback)
	{
		try
		{
			if (Device.isEditor())
			{
				PlayerPrefs.SetInt("prefs_logged_in_fb", 1);
				PlayerPrefs.Save();
				callback(true);
			}
			else
			{
				FB.LogInWithReadPermissions(new List<string> { "public_profile", "email", "user_friends" }, result =>
				{
					Log("login facebook complete: error = " + result.Error);
					foreach (string key in result.ResultDictionary.Keys) {
						// The access token is masked before logging so it never reaches the log
						// output.
						object value = key == "access_token" ? (object)"***" : result.ResultDictionary[key];
						Log("key: " + key + ", value: " + value);
					}
					// Only a log-in with no error that was not cancelled counts as success; the
					// logged-in flag is saved only in that case.
					bool success = result.Error == null && !result.Cancelled;
					if (success)
					{
						PlayerPrefs.SetInt("prefs_logged_in_fb", 1);
						PlayerPrefs.Save();
					}
					callback(success);
				});
			}
		}
		catch
		{
			callback(false);
		}
	}

	/// <summary>
	/// Reads only the locally saved flag, which nothing here ever clears; it does not ask the SDK
	/// whether the session is still valid.
	/// </summary>
	public static bool isLoggedIn()
	{
		return PlayerPrefs.GetInt("prefs_logged_in_fb", 0) == 1;
	}

	/// <summary>
	/// On the editor path a fixed test user is returned synchronously and its id saved, so
	/// getFacebookId works there too.
	/// </summary>
	public static void fetchFBProfile(Action<FacebookUser> callback, Action onError = null)
	{

		if (Device.isEditor()) {
			FacebookUser user = new FacebookUser ();
			user.email = "test.player@example.com";
			user.name = "Test Player";
			user.id = "1000000000000001";
			PlayerPrefs.SetString ("user_facebook_id", user.id);
			PlayerPrefs.Save ();
			callback (user);
			return;
		}

		FB.API("/me?fields=name,email, id", HttpMethod.GET, delegate(IGraphResult graphResult)
			{
				FacebookUser facebookUser = new FacebookUser();
				Dictionary<string, object> resultDictionary = (Dictionary<string, object>)graphResult.ResultDictionary;

				// A reply without a dictionary or an id counts as failure: onError is invoked if
				// given, and callback is never called.
				if (resultDictionary != null && resultDictionary.ContainsKey("id"))
				{
					facebookUser.id = resultDictionary["id"].ToString();

					if (resultDictionary.ContainsKey("name"))
					{
						facebookUser.name = resultDictionary["name"].ToString();
					}
					else
					{
						facebookUser.name = "No name";
					}

					if (resultDictionary.ContainsKey("email"))
					{
						facebookUser.email = resultDictionary["email"].ToString();
					}
					else
					{
						facebookUser.email = facebookUser.id + "@nomail.com";
					}

					PlayerPrefs.SetString("user_facebook_id", facebookUser.id);
					PlayerPrefs.Save();

					callback(facebookUser);

				}
				else if (onError != null)
				{
					onError.Invoke();
				}

			});
	}

	/// <summary>
	/// Returns null until fetchFBProfile has saved an id.
	/// </summary>
	public static string getFacebookId()
	{
		return PlayerPrefs.GetString("user_facebook_id", null);
	}

	/// <summary>
	/// Only one request is made, asking for up to 50 friends; further pages are not followed.
	/// </summary>
	public static void getFBFriends(Action<List<FacebookFriend>> callback)
	{
		if (Device.isEditor()) {
			List<FacebookFriend> friends = new List<FacebookFriend> ();
            friends.Add(new FacebookFriend("1000000000000001", "Test Player"));
			callback (friends);
		} else {
			FB.API ("/me/friends?fields=id,name&&limit="+50, HttpMethod.GET, delegate(IGraphResult graphResult) {
				Log ("getFBFriends: data = " + graphResult.RawResult);

				FacebookFriendResponse response = JsonReader.Deserialize<FacebookFriendResponse> (graphResult.RawResult);
				// An error reply has no data list: no friends.
				List<FacebookFriend> friends = response.data ?? new List<FacebookFriend>();
				Log ("friend count = " + friends.Count);

				callback (friends);

			});
		}
	}

	public static void inviteFriends(){
		if (Device.isEditor()) {
			Log ("click Invite friend in editor");
		} else {
			string message = "Come play this great game!";
			List<object> list = new List<object>();
			list.Add("app_non_users");
			// Sends the request to people who do not use the app yet; the result is only logged.
			FB.AppRequest(message,null, list, null, null, null,null, delegate(IAppRequestResult result) {
				Log(result.RawResult);
			});
		}
	}
}

public class FacebookUser
{
	public string email;
	public string name;
	public string id;
}

public class FacebookFriend
{
	public string id;
	public string name;
    /// <summary>
    /// The parameterless constructor lets the JSON reader build instances when parsing the friends
    /// reply.
    /// </summary>
    public FacebookFriend(){
    }

    public FacebookFriend(string id, string name){
        this.id = id;
        this.name = name;
    }
}

/// <summary>
/// Matches the Graph reply shape, whose friend list sits under a data field.
/// </summary>
public class FacebookFriendResponse
{
	public List<FacebookFriend> data;
}
