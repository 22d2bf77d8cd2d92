/*
 * Internal Twitter client contract: set consumer credentials, log in or out, get the session
 * object, and pass a session to the email request or compose calls.
 */
namespace TwitterKit.Internal
{
    internal interface ITwitter
    {
        void Init(string consumerKey, string consumerSecret);
        void LogIn();
        void LogOut();
        TwitterKit.Unity.TwitterSession Session();

        void RequestEmail(TwitterKit.Unity.TwitterSession session);
        void Compose(TwitterKit.Unity.TwitterSession session, string imageUri, string text, string[] hashtags);
    } 
}
