// Stand-in for the Google Sign-In Unity plugin (stubs/GoogleSignIn): what the plugin's own files
// in src/Google/Impl build on. The plugin's native library is a table of handles here: each
// sign-in is a finished "future" that holds its status and user; GoogleSignIn_* read it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace Google.Impl
{
    public interface FutureAPIImpl<T>
    {
        bool Pending { get; }
        GoogleSignInStatusCode Status { get; }
        T Result { get; }
    }

    /// <summary>Holds a native handle.</summary>
    public class BaseObject : IDisposable
    {
        public delegate UIntPtr OutStringMethod(byte[] out_bytes, UIntPtr out_size);

        HandleRef self;

        public BaseObject(IntPtr ptr) { self = new HandleRef(this, ptr); }

        public HandleRef SelfPtr() { return self; }

        public virtual void Dispose() { self = new HandleRef(this, IntPtr.Zero); }

        /// <summary>Asks once for the size (null buffer), then for the bytes; "" when empty.</summary>
        public static string OutParamsToString(OutStringMethod method)
        {
            int size = (int)method(null, UIntPtr.Zero);
            if (size <= 0) return "";
            var bytes = new byte[size];
            method(bytes, (UIntPtr)size);
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, end < 0 ? size : end);
        }
    }

    /// <summary>The plugin's native calls, as plain methods over a table of handles.</summary>
    public static class GoogleSignInImpl
    {
        class Future { public int status; public IntPtr user; public string message; }

        static readonly Dictionary<IntPtr, object> table = new Dictionary<IntPtr, object>();
        static long next;

        static GoogleSignInImpl() { StandIn.onReset += () => table.Clear(); }

        static IntPtr add(object o) { var h = new IntPtr(++next); table[h] = o; return h; }
        static T get<T>(HandleRef h) where T : class { object o; return table.TryGetValue(h.Handle, out o) ? o as T : null; }

        /// <summary>Signs in the configured account and returns the finished future's handle.</summary>
        internal static IntPtr signIn(GoogleSignInConfiguration config)
        {
            var f = new Future();
            // This stub shows no account picker: the account is whatever
            // GoogleSignInStandIn.profile holds, and null gives Canceled. The plugin instead lets
            // the user choose an account in Google's own sign-in screen.
            GoogleSignInStandIn.Profile account = GoogleSignInStandIn.profile;
            if (config == null) { f.status = (int)GoogleSignInStatusCode.DeveloperError; f.message = "GoogleSignIn.Configuration is not set"; }
            else if (account == null) { f.status = (int)GoogleSignInStatusCode.Canceled; f.message = "Sign-in canceled"; }
            else
            {
                var names = account.name.Split(new[] { ' ' }, 2);
                // The ID token is a made-up string built from the account id and WebClientId, not
                // a signed token from Google. The server auth code is always empty and ImageUrl is
                // always null, whatever the configuration asks for.
                f.user = add(new GoogleSignInUser
                {
                    UserId = account.id, DisplayName = account.name, GivenName = names[0], FamilyName = names.Length > 1 ? names[1] : "",
                    Email = config.RequestEmail ? account.email : "",
                    IdToken = config.RequestIdToken ? "standin-id-token." + account.id + "." + config.WebClientId : "",
                    AuthCode = "", ImageUrl = null,
                });
                GoogleSignInStandIn.signedIn = account;
            }
            Debug.Log("[GoogleSignIn] SignIn: " + (f.user != IntPtr.Zero ? "signed in " + account.id : f.message));
            return add(f);
        }

        internal static GoogleSignInUser user(IntPtr handle) { object o; return table.TryGetValue(handle, out o) ? o as GoogleSignInUser : null; }
        internal static string message(IntPtr future) { object o; return table.TryGetValue(future, out o) ? ((Future)o).message : null; }

        public static void GoogleSignIn_DisposeFuture(HandleRef self)
        {
            Future f = get<Future>(self);
            if (f != null) table.Remove(f.user);
            table.Remove(self.Handle);
        }

        /// <summary>
        /// Always false in this stub, because signIn returns a future that is already finished. The
        /// plugin's future stays pending until sign-in completes.
        /// </summary>
        public static bool GoogleSignIn_Pending(HandleRef self) { return false; }

        public static IntPtr GoogleSignIn_Result(HandleRef self) { Future f = get<Future>(self); return f != null ? f.user : IntPtr.Zero; }

        public static int GoogleSignIn_Status(HandleRef self) { Future f = get<Future>(self); return f != null ? f.status : (int)GoogleSignInStatusCode.Error; }

        public static UIntPtr GoogleSignIn_GetDisplayName(HandleRef user, byte[] out_string, UIntPtr out_size) { return copy(get<GoogleSignInUser>(user)?.DisplayName, out_string, out_size); }
        public static UIntPtr GoogleSignIn_GetEmail(HandleRef user, byte[] out_string, UIntPtr out_size) { return copy(get<GoogleSignInUser>(user)?.Email, out_string, out_size); }
        public static UIntPtr GoogleSignIn_GetFamilyName(HandleRef user, byte[] out_string, UIntPtr out_size) { return copy(get<GoogleSignInUser>(user)?.FamilyName, out_string, out_size); }
        public static UIntPtr GoogleSignIn_GetGivenName(HandleRef user, byte[] out_string, UIntPtr out_size) { return copy(get<GoogleSignInUser>(user)?.GivenName, out_string, out_size); }
        public static UIntPtr GoogleSignIn_GetIdToken(HandleRef user, byte[] out_string, UIntPtr out_size) { return copy(get<GoogleSignInUser>(user)?.IdToken, out_string, out_size); }
        public static UIntPtr GoogleSignIn_GetServerAuthCode(HandleRef user, byte[] out_string, UIntPtr out_size) { return copy(get<GoogleSignInUser>(user)?.AuthCode, out_string, out_size); }
        public static UIntPtr GoogleSignIn_GetImageUrl(HandleRef user, byte[] out_string, UIntPtr out_size) { return copy(get<GoogleSignInUser>(user)?.ImageUrl?.AbsoluteUri, out_string, out_size); }
        public static UIntPtr GoogleSignIn_GetUserId(HandleRef user, byte[] out_string, UIntPtr out_size) { return copy(get<GoogleSignInUser>(user)?.UserId, out_string, out_size); }

        // Copies the text with its ending NUL into the buffer (as far as it reaches); returns the size it needs.
        static UIntPtr copy(string value, byte[] out_string, UIntPtr out_size)
        {
            if (string.IsNullOrEmpty(value)) return UIntPtr.Zero;
            byte[] bytes = Encoding.UTF8.GetBytes(value + "\0");
            if (out_string != null) Array.Copy(bytes, out_string, Math.Min(bytes.Length, Math.Min(out_string.Length, (int)out_size)));
            return (UIntPtr)bytes.Length;
        }
    }
}
