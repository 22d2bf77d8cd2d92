using System;
using System.Linq;
using Lean.Localization;
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The song list (Songbook) as its scene holds it, and the scenes it opens over itself: the
    /// new-songs popup (NewSongUnlocked), a song's download progress (LoadingSong) and the unlock
    /// dialogs (DialogUnlockSong, DialogSongRewarded).
    /// Use: Scenes.boot(); SongbookScene.register(); Songbook songbook = SongbookScene.open();
    /// then SongbookScene.row(songId) and SongbookScene.button(parent, name) to tap what a player taps.
    /// A test that reaches the Songbook another way (home from the result screen, the boot) calls
    /// SongbookScene.claimedDailyReward() first, unless it has the DailyReward scene registered.
    /// </summary>
    public static class SongbookScene
    {
        const string SCENE = "TwistTheBall-PlatformJumper/Scene/";
        public const string SONGBOOK = SCENE + "Songbook";
        public const string NEW_SONGS = SCENE + "NewSongUnlocked";
        public const string LOADING_SONG = SCENE + "LoadingSong";
        public const string UNLOCK_SONG = SCENE + "DialogUnlockSong";
        public const string SONG_REWARDED = SCENE + "DialogSongRewarded";

        /// <summary>Registers the Songbook scene, the scenes it opens and the Resources assets it
        /// loads (the new-song glow seed, the free-shop intro). Call after Scenes.boot().</summary>
        public static void register()
        {
            StandIn.RegisterResource("NewSongGlowSeed", () => StandIn.Prefab("NewSongGlowSeed", g => { g.AddComponent<Image>(); g.AddComponent<AutoRotate>(); }));
            StandIn.RegisterResource("FreeShopIntro", () => StandIn.Prefab("FreeShopIntro", g =>
            {
                Kit.obj("Touch", g.transform, typeof(Image), typeof(TouchListener));
                Kit.button("IntroBg", g.transform);
            }));
            GameObject row = StandIn.Prefab("ItemSong", g => songRow(g));
            StandIn.RegisterScene(SONGBOOK, () => build(row));
            StandIn.RegisterScene(NEW_SONGS, () =>
            {
                var popup = UiScenes.dialog<UnlockedSongScene>("NewSongUnlocked");
                Transform panel = popup.transform.GetChild(0);
                popup.title = Kit.text("Title", panel);
                popup.listview = Kit.obj("ListView", panel).transform;
                Kit.obj("Content", popup.listview);
                popup.prefabSongHolder = row;
                Kit.button("Close", panel).onClick.AddListener(popup.onClickButtonClose);
            });
            StandIn.RegisterScene(LOADING_SONG, () =>
            {
                var dialog = UiScenes.dialog<LoadingProgress>("LoadingSong");
                Transform panel = dialog.transform.GetChild(0);
                dialog.songTitle = Kit.text("Title", panel);
                dialog.percentText = Kit.text("Percent", panel);
                dialog.progressBar = Kit.obj("Bar", panel, typeof(Image)).GetComponent<Image>();
            });
            StandIn.RegisterScene(UNLOCK_SONG, () =>
            {
                var dialog = UiScenes.dialog<DialogUnlockSong>("DialogUnlockSong");
                Transform panel = dialog.transform.GetChild(0);
                dialog.songTitle = Kit.text("Title", panel);
                dialog.priceText = Kit.text("Price", button("Diamond", panel, dialog.onClickButtonDiamond).transform);
                button("Watch", panel, dialog.onClickButtonWatchAds);
                button("Close", panel, dialog.onClickButtonClose);
            });
            StandIn.RegisterScene(SONG_REWARDED, () =>
            {
                var dialog = UiScenes.dialog<DialogSongRewarded>("DialogSongRewarded");
                dialog.songTitle = Kit.text("Title", dialog.transform.GetChild(0));
                button("Close", dialog.transform.GetChild(0), dialog.onClickButtonClose);
            });
        }

        /// <summary>Loads the Songbook and runs frames until its appearance is done (the popups it
        /// queues then are shown). By default today's daily reward counts as claimed, so that its
        /// popup (another scene) does not open.</summary>
        public static Songbook open(bool dailyRewardClaimed = true)
        {
            if (dailyRewardClaimed) claimedDailyReward();
            SceneManager.LoadSceneAsync(SONGBOOK);
            Assert(Kit.until(() => Object.FindObjectOfType<Songbook>() != null, 10));
            StandIn.RunSeconds(1);
            return Object.FindObjectOfType<Songbook>();
        }

        /// <summary>Today's daily reward counts as claimed, as after an earlier visit.</summary>
        public static void claimedDailyReward()
        {
            PlayerPrefs.SetInt("prefs_claim_daily", int.Parse(DateTime.Now.ToString("yyyyMMdd")));
        }

        static void Assert(bool condition) { Xunit.Assert.True(condition, "the Songbook did not load"); }

        /// <summary>The song list's row of a song.</summary>
        public static SongHolder row(string songId)
        {
            return Object.FindObjectOfType<Songbook>().verticleGroup.GetComponentsInChildren<SongHolder>()
                .Single(h => h.songData != null && h.songData.songId == songId);
        }

        /// <summary>The button of that name under a row, dialog or group.</summary>
        public static Button button(Component parent, string name)
        {
            return parent.GetComponentsInChildren<Button>(true).First(b => b.name == name);
        }

        static Button button(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            Button b = Kit.button(name, parent);
            b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>A song row (the list's rows, the new-songs popup's and the free shop's): locked
        /// as built; its buttons wired to the row's handlers, as the prefab's inspector wires them.</summary>
        public static void songRow(GameObject g)
        {
            Transform t = g.transform;
            var h = g.AddComponent<SongHolder>();
            h.title = Kit.text("Title", t);
            var description = Kit.text("Description", t).gameObject.AddComponent<LocalizedMappingText>();
            description.PhraseName = "stars_to_unlock";
            h.descriptionText = description;
            h.starLevel = Kit.inactive("Stars", t).transform;
            for (int i = 0; i < 3; i++) Kit.obj("Star", h.starLevel, typeof(Image));
            h.buttonPlay = wired("Play", t, h, "onClickButtonPlay");
            h.buttonPlay.SetActive(false);
            h.lockedGroup = Kit.obj("Locked", t);
            h.iconLock = Kit.obj("IconLock", h.lockedGroup.transform, typeof(Image));
            h.btnUnlock = wired("Unlock", h.lockedGroup.transform, h, "onBtnUnlockClick");
            Kit.obj("Icon", h.btnUnlock.transform, typeof(Image));
            Kit.text("Label", h.btnUnlock.transform).gameObject.AddComponent<LeanLocalizedText>().FallbackText = "UNLOCK";
            h.btnWatchAds = wired("WatchAds", t, h, "onBtnWatchClick");
            h.textCountdown = Kit.text("Countdown", t);
            h.textCountdown.gameObject.SetActive(false);
            h.buttonLeaderboard = wired("Leaderboard", t, h, "onClickButtonLeaderboard");
            h.iconLeaderboard = Kit.obj("Icon", h.buttonLeaderboard.transform, typeof(Image)).GetComponent<Image>();
            h.textRank = Kit.text("Rank", h.buttonLeaderboard.transform);
            h.bgNewSong = (RectTransform)Kit.inactive("BgNewSong", t).transform;
            h.previewProgress = Kit.inactive("PreviewProgress", t);
            h.previewProgress.AddComponent<Image>();
            h.discRotateOverTime = wired("Disc", t, h, "OnClickButtonPreview").AddComponent<RotateOverTime>();
            h.discRotateOverTime.enabled = false;
            h.iconNew = Kit.inactive("New", t);
        }

        static GameObject wired(string name, Transform parent, Object target, string handler)
        {
            Button b = Kit.button(name, parent);
            b.onClick.AddPersistentListener(target, handler);
            return b.gameObject;
        }

        /// <summary>
        /// The scene: the list view (logIn, challenge, the first song row, the endless row, rate
        /// and the bottom marker) and the menu ("Menu Songbook": top gradient, the player's avatar,
        /// name and stars, the diamonds with the collecting effects' holders, the footer buttons (with the
        /// achievements' and the daily reward's badges),
        /// the next-song item, the gift box button).
        /// </summary>
        static Songbook build(GameObject row)
        {
            GameObject root = Kit.inactive("Songbook");
            root.AddComponent<Canvas>();
            var s = root.AddComponent<Songbook>();
            Transform list = Kit.obj("ListView", root.transform, typeof(CanvasGroup)).transform;
            s.verticleGroup = Kit.obj("Content", list, typeof(CanvasGroup), typeof(VerticalLayoutGroup)).transform;
            s.itemLogin = Kit.obj("ItemLogin", s.verticleGroup);
            button("Login", s.itemLogin.transform, s.itemLogin.AddComponent<ItemLogin>().onClickButtonLogin);
            s.itemChallengeTop = Kit.obj("ItemChallengeTop", s.verticleGroup);
            button("Challenge", s.itemChallengeTop.transform, s.onClickButtonChallenge);
            s.firstItemSong = Object.Instantiate(row, s.verticleGroup);
            s.firstItemSong.SetActive(false);
            s.prefabItemSong = row;
            GameObject endless = Kit.obj("ItemEndless", s.verticleGroup);
            var endlessRow = endless.AddComponent<SongHolderEndless>();
            endlessRow.textBestScore = Kit.text("BestScore", endless.transform);
            button("Play", endless.transform, endlessRow.onClickButtonPlay);
            s.itemChallenge = Kit.obj("ItemChallenge", s.verticleGroup);
            button("Challenge", s.itemChallenge.transform, s.onClickButtonChallenge);
            s.itemRate = Kit.obj("ItemRate", s.verticleGroup);
            button("Rate", s.itemRate.transform, s.itemRate.AddComponent<ItemRate>().onClickButtonRate);
            s.lastItem = Kit.obj("LastItem", s.verticleGroup).transform;

            s.menuRoot = Kit.obj("Menu Songbook", root.transform, typeof(CanvasGroup));
            Transform menu = s.menuRoot.transform;
            s.topGradient = Kit.obj("TopGradient", menu, typeof(Image)).GetComponent<Image>();
            s.avatarGroup = Kit.obj("AvatarGroup", menu);
            Transform avatar = Kit.obj("Content", s.avatarGroup.transform).transform;
            s.userInfo = Scenes.userInfo(avatar);
            Scenes.counter<StarUIDirector>("Stars", avatar);
            s.diamondGroup = Kit.obj("DiamondGroup", menu);
            Transform diamonds = Kit.obj("Content", s.diamondGroup.transform).transform;
            Scenes.counter<DiamondUIDirector>("Diamonds", diamonds);
            button("BuyMore", diamonds, s.onClickButtonBuyMoreDiamond);
            Kit.obj("Diamond Holder", menu);
            Kit.obj("TouchBlock", Kit.obj("DiamondHolder", menu, typeof(CanvasGroup)).transform, typeof(Image)).GetComponent<Image>().raycastTarget = false;
            s.footerGroup = Kit.obj("FooterGroup", menu);
            Transform footer = Kit.obj("Content", s.footerGroup.transform).transform;
            button("FreeShop", footer, s.openFreeShop);
            button("Shop", footer, s.openShop);
            Kit.text("Count", Kit.obj("Badge", button("Achievement", footer, s.openAchievementScene).transform, typeof(AchievementNotification)).transform);
            Kit.text("Count", Kit.obj("Badge", button("DailyReward", footer, s.openDailyReward).transform, typeof(DailyRewardNotification)).transform);
            button("Settings", footer, s.openSettingScene);
            s.itemNextSong = nextSong(menu);
            s.giftBoxButton = Kit.obj("GiftBox", menu, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            button("Open", s.giftBoxButton.transform, s.onClickButtonGiftBox);
            root.SetActive(true);
            return s;
        }

        /// <summary>The next-song item: its disc (tap to preview), title and play button.</summary>
        static ItemNextSong nextSong(Transform parent)
        {
            GameObject go = Kit.obj("ItemNextSong", parent);
            var item = go.AddComponent<ItemNextSong>();
            item.title = Kit.text("Title", go.transform);
            item.disc = button("Disc", go.transform, item.onClickButtonPreview).transform;
            item.disc.gameObject.AddComponent<CanvasGroup>();
            item.discRotateOverTime = item.disc.gameObject.AddComponent<RotateOverTime>();
            item.discRotateOverTime.enabled = false;
            item.discZoomingBg = Kit.obj("ZoomingBg", item.disc).transform;
            item.iconPlaying = Kit.inactive("IconPlaying", item.disc);
            item.iconUnplaying = Kit.obj("IconUnplaying", item.disc);
            item.buttonPlay = button("Play", go.transform, item.onClickButtonPlay).transform;
            item.buttonPlay.gameObject.AddComponent<CanvasGroup>();
            return item;
        }
    }
}
