/*
 * Shows a user's avatar on an Image. The Image shows a file cached under the persistent data path,
 * or else a bundled fallback sprite while a download is queued. All instances share one static
 * ActionQueue. Each queued DelegateAction keeps the completion callback it is given in
 * onDownloadComplete and calls it when the download ends, whether it worked or not, or when
 * cancelLoad runs. Google users first need a People API request to resolve the photo URL.
 * Coroutines run on this component, or on the monoBehaviour field when this object is inactive.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

/*
 * 	Class for loading in an avatar image
*/

[RequireComponent(typeof(Image))]
public class NetworkAvatar : MonoBehaviour {
	static QuaroNor.ActionQueue downloadQueue = new QuaroNor.ActionQueue();
	/// <summary>
	/// Fields mirror the JSON names so that JsonFx can fill them from the People API photos
	/// response.
	/// </summary>
	public class GoogleApiResponse
	{
		public string resourceName;
		public string etag;
		public List<GPhoto> photos;

		public class GPhoto
		{
			public string url;
			public Metadata metadata;
		}

		public class Metadata
		{
			public bool primary;
			public Source source;
		}

		public class Source
		{
			public string type;
			public string id;
		}
	}

	private AvatarUIData data;
	private Action onDownloadComplete;

    internal MonoBehaviour monoBehaviour;

	public static void clearQueue()
	{
		downloadQueue.clear();
	}

	// Downloads an image from a url, saves it on the device at a filePath
	public static IEnumerator download(string url, string filePath, Action<Texture2D> onComplete)
	{
		print("start download image from url = "+url);

		WWW www = new WWW(url);
		yield return www;

		// The 8x8 size is only a starting point: LoadImage resizes the texture to the decoded
		// image, and it returns false for data that is not an image, which turns the result into
		// null.
		Texture2D texture = new Texture2D(8, 8);
		if (www.error != null || !texture.LoadImage(www.bytes)) {
			texture = null;
		}

		if (onComplete != null) {
			onComplete (texture);
		}

		if (texture != null)
		{
			byte[] bytes = texture.EncodeToPNG();
			File.WriteAllBytes(filePath, bytes);
		}
	}

	public static  IEnumerator fetchAvatarUrl(string apiUrl, Action<string> onUrlFetched) {
		WWW www = new WWW(apiUrl);
		yield return www;
		// Any failure, such as bad JSON or a photo without metadata, is caught and reported as
		// null. A callback that throws is also caught and then called again with null.
		try {
			GoogleApiResponse apiResponse = JsonReader.Deserialize<GoogleApiResponse>(www.text);
			string rawUrl = findGoogleAvatarUrl(apiResponse);
			if (!string.IsNullOrEmpty(rawUrl)) {
				// Swaps the substring s100 for s120 in the returned URL.
				string avatarUrl = rawUrl.Replace("s100", "s120");
				print ("fetch url succeed: " + avatarUrl);
				onUrlFetched (avatarUrl);
			} else {
				onUrlFetched (null);
			}

		} catch (Exception e) {
			Debug.LogWarning ("fetch url error: " + e.ToString ());
			print ("response text = " + www.text);
			onUrlFetched (null);
		}
	}

	/// <summary>
	/// Picks the first primary PROFILE photo. Failing that, it takes the first non-primary PROFILE
	/// photo, and otherwise returns null. A null or empty photo list also gives null.
	/// </summary>
	private static string findGoogleAvatarUrl(GoogleApiResponse response) {
		List<string> urls = new List<string> ();
		if (response.photos != null && response.photos.Count > 0) {
			foreach (GoogleApiResponse.GPhoto gPhoto in response.photos) {
				if (gPhoto.metadata.source.type.Equals ("PROFILE")) {
					if (gPhoto.metadata.primary) {
						return gPhoto.url;
					} else {
						urls.Add (gPhoto.url);
					}
				}
			}

			if (urls.Count > 0) {
				return urls [0];
			} else {
				return null;
			}
		} else {
			return null;
		}
	}

