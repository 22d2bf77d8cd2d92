/// <summary>
/// Holds the resource paths of the game's scenes and dialogs as string constants under one shared
/// folder, so code that loads a scene can name it through a constant instead of repeating the path
/// text. The class only declares constants and has no state or behavior. Each value is used as the
/// full path of a scene to load, so renaming or moving a scene asset means changing the matching
/// constant here, or any lookup that uses it will no longer find the asset.
/// </summary>
public class SceneHelper {

    public const string SN_INGAME_THEME1 = "TwistTheBall-PlatformJumper/Scene/TwistTheme1";
    public const string SN_INGAME_THEME2 = "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
    public const string SN_SONGBOOK = "TwistTheBall-PlatformJumper/Scene/Songbook";
    public const string SN_FREE_SHOP = "TwistTheBall-PlatformJumper/Scene/Freeshop";
    public const string SN_NEW_UNLOCKED_SONG = "TwistTheBall-PlatformJumper/Scene/NewSongUnlocked";
    public const string SN_LEADERBOARD = "TwistTheBall-PlatformJumper/Scene/Leaderboard";
    public const string SN_DIALOG_SONG_REWARDED = "TwistTheBall-PlatformJumper/Scene/DialogSongRewarded";
    public const string SN_DIALOG_BALL_REWARDED = "TwistTheBall-PlatformJumper/Scene/DialogBallRewarded";
    public const string SN_DIALOG_DIAMOND_REWARDED = "TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded";
    public const string SN_CHALLENGE = "TwistTheBall-PlatformJumper/Scene/ChallengeScene";
    public const string SN_CHALLENGE_LEADERBOARD = "TwistTheBall-PlatformJumper/Scene/ChallengeLeaderboard";
    public const string SN_DIALOG_CHALLENGE_REWARDED = "TwistTheBall-PlatformJumper/Scene/DialogGiftBoxRewarded";
    public const string SN_DIALOG_REWARD_SPINNER = "TwistTheBall-PlatformJumper/Scene/RewardSpinner";
    public const string SN_DIALOG_LOGIN = "TwistTheBall-PlatformJumper/Scene/DialogLogin";
    public const string SN_DIALOG_DIAMOND_STORE = "TwistTheBall-PlatformJumper/Scene/DiamondStore";
    public const string SN_DIALOG_DIAMOND_REWARDED_2 = "TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded2";
    public const string SN_DIALOG_BALL_REWARDED_2 = "TwistTheBall-PlatformJumper/Scene/DialogBallRewarded2";
    public const string SN_GIFTBOX_DETAIL = "TwistTheBall-PlatformJumper/Scene/GiftBoxDetailScene";
}
