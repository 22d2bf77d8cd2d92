/*
 * Loads an image from a URL into an Image, caching it as a file under the persistent data path.
 * load shows the cached file when one exists. Otherwise it shows the alternative sprite and
 * enqueues the download on a queue shared by all instances. The queued action stores its
 * completion callback and calls it after the download finishes, whatever the outcome.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.IO;

/*
 * 	Class for loading in an avatar image
*/

[RequireComponent(typeof(Image))]
public class NetworkImage : MonoBehaviour {
	static QuaroNor.ActionQueue downloadQueue = new QuaroNor.ActionQueue();

	private NetworkImageData data;
	private Action onDownloadComplete;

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

		// LoadImage resizes this placeholder to the decoded image and returns false for
		// undecodable data, which yields null.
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

	public void load(NetworkImageData data) {

		this.data = data;

		if (data.url == null || data.filename == null) {
			loadAlternativeAvatar ();
			return;
		}

		// A cached file skips the network. A read or decode error shows the alternative sprite
		// instead.
		if (QuaroNor.Utils.doesFileExist(data.folder + data.filename)) {
			try {
				print ("load downloaded avatar");
				loadFromTexture (loadTextureFromDownloadedFile ());
			} catch {
				print ("load downloaded avatar error: load default avatar");
				loadAlternativeAvatar ();
			}
		} else {
			loadAlternativeAvatar ();

			QuaroNor.DelegateAction delegateAction = new QuaroNor.DelegateAction().delegateStart ((Action onComplete) => {
				
				// this.data is read when the queue starts the action, so a newer load call before
				// then redirects the download.
				onDownloadComplete = onComplete;
				downloadAvatarFromNetwork (this.data.url);
			});
			downloadQueue.enqueue (delegateAction);
		}
	}

	private void downloadAvatarFromNetwork(string url) {
		QuaroNor.Utils.ensureFolderExists(data.folder);
		string absolutePath = Path.Combine(Application.persistentDataPath, data.folder + data.filename);

		// Coroutines cannot start on an inactive object, so GameSystem runs the download then.
		MonoBehaviour mono = gameObject.activeInHierarchy ? (MonoBehaviour)this : GameSystem.instance;
		// The completion callback is released after the sprite update whether or not a texture
		// arrived.
		mono.StartCoroutine(download(url, absolutePath, (Texture2D texture)=> {
			if (texture != null) {
				print ("download finished and succeed: " + absolutePath);
				loadFromTexture(texture);
			} else {
				print ("download error");
			}
			if (onDownloadComplete != null) {
				onDownloadComplete ();
			}
		}));
	}

	void loadFromTexture(Texture2D texture) {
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
		if (data.alterImagePath != null) {
			GetComponent<Image> ().sprite = Resources.Load<Sprite> (data.alterImagePath);
		}
	}
}

public class NetworkImageData {
	public string url;
	public string folder;
	public string filename;
	public string alterImagePath;

	/// <summary>
	/// folder defaults to empty, which puts the file directly under the persistent data path. A
	/// null alterImagePath means no fallback sprite is shown.
	/// </summary>
	public NetworkImageData(string url, string filename, string folder = "", string alterImagePath = null) {
		this.url = url;
		this.folder = folder;
		this.filename = filename;
		this.alterImagePath = alterImagePath;
	}
}
