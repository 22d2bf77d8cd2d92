using System;
using System.Runtime.InteropServices;

namespace Google.Impl {

  // Represents a future value follow the TaskCompletionSource pattern.
  // See: https://msdn.microsoft.com/en-us/library/dd449174(v=vs.110).aspx
  internal class NativeFuture : BaseObject, FutureAPIImpl<Google.GoogleSignInUser> {
    // Create the future by passing in the native pointer given to it.
    internal NativeFuture(IntPtr ptr) : base(ptr) {
    }

    // Free the native future data.
    public override void Dispose() {
      // The native dispose call needs the pointer from SelfPtr(), so it runs before
      // base.Dispose().
      GoogleSignInImpl.GoogleSignIn_DisposeFuture(SelfPtr());
      base.Dispose();
    }

    // Check to see if the Future has finished. Once this is false, the
    // future has completed either with success () or an error.
    public bool Pending {
      get {
        // Read from the native side on every access; nothing is cached here.
        return GoogleSignInImpl.GoogleSignIn_Pending(SelfPtr());
      }
    }

    public Google.GoogleSignInUser Result {
      get {
        // A zero pointer means there is no user to read, and the property returns null.
        var nativePtr = GoogleSignInImpl.GoogleSignIn_Result(SelfPtr());
        if (nativePtr != IntPtr.Zero) {
          // Every read of Result builds a new GoogleSignInUser and copies each field again from
          // native memory.
          var ret = new Google.GoogleSignInUser();
          // HandleRef keeps ret reachable until each native getter call below returns.
          var userPtr = new HandleRef(ret, nativePtr);
          ret.DisplayName =
            OutParamsToString(delegate(byte[] out_string, UIntPtr out_size) {
                return GoogleSignInImpl.GoogleSignIn_GetDisplayName(
                    userPtr, out_string, out_size);
              });
          ret.Email =
            OutParamsToString(delegate(byte[] out_string, UIntPtr out_size) {
                return GoogleSignInImpl.GoogleSignIn_GetEmail(
                    userPtr, out_string, out_size);
              });
          ret.FamilyName =
            OutParamsToString(delegate(byte[] out_string, UIntPtr out_size) {
                return GoogleSignInImpl.GoogleSignIn_GetFamilyName(
                    userPtr, out_string, out_size);
              });
          ret.GivenName =
            OutParamsToString(delegate(byte[] out_string, UIntPtr out_size) {
                return GoogleSignInImpl.GoogleSignIn_GetGivenName(
                    userPtr, out_string, out_size);
              });
          ret.IdToken =
            OutParamsToString(delegate(byte[] out_string, UIntPtr out_size) {
                return GoogleSignInImpl.GoogleSignIn_GetIdToken(
                    userPtr, out_string, out_size);
              });
          ret.AuthCode =
            OutParamsToString(delegate(byte[] out_string, UIntPtr out_size) {
                return GoogleSignInImpl.GoogleSignIn_GetServerAuthCode(
                    userPtr, out_string, out_size);
              });
          var image =
            OutParamsToString(delegate(byte[] out_string, UIntPtr out_size) {
                return GoogleSignInImpl.GoogleSignIn_GetImageUrl(
                    userPtr, out_string, out_size);
              });
          // An empty image string leaves ImageUrl unset, because new Uri("") would throw
          // UriFormatException.
          if (image.Length > 0) {
            ret.ImageUrl = new Uri(image);
          }
          ret.UserId =
            OutParamsToString(delegate(byte[] out_string, UIntPtr out_size) {
                return GoogleSignInImpl.GoogleSignIn_GetUserId(
                    userPtr, out_string, out_size);
              });
          return ret;
        }
        return null;
      }
    }

    // Get the status of the future. This will return InProgress while
    // the value is still being fetched, and either Response or an error
    // once the future has completed.
    public Google.GoogleSignInStatusCode Status {
      get {
        // The cast relies on the native status integers matching the GoogleSignInStatusCode
        // values.
        return (Google.GoogleSignInStatusCode)GoogleSignInImpl.GoogleSignIn_Status(
            SelfPtr());
      }
    }
  }  // class NativeFuture
}  // namespace Google.Impl
