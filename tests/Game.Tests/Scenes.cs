/*
 * Builds in code the object trees of the game scene and the result screen, and drives a round as a
 * player would. boot fills the static state a round reads (constants, user, device, song list,
 * balls, settings, background) and registers resource factories and scene builders, so loading
 * THEME1, THEME2 or SUMMARY by path runs buildGame or buildSummary. startRound picks the song and
 * mode, loads THEME1, lets one second pass and taps once. playNotes then taps each note's side
 * shortly before its beat, timed against the sound player's clock. touch is the one input step
 * everything uses: a mouse press on one half of the screen held for a single frame.
 */
using System.Collections.Generic;
using System.Linq;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The game scene and the result screen as their scenes hold them, the start-up state a round
    /// needs, and the player's touches.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Scene paths that boot registers; startRound loads THEME1, and other tests check whether
        /// a scene of this name is loaded.
        /// </summary>
        public const string THEME1 = "TwistTheBall-PlatformJumper/Scene/TwistTheme1";
        public const string THEME2 = "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
        public const string SUMMARY = "TwistTheBall-PlatformJumper/Scene/Summary";

        /// <summary>
        /// What the boot scene sets up (user, song list, owned balls, settings), the Resources
        /// assets the round uses that are not in src/Resources (songs' audio, prefabs), and the
        /// game scene (both themes) and Summary registered.
        /// </summary>
        public static void boot()
        {
            Constant.initPlatformBaseConstants();
            User.initializeMainUser();
            Device.initialize();
            // The song list must exist before the loop below, which reads SongData.songList, and
            // before startRound, which looks songs up in it.
            SongData.buildSongList();
            BallHelper.initialize();
            GameManagerSetting.init();
            GradientController.createGradientBackground();
            // Factories for the Resources names "Trail" and "Light Emitter"; each call builds a
            // prefab carrying only a TrailRenderer or only a ParticleSystem.
            StandIn.RegisterResource("Trail", () => StandIn.Prefab("Trail", g => g.AddComponent<TrailRenderer>()));
            StandIn.RegisterResource("Light Emitter", () => StandIn.Prefab("Light Emitter", g => g.AddComponent<ParticleSystem>()));
            // Only local songs get a clip registered under their mp3 name; songs filtered out by
            // isLocalSong get none.
            foreach (SongData song in SongData.songList.Where(s => s.isLocalSong()))
            {
                // The duration is read once per song from its encrypted file and captured, so
                // every clip the factory makes reports that length without parsing the file again.
                float length = SongModel.Song.fromEncryptedFile(null, song).duration;
                StandIn.RegisterResource(song.mp3, () => new AudioClip { name = song.mp3, length = length });
            }
            // Both themes share one builder, so either path yields the same tree, and each load
            // calls buildGame afresh.
            StandIn.RegisterScene(THEME1, () => buildGame());
            StandIn.RegisterScene(THEME2, () => buildGame());
            StandIn.RegisterScene(SUMMARY, () => buildSummary());
        }

        /// <summary>
        /// The game scene: the HUD (CanvasManager with ComboDirector, under the menu camera),
        /// GameManager with InputTouch, the ball (Player > Ball) and the platforms' parent and
        /// prefab (AnimationCube > Cube0, ComboHolder, CompletionPoint).
        /// </summary>
        public static GameManager buildGame()
        {
            // Each root here comes from Kit.inactive and is switched on only by the final loop,
            // after all fields below are assigned, so the components are wired before that
            // activation.
            GameObject camera = Kit.inactive("Menu Camera");
            camera.AddComponent<Camera>();
            // The HUD canvas is a child of the menu camera, so it moves and activates with it.
            Transform canvas = Kit.obj("Canvas", camera.transform).transform;
            Kit.text("Score", canvas);
            Kit.text("TextStart", canvas);
            GameObject diamond = Kit.obj("Diamond", canvas);
            Kit.obj("Icon", diamond.transform);
            Kit.text("Count", diamond.transform);
            GameObject progress = Kit.obj("Progress", canvas, typeof(CanvasGroup));
            Kit.obj("Bg", progress.transform).GetComponent<RectTransform>().sizeDelta = new Vector2(500, 20);
            Kit.obj("Handler", progress.transform);
            Kit.obj("Cover", progress.transform, typeof(Image));
            Transform stars = Kit.obj("CheckPoint", progress.transform).transform;
            // The loop runs i = 1, 2, 3, giving children "CheckPoint 1" to "CheckPoint 3", each
            // with an Image.
            for (int i = 1; i <= 3; i++) Kit.obj("CheckPoint " + i, stars, typeof(Image));
            // Public CanvasManager fields are assigned directly; the rest are passed to Kit.set by
            // field name, so renaming those fields only shows up when this runs.
            var hud = canvas.gameObject.AddComponent<CanvasManager>();
            hud.menu = Kit.obj("Menu", canvas, typeof(CanvasGroup));
            hud.textIncreasedSpeed = Kit.text("TextIncreasedSpeed", canvas);
            // ComboDirector sits on the same canvas object as CanvasManager and gets its own
            // greeting Text.
            canvas.gameObject.AddComponent<ComboDirector>().comboGreeting = Kit.text("Greeting", canvas);
            Kit.set(hud, "diamond", diamond);
            Kit.set(hud, "checkPointProgress", progress);
            Kit.set(hud, "comboGroup", Kit.obj("Combo", canvas));
            Kit.set(hud, "seedGroup", Kit.obj("Seeds", canvas).transform);
            // The progress seed carries both an Image and a TrailRenderer; the star and diamond
            // seeds carry only an Image.
            Kit.set(hud, "progressSeedPrefab", StandIn.Prefab("ProgressSeed", g => { g.AddComponent<Image>(); g.AddComponent<TrailRenderer>(); }));
            Kit.set(hud, "starSeedPrefab", StandIn.Prefab("StarSeed", g => g.AddComponent<Image>()));
            Kit.set(hud, "diamondSeedPrefab", StandIn.Prefab("DiamondSeed", g => g.AddComponent<Image>()));

            GameObject ball = Kit.inactive("Player");
            var player = ball.AddComponent<Player>();
            // The Ball child's transform is what other code reads as player.ball, for example its
            // first child for the chosen ball's model.
            player.ball = Kit.obj("Ball", ball.transform).transform;
            hud.player = player;

            GameObject manager = Kit.inactive("GameManager");
            manager.AddComponent<InputTouch>();
            var game = manager.AddComponent<GameManager>();
            // HUD and manager point at each other, and both point at the same Player.
            hud.gameManager = game;
            game.player = player;
            game.canvasManager = hud;
            game.cameraMenu = camera;
            // Platforms are made later as children of this group; other tests read its first child
            // as an AnimationCube.
            game.platformGroup = Kit.inactive("Platforms").transform;
            // A single landing prefab is made here and captured, so every platform built from the
            // prefab below shares it.
            GameObject landing = StandIn.Prefab("Landing", g => g.AddComponent<SpriteRenderer>());
            game.platformPrefab = StandIn.Prefab("Platform", g =>
            {
                var platform = g.AddComponent<AnimationCube>();
                platform.cube = Kit.obj("Cube0", g.transform).transform;
                platform.landingPrefab = landing;
                Kit.obj("ComboHolder", g.transform, typeof(PerfectPoint));
                Kit.obj("CompletionPoint", g.transform, typeof(CompletionPoint));
            });
            // Activation comes last and covers all four roots at once; the GameManager returned is
            // the component on the manager root.
            foreach (GameObject root in new[] { camera, ball, manager, game.platformGroup.gameObject }) root.SetActive(true);
            return game;
        }

        /// <summary>
        /// The result screen: Summary with what its two states show (the revive offer; score,
        /// stars, diamonds and the result buttons), buttons wired to its handlers.
        /// </summary>
        public static Summary buildSummary()
        {
            // The Summary root stays inactive until every field below is set and is switched on
            // just before returning.
            GameObject root = Kit.inactive("Summary");
            root.AddComponent<CanvasGroup>();
            Transform t = root.transform;
            var s = root.AddComponent<Summary>();
            s.continuePriceText = Kit.text("ContinuePrice", t);
            s.score = Kit.text("Score", t);
            s.songTitle = Kit.text("SongTitle", t);
            s.encourageText = Kit.text("Encourage", t);
            s.textCompletion = Kit.text("Completion", t);
            s.textRankLeaderboard = Kit.text("Rank", t);
            s.continueGuide = Kit.text("ContinueGuide", t);
            s.labelContinue = Kit.text("LabelContinue", t);
            s.completionProgress = Kit.obj("CompletionProgress", t, typeof(Image)).GetComponent<Image>();
            s.btnBg = Kit.obj("ButtonsBg", t, typeof(Image)).GetComponent<Image>();
            s.bottomBackgrounds = Kit.obj("BottomBackgrounds", t, typeof(CanvasGroup));
            s.bottomLineRef = Kit.obj("BottomLineRef", t);
            s.bottom_line_ref_ads = Kit.obj("BottomLineRefAds", t).transform;
            s.bottomLine = Kit.obj("BottomLine", t);
            s.encourageTextRef = Kit.obj("EncourageRef", t);
            s.suggestionText = Kit.obj("Suggestion", t, typeof(Text));
            s.nomalModeUi = Kit.obj("NormalModeUi", t);
            s.uiState1 = Kit.obj("State1", t);
            s.uiState2 = Kit.obj("State2", t);
            s.scoreGroup = Kit.obj("ScoreGroup", t);
            s.bannerNewScore = Kit.obj("BannerNewScore", t, typeof(CanvasGroup));
            s.bannerNewStar = Kit.obj("BannerNewStar", t, typeof(CanvasGroup));
            // DoubleBonus is wired and kept in a field; Share is wired but not stored.
            s.btnDoubleBonus = button("DoubleBonus", t, s.onClickButtonDoubleBonus);
            button("Share", t, s.onClickButtonShare);
            s.avatarGroup = Kit.obj("AvatarGroup", t);
            Kit.obj("Content", s.avatarGroup.transform);
            s.diamondGroup = Kit.obj("DiamondGroup", t);
            // The Text returned by counter is not kept; the DiamondUIDirector on the group fills
            // it.
            counter<DiamondUIDirector>("Content", s.diamondGroup.transform);
            Kit.obj("Diamond Holder", t);
            s.root = t;
            s.starGroup = Kit.obj("Stars", t).transform;
            // Three Star objects (i = 0, 1, 2), each with a "Lit" child that starts inactive.
            for (int i = 0; i < 3; i++) Kit.obj("Lit", Kit.obj("Star", s.starGroup).transform).SetActive(false);
            s.transformDiamondReward = Kit.obj("DiamondReward", t, typeof(CanvasGroup)).transform;
            Kit.obj("Icon", s.transformDiamondReward);
            Kit.text("Text", s.transformDiamondReward);
            s.transformTotalStars = Kit.obj("TotalStars", t).transform;
            Kit.obj("Icon", s.transformTotalStars);
            s.transformTotalDiamonds = Kit.obj("TotalDiamonds", t).transform;
            Kit.obj("Diamond", Kit.obj("Icon", s.transformTotalDiamonds).transform);
            s.circleProgressBar = Kit.obj("Countdown", t, typeof(CircleProgressBarSmooth));
            // The revive buttons sit under State1, so they are active in the hierarchy only while
            // that state object is.
            Transform group = Kit.obj("continueButtons", s.uiState1.transform).transform;
            s.btnContinueAds = button("ContinueAds", group, s.onClickBtnContinueAds);
            Kit.text("Label", s.btnContinueAds.transform);
            s.btnContinueDiamond = button("ContinueDiamond", group, s.onClickBtnContinueDiamond);
            Kit.text("Label", s.btnContinueDiamond.transform);
            s.btnNoThanks = button("NoThanks", group, s.onClickBtnNoThanks);
            // The list keeps the order ads, diamond, no thanks.
            s.continueButtons = new List<GameObject> { s.btnContinueAds, s.btnContinueDiamond, s.btnNoThanks };
            Kit.obj("Icon", Kit.text("Price", s.btnContinueDiamond.transform).transform);
            // Restart is made by Kit.button with no listener added here, unlike Home and
            // Leaderboard.
            s.btnRestart = Kit.button("Restart", t).transform;
            Kit.obj("Icon", s.btnRestart);
            s.buttonHome = button("Home", t, s.onClickButtonHome).transform;
            s.btnLeaderboard = button("Leaderboard", t, s.onClickButtonLeaderboard).transform;
            // resultButtons holds Restart and Home only; Leaderboard is not in it.
            s.resultButtons = new List<GameObject> { s.btnRestart.gameObject, s.buttonHome.gameObject };
            s.btnPosition = Kit.obj("ButtonPosition", t).transform;
            s.btnPositionWithBanner = Kit.obj("ButtonPositionWithBanner", t).transform;
            s.userInfo = userInfo(t);
            root.SetActive(true);
            return s;
        }

        /// <summary>A counter as the menus show one: an icon and a Text, the director T filling it.</summary>
        public static Text counter<T>(string name, Transform parent) where T : Component
        {
            // The director T is added after the Icon and Count children exist; the Count Text is
            // returned so callers can read what T writes.
            var group = Kit.obj(name, parent);
            Kit.obj("Icon", group.transform, typeof(Image));
            Text count = Kit.text("Count", group.transform);
            group.AddComponent<T>();
            return count;
        }

        /// <summary>The player's avatar and name, as the menus show them.</summary>
        public static UserInfoGroupDirector userInfo(Transform parent)
        {
            GameObject user = Kit.obj("UserInfo", parent);
            var info = user.AddComponent<UserInfoGroupDirector>();
            // Avatar carries both an Image and a NetworkAvatar; the field keeps the NetworkAvatar.
            info.avatarImage = Kit.obj("Avatar", user.transform, typeof(Image), typeof(NetworkAvatar)).GetComponent<NetworkAvatar>();
            info.displayNameDirector = Kit.obj("Name", user.transform, typeof(TextShrinkDirector)).GetComponent<TextShrinkDirector>();
            // The name Text is a sibling of "Name" under UserInfo, not its child; only the
            // TextShrinkDirector's reference links them.
            info.displayNameDirector.textObject = Kit.text("Text", user.transform);
            return info;
        }

        /// <summary>
        /// Wraps Kit.button with one click listener and returns the GameObject, which is what
        /// Summary's button fields and lists store.
        /// </summary>
        static GameObject button(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            Button b = Kit.button(name, parent);
            b.onClick.AddListener(onClick);
            return b.gameObject;
        }

        /// <summary>Loads the game scene for the song in the given mode and starts the round with
        /// the player's first touch.</summary>
        public static GameManager startRound(string songId, GameMode mode = GameMode.NORMAL)
        {
            // First throws if no song has this id, so boot must have built the list. Song and mode
            // are set on GameManager's statics before the load is requested.
            GameManager.songData = SongData.songList.First(s => s.songId == songId);
            GameManager.setGameMode(mode);
            SceneManager.LoadSceneAsync(THEME1);
            // One second of run time lets the asynchronous load finish before the first touch
            // starts the round.
            StandIn.RunSeconds(1);
            touch(0);
            // Returns the GameManager that buildGame made during the load, or null if none exists.
            return Object.FindObjectOfType<GameManager>();
        }

        /// <summary>
        /// The player's tap on the left (side 0) or right (side 1) half of the screen: one frame.
        /// </summary>
        public static void touch(int side)
        {
            // Side 0 presses at a quarter of the width, any other value at three quarters; on a
            // 1080-wide screen that is x = 270 or x = 810, always at half the height.
            Input.mousePosition = new Vector3(Screen.width * (side == 0 ? 0.25f : 0.75f), Screen.height / 2f, 0);
            // The press is held for exactly one frame and released after it.
            Input.SetMouseButton(0, true);
            StandIn.Frame();
            Input.SetMouseButton(0, false);
        }

        public static float songTime()
        {
            // Playback time of the current sound, in the units of the notes' time values, which
            // playNotes compares it against.
            return SoundManager.instance.soundImpl.currentTime();
        }

        /// <summary>
        /// Plays notes `from` up to (not including) `until`: touches each note's side a little
        /// before its beat, and lets the ball land on the last one.
        /// </summary>
        public static void playNotes(GameManager game, int from, int until)
        {
            // Notes are read from the running round's main track; from and until are indices into
            // that list, and an empty range touches nothing but still waits the final 0.1 seconds.
            var notes = game.mainTrack.notes;
            for (int i = from; i < until; i++)
            {
                float beat = notes[i].time;
                // Waits until the song is 0.08 short of the beat: a note at 2.50 is touched once
                // the time reaches 2.42.
                StandIn.RunUntil(() => songTime() >= beat - 0.08f);
                touch(notes[i].side);
            }
            // A short run after the last touch lets the ball land on the final note before control
            // returns.
            StandIn.RunSeconds(0.1f);
        }
    }
}
