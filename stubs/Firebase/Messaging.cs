// Stand-in for Firebase Cloud Messaging (stubs/Firebase): the TokenReceived and MessageReceived
// events. Once something subscribes, the device's registration token arrives on a later frame; a
// host or test raises a push message with FirebaseMessaging.standInReceiveMessage. Messages sent
// before anyone listens wait for the first subscriber, as the SDK keeps them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; private set; }
        public IDictionary<string, string> Data { get; private set; }
        internal FirebaseMessage(string from, IDictionary<string, string> data) { From = from; Data = data; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }
        internal TokenReceivedEventArgs(string token) { Token = token; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; private set; }
        internal MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
    }

    public static class FirebaseMessaging
    {
        static EventHandler<TokenReceivedEventArgs> tokenReceived;
        static EventHandler<MessageReceivedEventArgs> messageReceived;
        static readonly List<FirebaseMessage> waiting = new List<FirebaseMessage>();
        static string token, deliveredToken;
        static Runner runner;

        /// <summary>Not SDK API: every message delivered to the game.</summary>
        public static readonly List<FirebaseMessage> deliveredMessages = new List<FirebaseMessage>();

        static FirebaseMessaging()
        {
            StandIn.onReset += () =>
            {
                tokenReceived = null; messageReceived = null; waiting.Clear(); deliveredMessages.Clear();
                token = deliveredToken = null; runner = null;
            };
        }

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { tokenReceived += value; ensureRunner(); }
            remove { tokenReceived -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add { messageReceived += value; ensureRunner(); }
            remove { messageReceived -= value; }
        }

        /// <summary>Not SDK API: the registration token given to listeners (default: made from the device id).</summary>
        public static string standInToken
        {
            get { return token ?? "standin-fcm-token-" + SystemInfo.deviceUniqueIdentifier; }
        }

        /// <summary>Test/host hook: a push message; listeners get it on a later frame.</summary>
        public static void standInReceiveMessage(string from, IDictionary<string, string> data)
        {
            Debug.Log("[FirebaseMessaging] message from " + from + " queued");
            waiting.Add(new FirebaseMessage(from, data == null ? null : new Dictionary<string, string>(data)));
            ensureRunner();
        }

        static void ensureRunner()
        {
            if (runner != null) return;
            var go = new GameObject("[FirebaseMessaging stand-in]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }

        sealed class Runner : MonoBehaviour
        {
            void Update()
            {
                if (tokenReceived != null && deliveredToken != standInToken)
                {
                    deliveredToken = standInToken;
                    Debug.Log("[FirebaseMessaging] token received " + deliveredToken);
                    run(() => tokenReceived(null, new TokenReceivedEventArgs(deliveredToken)));
                }
                if (messageReceived == null) return;
                foreach (FirebaseMessage m in waiting.ToList())
                {
                    waiting.Remove(m);
                    deliveredMessages.Add(m);
                    Debug.Log("[FirebaseMessaging] message received from " + m.From);
                    run(() => messageReceived(null, new MessageReceivedEventArgs(m)));
                }
            }

            static void run(Action action)
            {
                try { action(); }
                catch (Exception e) { StandIn.logException(e); }
            }
        }
    }
}
