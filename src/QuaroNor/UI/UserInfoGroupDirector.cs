/*
 * Shows a user's display name, shrinks it through the text director, and loads the avatar built
 * from the user's data.
 */
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;

namespace QuaroNor.UI
{
    public class UserInfoGroupDirector : MonoBehaviour
    {
        public NetworkAvatar avatarImage;
        public TextShrinkDirector displayNameDirector;

        public void setUser(User user)
        {
            displayNameDirector.textObject.text = user.displayName;
            displayNameDirector.shrink();
            avatarImage.load(AvatarUIData.fromUser(user));
        }
    }
}
