using UnityEngine;
using Google.Impl;

namespace Google.Impl {

public class SignInHelperObject : MonoBehaviour {
    private static SignInHelperObject instance;

    internal static SignInHelperObject Instance {
      get {
        if (instance != null) {
          return instance;
        }
        // In play mode the helper lives on a GameObject kept across scene loads; outside play mode
        // it is constructed directly.
        if (Application.isPlaying) {
          // Create the helper objecet that will be notifed when the
          // task is complete. Mark it as DontDestroyOnLoad so that it
          // serves as a trampolene.
          GameObject obj = new GameObject(
            "GoogleSignInHelperObject");
          DontDestroyOnLoad(obj);
          instance = obj.AddComponent<SignInHelperObject>();
        } else {
          instance = new SignInHelperObject();
        }
      return instance;
    }
  }
}
}