	public void load(AvatarUIData data) {

		this.data = data;

		if (data.url == null || data.filename == null) {
			loadAlternativeAvatar ();
			return;
		}

		// A cached file means no network request. A read or decode error falls back to the bundled
		// sprite.
		if (QuaroNor.Utils.doesFileExist(data.folder + data.filename)) {
			try {
				loadFromTexture (loadTextureFromDownloadedFile ());
			} catch {
				print ("load downloaded avatar error: load default avatar");
				loadAlternativeAvatar ();
			}
		} else {
			loadAlternativeAvatar ();

            // The lambda reads this.data when the queue starts it, not when it was queued, so a
            // later load call changes which image it fetches.
            QuaroNor.DelegateAction delegateAction = new QuaroNor.DelegateAction().delegateStart ((Action onComplete) => {
				
				onDownloadComplete = onComplete;
				if (this.data.fromGoogle) {
                    MonoBehaviour mono = this;

                    if (!this.gameObject.activeInHierarchy && this.monoBehaviour != null)
                    {
                        mono = this.monoBehaviour;
                    }

                    mono.StartCoroutine (fetchAvatarUrl (this.data.url, (realUrl) => {
						if (realUrl != null) {
							downloadAvatarFromNetwork (realUrl);
						} else {
							// With no resolvable URL, the queue is released at once so that later
							// downloads are not held up.
							onComplete ();
						}
					}));
				} else {
					downloadAvatarFromNetwork (this.data.url);
				}
			});
			downloadQueue.enqueue (delegateAction);
		}
	}
	public void cancelLoad() {
		StopAllCoroutines ();
		// The stopped download no longer releases the queue, so it is released here.
		if (onDownloadComplete != null) {
			onDownloadComplete ();
		}
	}

	private void downloadAvatarFromNetwork(string url) {
		QuaroNor.Utils.ensureFolderExists(data.folder);
		string filePath = Path.Combine(Application.persistentDataPath, data.folder + data.filename);
        MonoBehaviour mono = this;

        if (!this.gameObject.activeInHierarchy && this.monoBehaviour != null)
        {
            mono = this.monoBehaviour;
        }

        // The queue is released after the sprite update, whether the texture arrived or not.
        mono.StartCoroutine(download(url, filePath, (Texture2D texture)=> {
			if (texture != null) {
				try {
					loadFromTexture(texture);
				} catch(Exception e) {
					Debug.LogError(e.ToString());
				}
			} else {
				Debug.LogError("download avatar error");
			}
			if (onDownloadComplete != null) {
				onDownloadComplete ();
			}
		}));
	}
    private void loadFromTexture(Texture2D texture) {
		// The sprite covers the whole texture, with its pivot at the centre.
		GetComponent<Image>().sprite = Sprite.Create(texture, 
			new Rect(0, 0, texture.width, texture.height),
			Vector2.one * .5f);
	}

	private Texture2D loadTextureFromDownloadedFile() {
		string filePath = Path.Combine(Application.persistentDataPath, data.folder + data.filename);
		byte[] bytes = File.ReadAllBytes(filePath);

		Texture2D texture = new Texture2D(8,8);
		texture.LoadImage(bytes);
		return texture;
	}

	private void loadAlternativeAvatar() {
		// A null path leaves the current sprite unchanged. A path with no matching resource sets
		// the sprite to null.
		if (data.alternativeImagePath != null) {
			GetComponent<Image> ().sprite = Resources.Load<Sprite> (data.alternativeImagePath);
		}
	}
}

public class AvatarUIData {
	public string url;
	public string folder;
	public string filename;
	public string alternativeImagePath;
	public bool fromGoogle;
	public const string GOOGLE_URL = "https://people.googleapis.com/v1/people/{0}?personFields=photos&key=YOUR_GOOGLE_API_KEY";
	public const string FACEBOOK_URL = "https://graph.facebook.com/{0}/picture?type=normal";

	/// <summary>
	/// Google and Facebook users get a provider URL and a cache filename keyed by providerUid. Any
	/// other user keeps null url and filename, so load shows only the fallback sprite.
	/// </summary>
	public static AvatarUIData fromUser(QuaroNor.User user) {
		AvatarUIData data = new AvatarUIData ();
		data.alternativeImagePath = "avatar_default";
		data.folder = "avatars/";
		if (user.isGoogleUser ()) {
			data.url = string.Format (GOOGLE_URL, user.providerUid);
			data.filename = user.providerUid+ "_avatars.jpg";
			data.fromGoogle = true;
		} else if (user.isFacebookUser()) {
			data.url = string.Format (FACEBOOK_URL, user.providerUid);
			data.filename = user.providerUid + "_avatars.jpg";
		}

		return data;
	}
}
