/*
 * Runs app startup in a loading scene. Start sets platform constants, AppsFlyer, Firebase message
 * listeners and a remote-config fetch, then chains startup jobs through coroutines so each runs
 * one frame after the previous, ending in enterGame. enterGame loads the gameplay scene for the
 * first non-endless song on a first play, or else the songbook, and creates the gradient
 * background. Firebase handlers forward tokens to AppsFlyer and message data to GameSystem.
 * Language helpers compare server revisions with stored ones, download newer files and switch the
 * current language when it is the user's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Firebase.Messaging;
using QuaroNor.Parse;
using Lean.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Text;
using QuaroNor;
using System.IO;

namespace QuaroNor.UI
{
    public class LoadingScene : MonoBehaviour
    {
        public UnityEngine.UI.Text progress;

        float percent;

        private string languageCode;

        private bool tokenSent;

        private static void Log (object message )
        {
            Utils.Log(typeof(LoadingScene).Name, message);
        }

        void Start()
        {
            Constant.initPlatformBaseConstants();
            initAppFlyer();
            //notification
            initFirebaseMessaging();
            RemoteConfig.getInstance().init(onRemoteConfigFetched);

            // Each startJob runs its job, waits one frame, then starts the next, fixing the order:
            // sound, local data, ads, analytics, Facebook, remote config, server data, then
            // enterGame. initRemoteConfig reads SongData.songList, so it must stay after
            // loadLocalData.
            startJob(loadSound, () =>
                startJob(loadLocalData, () =>
                startJob(initAds, () =>
                startJob(initAnalytics, () =>
                startJob(initFacebook, () =>
                startJob(initRemoteConfig,()=>
                startJob(loadDataFromServer, enterGame)))))));
        }

        private void initAppFlyer()
        {
            AppsFlyer.setIsDebug(Constant.DEBUG_MODE);
            AppsFlyer.setAppID(Constant.APP_ID);
            AppsFlyer.init(Constant.APPFLYER_KEY);
            // The string names the callback receiver passed to AppsFlyer for conversion data.
            AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks");
        }

        private void enterGame()
        {
            // Both branches create the gradient background; they differ only in which scene is
            // loaded.
            if (Utils.isPlayInTheFirstTime())
            {
                playTheFirstSong();
                GradientController.createGradientBackground();
            }
            else
            {
                loadSongbook();
                GradientController.createGradientBackground();
            }
        }

        private void loadLocalData()
        {
            // User.main.countStars runs last, after initializeMainUser has set up User.main and
            // the song list has been built.
            User.initializeMainUser();
            Device.initialize();
            IAPManager.loadProductsFromLocal();
            SongData.buildSongList();
            LanguageHelper.loadLanguageFileFromLocal();
            BallHelper.initialize();
            GameManagerSetting.init();
            initGraphicSetting();
            
            ThemeHelper.initTheme();
            User.main.countStars();
        }

        private void initGraphicSetting(){
            // Defaults to level 2 when no value has been saved.
            GameSystem.graphicLevel = PlayerPrefs.GetInt("graphic_level",2);

         
        }

        private void loadDataFromServer()
        {
            ParseClient.getSongListFromServer();
            ParseClient.getIAPProducts();
            // Country detection runs on GameSystem.instance and hands its result to
            // ParseClient.checkToUpdateCountryCode.
            RegionHelper.detectCountry(GameSystem.instance, ParseClient.checkToUpdateCountryCode);
            ParseClient.checkToUpdateFacebookId();
        }

        private void initRemoteConfig(){
            foreach(SongData songData in SongData.songList){
                // Only songs that are local get a max duration from remote config; other songs
                // keep theirs.
                if (songData.isLocalSong() == true){
                    songData.maxDuration = RemoteConfig.getInstance().getMaxDurationOfSong(songData.songId);
                }
            }
        }

        private void initFirebaseMessaging()
        {
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
        }

        private void initFacebook()
        {
            // Skipped on WebGL; ActivateApp is called only from FB.Init's completion callback.
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                FB.Init(() =>
                {
                    FB.ActivateApp();

                });
            }
        }


        private void initAnalytics()
        {
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                RubyAnalytics.init();
                RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("loading"));
            }
        }


        private void startJob(Action job, Action callback)
        {
            StartCoroutine(jobExecuter(job, callback));
        }
       
        /// <summary>
        /// Runs job synchronously, then yields one frame before the callback starts the next job; a
        /// null callback ends the chain. If job throws, the coroutine stops and the callback never
        /// runs, so later jobs are skipped.
        /// </summary>
        private IEnumerator jobExecuter(Action job, Action callback)
        {
            job.Invoke();
            yield return null;
            if ( callback != null)
            {
                callback.Invoke();
            }
        }

        private void initAds()
        {
            // AdsManager lives on its own object kept across scene loads, so it outlives this
            // loading scene.
            GameObject ads = new GameObject();
            ads.name = "AdsManager";
            AdsManager adsManager = ads.AddComponent<AdsManager>();
            DontDestroyOnLoad(ads);
            adsManager.requestInterstitial();
        }

        // when new registration token is generated
        public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
        {
            Log("Received Registration Token: " + token.Token);
            // The new registration token is handed to AppsFlyer for uninstall tracking.
            AppsFlyer.updateServerUninstallToken(token.Token);
        }


        public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            Log ("Received a new message from: " + e.Message.From);
            IDictionary<string, string> data = e.Message.Data;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Messages without data are logged but never passed to GameSystem.
            if (data != null)
            {
                foreach (var item in data)
                {
                     Log("Message Data:");
                    Log(item.Key + "=" + item.Value);
                    dic.Add(item.Key, item.Value);
                }

                GameSystem.onReceiveNotification(dic);
            }
        }


        void onRemoteConfigFetched(){
            SoundManager.instance.checkToSwitchSoundImpl();
            SongData.checkToReorderSongs();
        }


        void checkUpdateLanguageFile()
        {
            // Milliseconds since DateTime's zero point, from local ticks; the stored value uses
            // the same scale, so the difference is elapsed time. A missing key parses as 0, making
            // delta the full current time.
            TimeSpan t = TimeSpan.FromTicks(DateTime.Now.Ticks);
            long currentTime = (long)t.TotalMilliseconds;

            long lastTimeGetUpdateLanguage = long.Parse(PlayerPrefs.GetString(Constant.KEY_LAST_TIME_GET_LANGUAGE, "0"));
            long delta = currentTime - lastTimeGetUpdateLanguage;
            if (delta > Config.TIME_TO_GET_UPDATE_LANGUAGE)
            {
                updateLanguageFile();
            }
        }

        void updateLanguageFile()
        {
            ParseClient.getLanguageRevision((languageResponse) =>
           {
               try
               {
                   for (int i = 0; i < languageResponse.result.Count; i++)
                   {
                       // Codes are uppercased so the PlayerPrefs revision key and file name match
                       // whatever case the server sends.
                       string langCode = languageResponse.result[i].languageCode.ToUpper() ;
                       int serverRev = languageResponse.result[i].revision;
                       string url = languageResponse.result[i].file.url;
                       int localRev = PlayerPrefs.GetInt(Constant.KEY_REVISION_LANGUAGE + "_" + langCode, 0);
                       // Downloads only when the server is newer, e.g. local 3 and server 4; a
                       // missing local revision counts as 0.
                       if (localRev < serverRev)
                       {
                           loadNewLanguageFile(langCode, url);
                       }
                   }

                   // The check time is saved only after the whole loop succeeds; an exception
                   // skips it, so the next check retries.
                   TimeSpan t = TimeSpan.FromTicks(DateTime.Now.Ticks);
                   long currentTime = (long)t.TotalMilliseconds;
                   PlayerPrefs.SetString(Constant.KEY_LAST_TIME_GET_LANGUAGE, currentTime.ToString());
               }
               catch (Exception e)
               {
                    UnityEngine.Debug.LogError("request language error: " + e.ToString());
               }
           });
        }

        void loadNewLanguageFile(string languageCode, string url)
        {
            // Target path is persistentDataPath/LOCALIZATION_FOLDER/CODE.txt, with the code
            // uppercased.
            string filePath = Path.Combine(Application.persistentDataPath, Path.Combine(Constant.LOCALIZATION_FOLDER, languageCode.ToUpper() + ".txt"));
            // Runs on GameSystem.instance rather than this component; on completion the language
            // is reloaded and applied only if it matches User.main.languageCode.
            GameSystem.instance.StartCoroutine(DownloadHelper.downloadTextFile(url, filePath, delegate (string text)
           {
               Log("loadNewLanguageFile complete: " + languageCode + ", file = " + filePath);
               if (languageCode.Equals(User.main.languageCode))
               {
                   Log("set current language: " + languageCode);
                   LeanLocalizationLoader.instance.LoadFromSource(languageCode);
                   LeanLocalization.CurrentLanguage = languageCode;
               }
           }));

            // Logged when the download starts, before its completion callback.
            Log("loadNewFileLanguage " + languageCode + " " +url );
        }


//appsflyer
        void HandleGetConversion(string jsonSerializedConversionData)
		{
            Log("jsonSerializedConversionData: " + jsonSerializedConversionData);
            if (jsonSerializedConversionData != null)
            {
            }
		}

         private void onFacebookInitted()
        {
           Log ("onFacebookInitted");
            List<string> permisions = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(permisions, facebookHandle);
        }

        void facebookHandle(IResult result)
        {
            Log ("facebookHandle");
        }

         private void playTheFirstSong()
        {
            foreach (SongData song in SongData.songList)
            {
                // Picks the first song in list order that is not the endless entry; if there is
                // none, no scene is loaded.
                if (song.songId.Equals(SongData.END_LESS) == false)
                {
                    GameManager.songData = song;
                    Log ("load gameplay scene");
                    // THEME_1 selects the first gameplay scene; any other theme selects the
                    // second.
                    string gameplay = GameSystem.currentTheme == Theme.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
                    SceneManager.LoadSceneAsync(gameplay);
                    break;
                }
            }

        }


        private void loadSongbook()
        {
            // Star count is stored on Songbook before its scene loads.
            Songbook.lastStars = User.main.stars;
            SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/Songbook");
           
        }

        void loadSound(){
        }


        public void didReceiveConversionData(string conversionData) {
           Log("loadingScene:didReceiveConversionData" + conversionData);
            // Conversion data received here is forwarded to RubyAnalytics.
            RubyAnalytics.processConversionData(conversionData);
        }

        public void didReceiveConversionDataWithError(string error) {
            Log("loadingScene: got conversion data error = " + error);
        }

        public void onAppOpenAttribution(string validateResult) {
            Log("loadingScene: got onAppOpenAttribution  = " + validateResult);
        }

        public void onAppOpenAttributionFailure(string error) {
             Log("loadingScene: got onAppOpenAttributionFailure error = " + error);
        }
    }
}
