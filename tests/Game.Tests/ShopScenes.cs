/*
 * Builds the UI hierarchies of the shop-side screens in code and registers each builder with
 * StandIn.RegisterScene under a scene path, so loading that path runs the builder and produces the
 * objects and wiring the game scripts expect. Row prefabs (ball rows, store rows, achievement
 * rows, song rows, the tick) are made once per registration and handed to every build of the scene
 * through prefab fields. Each screen is assembled while inactive and activated last, so its
 * scripts wake only after all their fields are set. Buttons are wired through persistent
 * listeners, so rows cloned from a prefab call their own clone. A few finders (ball, achievement,
 * ticked) let tests locate rows after a scene is up.
 */
using System.Linq;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The ball shop, its dialogs, the diamond store, the free shop, the achievements, the daily
    /// reward and the tuning panel as their scenes hold them, and the diamond counter of the screen
    /// under them. Use: Scenes.boot(); ShopScenes.register(); then load a scene (SHOP, ...) as its
    /// opener does, or tap the song list's footer (SongbookScene); registerStore() alone for the store.
    /// </summary>
    public static class ShopScenes
    {
        /// <summary>
        /// The prefix is joined at compile time, so SHOP is
        /// "TwistTheBall-PlatformJumper/Scene/Shop", and every public scene path shares this
        /// folder.
        /// </summary>
        const string SCENE = "TwistTheBall-PlatformJumper/Scene/";
        public const string SHOP = SCENE + "Shop";
        public const string CONFIRM = SCENE + "DialogConfirmBuyBall";
        public const string BALL_REWARDED = SCENE + "DialogBallRewarded";
        public const string STORE = SCENE + "DiamondStore";
        public const string ACHIEVEMENT = SCENE + "Achievement";
        public const string FREE_SHOP = SCENE + "FreeShop";
        public const string DAILY_REWARD = SCENE + "DailyReward";
        public const string EXPANSION_SETTINGS = SCENE + "ExpansionSettings";

        /// <summary>The song list's diamond counter (with its "Icon") and the collecting effect's holder.</summary>
        public static Text counter()
        {
            // The holder object is made before the counter and its return value is dropped; per
            // the summary above it is the collecting effect's holder.
            Kit.obj("Diamond Holder");
            return Scenes.counter<DiamondUIDirector>("Diamond Group", null);
        }

        /// <summary>
        /// Makes a group named name under parent, holding count Image children all named "Diamond";
        /// a count of zero leaves an empty group. The store rows and daily slots use it for their
        /// diamond icons.
        /// </summary>
        public static GameObject diamonds(string name, Transform parent, int count)
        {
            var group = Kit.obj(name, parent);
            for (int i = 0; i < count; i++) Kit.obj("Diamond", group.transform, typeof(Image));
            return group;
        }

        /// <summary>A button under parent whose tap calls target's handler (wired as in the inspector,
        /// so a clone of a prefab calls its own clone).</summary>
        public static Button wired(string name, Transform parent, Object target, string handler)
        {
            Button b = Kit.button(name, parent);
            // A persistent listener is stored with the button, so when Unity instantiates a prefab
            // holding both the button and target, the clone's button points at the clone's target,
            // whereas a plain AddListener closure would keep calling the prefab's own component.
            b.onClick.AddPersistentListener(target, handler);
            return b;
        }

        /// <summary>A ball row: its card (child 0) with the name, the icon and the four buttons.</summary>
        static GameObject ballRow()
        {
            // The prefab is built once per call; registerShop and registerFreeShop each call
            // ballRow, so the two screens get separate but identical row prefabs.
            return StandIn.Prefab("ItemBall", go =>
            {
                var item = go.AddComponent<ItemBallSingleScript>();
                // Everything the row shows hangs under Card, the row's first child; Price and
                // Label sit inside the Buy and Select buttons, so hiding a button hides its text
                // too.
                Transform card = Kit.obj("Card", go.transform).transform;
                item.ballName = Kit.text("Name", card);
                item.icon = Kit.obj("Icon", card, typeof(Image)).GetComponent<Image>();
                item.btnTry = wired("Try", card, item, "onClickButtonTry").gameObject;
                item.btnBuy = wired("Buy", card, item, "onClickButtonBuy").gameObject;
                Kit.text("Price", item.btnBuy.transform);
                item.btnSelect = wired("Select", card, item, "onClickButtonSelect").gameObject;
                Kit.text("Label", item.btnSelect.transform);
                item.btnGetFree = wired("GetFree", card, item, "onClickButtonGetFree").gameObject;
            });
        }

        /// <summary>The row of the ball with this name.</summary>
        public static ItemBallSingleScript ball(string name)
        {
            // FindObjectsOfType returns only active objects, so a row in an inactive grid is not
            // found; with no match the result is null, and a row whose ballName is unset would
            // throw here.
            return Object.FindObjectsOfType<ItemBallSingleScript>().FirstOrDefault(b => b.ballName.text == name);
        }

        /// <summary>Registers every screen here: the shop and its dialogs, the diamond store, the
        /// free shop, the achievements, the daily reward and the tuning panel.</summary>
        public static void register()
        {
            // registerShop also calls registerStore, so after register() the diamond store path is
            // loadable as well; registerStore is public for tests that need the store alone.
            registerShop();
            registerFreeShop();
            registerAchievements();
            registerDailyReward();
            registerExpansionSettings();
        }

        /// <summary>
        /// Registers the shop (the remove-ads row, the ball and egg grids under their headers, the
        /// back and buy-more-diamonds buttons), the confirm-buy and ball-rewarded dialogs, and the
        /// diamond store.
        /// </summary>
        static void registerShop()
        {
            registerStore();
            // One row prefab is made at registration and captured by the builder, so every load of
            // SHOP reuses the same prefab object.
            GameObject row = ballRow();
            StandIn.RegisterScene(SHOP, () =>
            {
                // The root starts inactive, and Unity runs Awake and OnEnable only once an object
                // is active, so ShopScript sees topBar, the grids and the prefab already set when
                // SetActive(true) runs at the end; the other screens here follow the same order.
                var go = Kit.inactive("Shop");
                var shop = go.AddComponent<ShopScript>();
                shop.topBar = Kit.obj("TopBar", go.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
                shop.buttonBack = wired("Back", shop.topBar.transform, shop, "goback").transform;
                wired("BuyMoreDiamond", shop.topBar.transform, shop, "onClickBuyMoreDiamond");
                shop.topGradient = Kit.obj("TopGradient", go.transform, typeof(Image)).GetComponent<Image>();
                shop.listview = Kit.obj("Listview", go.transform).transform;
                shop.verticleGroup = Kit.obj("Content", shop.listview, typeof(CanvasGroup)).transform;
                // The remove-ads row and the egg category start inactive, while the ball category
                // starts active.
                shop.itemRemoveAds = Kit.inactive("ItemRemoveAds", shop.verticleGroup);
                Transform card = Kit.obj("Card", shop.itemRemoveAds.transform).transform;
                var removeAds = shop.itemRemoveAds.AddComponent<ItemRemoveAdsScript>();
                removeAds.purchasedGroup = Kit.obj("Purchased", card);
                removeAds.buyGroup = Kit.obj("BuyGroup", card);
                // The price text sits on the Buy button, which sits inside buyGroup, so the row's
                // purchased and buy states are the two sibling groups under Card.
                removeAds.textPrice = Kit.text("Price", wired("Buy", removeAds.buyGroup.transform, removeAds, "onClickButtonBuy").transform);
                shop.itemCategoryBall = Kit.obj("Balls", shop.verticleGroup).transform;
                Kit.text("Header", shop.itemCategoryBall);
                shop.gridViewItemBalls = Kit.obj("Grid", shop.itemCategoryBall).transform;
                shop.itemCategoryEgg = Kit.inactive("Eggs", shop.verticleGroup);
                Kit.text("Header", shop.itemCategoryEgg.transform);
                shop.gridViewItemEggs = Kit.obj("Grid", shop.itemCategoryEgg.transform).transform;
                shop.prefabItemBall = row;
                go.SetActive(true);
            });
            StandIn.RegisterScene(CONFIRM, () =>
            {
                var d = UiScenes.dialog<DialogConfirmBuy>("DialogConfirmBuy");
                // UiScenes.dialog is relied on to give the dialog a panel as its first child;
                // every control of both dialogs goes under that panel.
                Transform panel = d.transform.GetChild(0);
                d.ballImage = Kit.obj("Ball", panel, typeof(Image)).GetComponent<Image>();
                d.ballName = Kit.text("Name", panel);
                d.numberDiamond = Kit.text("Price", panel);
                wired("Buy", panel, d, "onClickButtonBuy");
                wired("Close", panel, d, "onClickButtonClose");
            });
            StandIn.RegisterScene(BALL_REWARDED, () =>
            {
                var d = UiScenes.dialog<DialogBallRewarded>("DialogBallRewarded");
                Transform panel = d.transform.GetChild(0);
                d.ballImage = Kit.obj("Ball", panel, typeof(Image)).GetComponent<Image>();
                d.ballName = Kit.text("Name", panel);
                wired("Close", panel, d, "onClickButtonClose");
            });
        }

        /// <summary>The diamond store: its product rows (ItemBuyDiamond), the free-diamonds row, the
        /// shortfall title, the close button.</summary>
        public static void registerStore()
        {
            // Each store row carries three icon groups under "Icon Group": i = 0 gives "Icons0"
            // with 2 diamonds, i = 1 "Icons1" with 3, i = 2 "Icons2" with 4.
            GameObject row = StandIn.Prefab("ItemBuyDiamond", go =>
            {
                var item = go.AddComponent<ItemBuyDiamond>();
                item.textValue = Kit.text("Value", go.transform);
                item.textPrice = Kit.text("Price", go.transform);
                item.iconGroups = Kit.obj("Icon Group", go.transform);
                for (int i = 0; i < 3; i++) diamonds("Icons" + i, item.iconGroups.transform, i + 2);
                wired("Buy", go.transform, item, "onClickButtonBuy");
            });
            StandIn.RegisterScene(STORE, () =>
            {
                var go = Kit.inactive("DialogDiamondStore");
                // The dialog root gets its own Image, beside the touch blocker added further down.
                go.AddComponent<Image>();
                var panel = Kit.obj("Panel", go.transform, typeof(CanvasGroup));
                var store = go.AddComponent<DialogDiamondStoreScript>();
                store.title = Kit.text("Title", panel.transform);
                // The shortfall title starts inactive; it has a plain Text plus a
                // LocalizedMappingText keyed to "diamond_required_to_continue", added in that
                // order on the same object.
                var require = Kit.inactive("RequireTitle", panel.transform);
                require.AddComponent<Text>();
                store.requireTitle = require.AddComponent<LocalizedMappingText>();
                store.requireTitle.PhraseName = "diamond_required_to_continue";
                store.verticleGroup = Kit.obj("Items", panel.transform).transform;
                // The loading indicator is a child of the items list, alongside the free-diamonds
                // row and any rows made from the prefab.
                store.loadingIndicator = Kit.obj("Loading", store.verticleGroup);
                var free = Kit.inactive("ItemGetDiamondFree", store.verticleGroup);
                store.itemDiamondFree = free.AddComponent<ItemGetDiamondFree>();
                store.itemDiamondFree.value = Kit.text("Value", free.transform);
                wired("Watch", free.transform, store.itemDiamondFree, "onClickButtonGetDiamondFree");
                store.touchBlocker = Kit.obj("Touch Blocker", go.transform, typeof(Image)).GetComponent<Image>();
                // The blocker starts with raycastTarget off, so at build time it does not catch
                // taps meant for the rows.
                store.touchBlocker.raycastTarget = false;
                store.prefabItemDiamond = row;
                wired("Close", panel.transform, store, "onClickButtonClose");
                go.SetActive(true);
            });
        }
    
        /// <summary>
        /// Registers the achievements screen: the connect row (Icon/GameServices, Icon/GameCenter,
        /// Title, the connect button), the Facebook and Twitter share rows, and the rows made from
        /// its prefab: a claim button whose fill is the button and whose label turns to "Claim".
        /// </summary>
        static void registerAchievements()
        {
            GameObject row = StandIn.Prefab("AchievementItem", go =>
            {
                ((RectTransform)go.transform).sizeDelta = new Vector2(900, 180);
                var item = go.AddComponent<AchievementItem>();
                item.achievementIcon = Kit.obj("Icon", go.transform, typeof(Image)).GetComponent<Image>();
                item.title = Kit.text("Title", go.transform);
                item.description = Kit.text("Description", go.transform);
                item.iconLock = Kit.inactive("Lock", go.transform);
                item.claimedIcon = Kit.inactive("Claimed", go.transform);
                item.buttonClaim = Kit.obj("ButtonClaim", go.transform);
                // The claim button is the Fill object itself, so its Image doubles as the progress
                // fill, and tapping it calls claimReward; ButtonClaim is only a holder.
                item.progressFill = wired("Fill", item.buttonClaim.transform, item, "claimReward").GetComponent<Image>();
                item.buttonLabel = Kit.text("Label", item.progressFill.transform);
                var label = item.buttonLabel.gameObject.AddComponent<Lean.Localization.LeanLocalizedTextArgs>();
                label.PhraseName = "claim";
                // The localizer starts disabled, so the label keeps its plain text until something
                // enables it and the "claim" phrase is applied.
                label.enabled = false;
                Transform reward = Kit.obj("Reward", go.transform).transform;
                item.iconDiamondReward = Kit.obj("Diamond", reward, typeof(Image));
                item.textDiamondReward = Kit.text("Value", reward);
            });
            StandIn.RegisterScene(ACHIEVEMENT, () =>
            {
                var go = Kit.inactive("Achievement");
                var scene = go.AddComponent<AchievementScene>();
                scene.fadingGroup = Kit.obj("Top", go.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
                scene.buttonBack = wired("Back", scene.fadingGroup.transform, scene, "goback").transform;
                scene.transformTotalDiamonds = Kit.obj("TotalDiamonds", go.transform).transform;
                scene.topGradient = Kit.obj("TopGradient", go.transform, typeof(Image)).GetComponent<Image>();
                scene.touchBlocker = Kit.obj("TouchBlocker", go.transform, typeof(Image)).GetComponent<Image>();
                Transform scroll = Kit.obj("Scroll", go.transform, typeof(ScrollRect)).transform;
                // Content carries a VerticalLayoutGroup, so rows stack in sibling order: the
                // connect row first, then the Facebook and Twitter rows, then any rows made from
                // the prefab.
                scene.verticleGroup = Kit.obj("Content", scroll, typeof(CanvasGroup), typeof(VerticalLayoutGroup)).transform;
                scene.itemConnectGpgs = Kit.obj("Connect", scene.verticleGroup);
                Kit.text("Title", scene.itemConnectGpgs.transform);
                Transform icon = Kit.obj("Icon", scene.itemConnectGpgs.transform).transform;
                Kit.obj("GameServices", icon);
                Kit.obj("GameCenter", icon);
                wired("Connect", scene.itemConnectGpgs.transform, scene, "signInGameService");
                scene.itemShareFB = shareRow("ShareFacebook", scene, "onClickButtonShareFacebook");
                scene.itemShareTT = shareRow("ShareTwitter", scene, "onClickButtonShareTwitter");
                scene.itemPrefab = row;
                go.SetActive(true);
            });
        }

        /// <summary>
        /// Each share row is added to the scene's list after the connect row and gets an
        /// AchievementItem with only iconDiamondReward set, leaving its title and other fields
        /// unset.
        /// </summary>
        static GameObject shareRow(string name, AchievementScene scene, string handler)
        {
            var row = Kit.obj(name, scene.verticleGroup);
            wired("Share", row.transform, scene, handler);
            Kit.text("Description", row.transform);
            row.AddComponent<AchievementItem>().iconDiamondReward = Kit.obj("Diamond", Kit.obj("Reward", row.transform).transform, typeof(Image));
            return row;
        }

        /// <summary>The achievement row with this title.</summary>
        public static AchievementItem achievement(string title)
        {
            // The null check on title is needed because share rows carry an AchievementItem
            // without a title; inactive rows are not searched, and no match returns null.
            return Object.FindObjectsOfType<AchievementItem>().FirstOrDefault(i => i.title != null && i.title.text == title);
        }
    
        /// <summary>Registers the free shop: the back button and the fading top, the list (under its
        /// list view) with the ball grid and the song rows made from their prefabs.</summary>
        static void registerFreeShop()
        {
            // The song row prefab reuses SongbookScene.songRow as its builder, so free-shop songs
            // have the same layout as the song list's rows.
            GameObject ballItem = ballRow(), songItem = StandIn.Prefab("ItemSong", SongbookScene.songRow);
            StandIn.RegisterScene(FREE_SHOP, () =>
            {
                var go = Kit.inactive("FreeShop");
                var shop = go.AddComponent<FreeShop>();
                shop.fadingGroup = Kit.obj("Top", go.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
                shop.buttonBack = wired("Back", shop.fadingGroup.transform, shop, "goback").transform;
                // The list view is made inline and kept only as Content's parent; FreeShop holds
                // Content and the ball grid under it, not the list view.
                shop.verticleGroup = Kit.obj("Content", Kit.obj("Listview", go.transform).transform).transform;
                shop.gridviewBall = Kit.obj("Balls", shop.verticleGroup).transform;
                shop.ballItemPrefab = ballItem;
                shop.songItemPrefab = songItem;
                go.SetActive(true);
            });
        }
    
        /// <summary>
        /// Registers the daily reward: its six slots (Title, Main with its Text and DiamondGroup),
        /// the claim and watch buttons, the description, the tick prefab, and the holder that
        /// carries the claimed card over the song list (the root "DiamondHolder" with "TouchBlock",
        /// kept while the scene unloads).
        /// </summary>
        static void registerDailyReward()
        {
            // The tick prefab is a bare Image; its clones get Unity's "(Clone)" suffix, which is
            // the name ticked looks for in a slot.
            GameObject tick = StandIn.Prefab("Tick", g => g.AddComponent<Image>());
            StandIn.RegisterScene(DAILY_REWARD, () =>
            {
                var go = Kit.inactive("DailyReward");
                go.AddComponent<Image>();
                var daily = go.AddComponent<DailyRewardScene>();
                daily.prefabTickIcon = tick;
                Transform panel = Kit.obj("Panel", go.transform).transform;
                daily.transformRewardItems = Kit.obj("Items", panel).transform;
                // Six slots named Day1 to Day6, each with a localized Title on the
                // "daily_reward_day" phrase and a Main image holding a Text and three diamonds.
                for (int i = 0; i < 6; i++)
                {
                    Transform slot = Kit.obj("Day" + (i + 1), daily.transformRewardItems).transform;
                    Kit.text("Title", slot).gameObject.AddComponent<LocalizedMappingText>().PhraseName = "daily_reward_day";
                    Transform main = Kit.obj("Main", slot, typeof(Image)).transform;
                    Kit.text("Text", main);
                    diamonds("DiamondGroup", main, 3);
                }
                daily.btnClaim = wired("Claim", panel, daily, "onBtnClick").gameObject;
                Kit.text("Label", daily.btnClaim.transform);
                daily.btnWatch = wired("Watch", panel, daily, "onBtnWatchClick").gameObject;
                Kit.text("Label", daily.btnWatch.transform);
                daily.btnWatch.transform.localPosition = new Vector3(200, -400, 0);
                daily.txtDes = Kit.text("Description", panel);
                // The holder has no parent, so it sits at the root of the scene rather than under
                // DailyReward; the summary describes it being kept while the scene unloads to
                // carry the claimed card.
                var holder = Kit.obj("DiamondHolder", null, typeof(CanvasGroup));
                // The TouchBlock image starts with raycastTarget off, so when built it does not
                // block taps.
                Kit.obj("TouchBlock", holder.transform, typeof(Image)).GetComponent<Image>().raycastTarget = false;
                go.SetActive(true);
            });
        }

        /// <summary>A slot shows its tick once claimed.</summary>
        public static bool ticked(Transform slot) { return slot.Find("Tick(Clone)") != null; }
    
        /// <summary>
        /// Registers the tuning panel (ExpansionSettings): a label and a slider (-100..100) for each
        /// value, a toggle for each effect and expansion mode, the delta-time dropdown, the close
        /// button; each control calls its handler with itself, as the scene's inspector wires them.
        /// </summary>
        static void registerExpansionSettings()
        {
            StandIn.RegisterScene(EXPANSION_SETTINGS, () =>
            {
                var go = Kit.inactive("ExpansionSettings");
                var panel = go.AddComponent<ExpansionSettings>();
                Transform t = panel.root = Kit.obj("Root", go.transform, typeof(CanvasGroup)).transform;
                // Kit.set assigns the label to the panel member named by joining the prefix and
                // the name, for example "text" + "HeadLength" gives textHeadLength; the same
                // scheme fills the slider, toggle and disabling members below.
                foreach (string name in new[] { "HeadLength", "TailLength", "DecrementPerPlatformHead", "DecrementPerSecondHead",
                    "DecrementPerPlatformTail", "DecrementPerSecondTail", "BasicLength", "SpeedOnJump", "DeltaTime", "BallSize" })
                    Kit.set(panel, "text" + name, Kit.text(name, t));
                // Each pair names a slider and the handler it should call; DeltaTime has no
                // handler because delta time is driven by the dropdown instead.
                var sliders = new (string, System.Action<Slider>)[] { ("HeadLength", panel.onHeadLengthChanged), ("TailLength", panel.onTailLengthChanged),
                    ("DerementPerPlatformHead", panel.onDecrementPerPlatformHeadChanged), ("DecrementPerSecondHead", panel.onDecrementPerSecondHeadChanged),
                    ("DerementPerPlatformTail", panel.onDecrementPerPlatformTailChanged), ("DecrementPerSecondTail", panel.onDecrementPerSecondTailChanged),
                    ("BasicLength", panel.onBasicLengthChanged), ("SpeedOnJump", panel.onJumpSpeedChanged), ("DeltaTime", null), ("BallSize", panel.onBallSizeChanged) };
                foreach (var (name, handler) in sliders)
                {
                    var slider = Kit.obj("Slider" + name, t, typeof(Slider)).GetComponent<Slider>();
                    slider.minValue = -100;
                    slider.maxValue = 100;
                    // slider and handler are fresh for each iteration, so each lambda calls its
                    // own handler with its own slider; the slider's value itself is ignored, and
                    // the handler receives the control.
                    if (handler != null) slider.onValueChanged.AddListener(v => handler(slider));
                    Kit.set(panel, "slider" + name, slider);
                }
                var toggles = new (string, System.Action<Toggle>)[] { ("PerfectPointAnim", panel.onTogglePerfectPointAnim), ("BgLine", panel.onToggleBgLine),
                    ("ScoreGainEffect", panel.onToggleScoreGainEffect), ("JumpEffect", panel.onToggleJumpEffect), ("BallTrail", panel.onToggleBallTrail),
                    ("MeteorCube", panel.onToggleMeteorCube), ("BgStarlight", panel.onToggleBgStarlight), ("DecrementByPlatformHead", null),
                    ("DecrementByTimeHead", null), ("DecrementByPlatformTail", null), ("DecrementByTimeTail", null) };
                foreach (var (name, handler) in toggles)
                {
                    var toggle = Kit.obj("Toggle" + name, t, typeof(Toggle)).GetComponent<Toggle>();
                    // SetIsOnWithoutNotify sets the start state without firing listeners; names
                    // starting "DecrementByTime" start off and all the rest start on, so
                    // "DecrementByTimeHead" is off and "BallTrail" is on.
                    toggle.SetIsOnWithoutNotify(!name.StartsWith("DecrementByTime"));
                    // The four decrement toggles carry a null handler, so any of them calls
                    // onToggleExpansionDecrement with no argument, while the effect toggles call
                    // their own handler with the toggle.
                    toggle.onValueChanged.AddListener(on => { if (handler != null) handler(toggle); else panel.onToggleExpansionDecrement(); });
                    Kit.set(panel, "toggle" + name, toggle);
                }
                // One "Disabling" object per decrement mode, assigned to
                // disablingDecrementByPlatformHead and its three siblings.
                foreach (string name in new[] { "PlatformHead", "TimeHead", "PlatformTail", "TimeTail" })
                    Kit.set(panel, "disablingDecrementBy" + name, Kit.obj("Disabling" + name, t));
                panel.dropdownDeltaTime = Kit.obj("DeltaTimeDropdown", t, typeof(Dropdown)).GetComponent<Dropdown>();
                // The chosen index is ignored; onDeltaTimeChanged is called with no argument.
                panel.dropdownDeltaTime.onValueChanged.AddListener(v => panel.onDeltaTimeChanged());
                wired("Close", t, panel, "onClickButtonClose");
                go.SetActive(true);
            });
        }
    }
}
