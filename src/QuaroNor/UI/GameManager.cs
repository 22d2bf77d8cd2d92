using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuaroNor.Parse;
using SongModel;
using TapBattle;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuaroNor.UI
{
    /// <summary>
    /// The round's tuning that the settings screen (ExpansionSettings) saves, read at start-up
    /// and again by each round.
    /// </summary>
    public static class GameManagerSetting
    {
        public static float headLength, tailLength, basicLength, speedOnJump, ballSize;
        public static float decrementPerPlatformHead, decrementPerSecondHead, decrementPerPlatformTail, decrementPerSecondTail;
        public static bool headExpansionDecreaseByPlatform, tailExpansionDecreaseByPlatform;

        public static void init()
        {
            headLength = PlayerPrefs.GetFloat("headLength", 1);
            tailLength = PlayerPrefs.GetFloat("tailLength", 1);
            basicLength = PlayerPrefs.GetFloat("basicLength", 0.5f);
            decrementPerPlatformHead = PlayerPrefs.GetFloat("decrementPerPlatformHead", 0);
            decrementPerSecondHead = PlayerPrefs.GetFloat("decrementPerSecondHead", 0);
            decrementPerPlatformTail = PlayerPrefs.GetFloat("decrementPerPlatformTail", 0);
            decrementPerSecondTail = PlayerPrefs.GetFloat("decrementPerSecondTail", 0);
            // Saved inverted by the settings screen: 0 means decrease by platform.
            headExpansionDecreaseByPlatform = PlayerPrefs.GetInt("headExpansionDecreaseByPlatform", 0) == 0;
            tailExpansionDecreaseByPlatform = PlayerPrefs.GetInt("tailExpansionDecreaseByPlatform", 0) == 0;
            speedOnJump = PlayerPrefs.GetFloat("speedOnJump", 0);
            ballSize = PlayerPrefs.GetInt("ballSize", 0);
        }
    }

    /// <summary>
    /// The round in the game scene. The song plays through SoundManager and the ball lands on one
    /// platform per note, in song time. Each note has a side: the player touches that side (left or
    /// right half of the screen) before the ball lands on the note; a touch on the other side, or
    /// none before the ball has passed the platform's tail, is a miss. A touch within the
    /// platform's head before the beat is perfect; perfects in a row raise the combo, which scores
    /// more. Checkpoint notes give the stars (and a diamond each); the last note completes the
    /// song, or in endless mode starts the next lap, faster.
    /// </summary>
    public class GameManager : MonoBehaviour, EventListener<CollectingItemEvent>
    {
        private const string SCENE_SUMMARY = "TwistTheBall-PlatformJumper/Scene/Summary";
        private const float JUMP_HEIGHT = 1.5f;
        private const int PERFECTS_PER_COMBO_LEVEL = 4;
        private const float ENDLESS_SPEED_UP = 1.1f;
        private const float IDLE_BG_CUBE_SPEED = 1;

        public static SongData songData { get; set; }
        public static bool isPlaying;
        public static float gameSpeed;
        public static float bgCubeSpeed;
        public static event Action OnGameStarted;
        public static event Action OnGameEnded;
        public static bool testBall;
        public static int testBallID;
        private static GameMode gameMode;

        public Player player;
        public CanvasManager canvasManager;
        public GameObject cameraMenu;
        public GameObject platformPrefab;
        public Transform platformGroup;
        /// <summary>
        /// Distance the ball goes in a second of the song.
        /// </summary>
        public float baseSpeed = 8;
        public float laneWidth = 2;

        public float headLength, currentHeadLength, tailLength, currentTailLength, basicLength;
        public float decrementPerPlatformHead, decrementPerSecondHead, decrementPerPlatformTail, decrementPerSecondTail;
        public bool headExpansionDecreaseByPlatform, tailExpansionDecreaseByPlatform;

        public Track mainTrack;
        public int comboSoundIndex;
        public int endlessLap;
        public int endlessModeContinueCount;
        public int timeContinue;
        public int numCollectedDiamonds;
        public int maxComboLevelReached;
        public int lastScore;

        private List<Note> notes;
        private readonly List<AnimationCube> platforms = new List<AnimationCube>();
        private int nextNote;
        private bool touched;
        private bool perfect;
        private float lastLandTime;
        private int startFrame;
        private int checkpoint;
        private int restartNote;
        private int checkpointScore;
        private int perfectsInARow;
        private float speedFactor = 1;
        private float lapOffset;
        private float endedAt;

        private static void Log(object message)
        {
            Utils.Log("GameManager", message);
        }

        public static void setGameMode(GameMode mode)
        {
            gameMode = mode;
        }

        /// <summary>
        /// 0 normal, 1 endless, 2 challenge.
        /// </summary>
        public static int getGameMode()
        {
            return (int)gameMode;
        }

        /// <summary>
        /// Leaves a challenge round: its score and completion go to the challenge record, then the
        /// challenge scene opens.
        /// </summary>
        public static void gobackToChallengeScene(GameManager gameManager)
        {
            gameManager.sendChallengeRecord();
            SoundManager.instance.unloadSoundMp3();
            SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/ChallengeScene");
        }

        void Awake()
        {
            isPlaying = false;
            gameSpeed = baseSpeed;
            bgCubeSpeed = IDLE_BG_CUBE_SPEED;
            GameManagerSetting.init();
            headLength = GameManagerSetting.headLength;
            tailLength = GameManagerSetting.tailLength;
            basicLength = GameManagerSetting.basicLength;
            decrementPerPlatformHead = GameManagerSetting.decrementPerPlatformHead;
            decrementPerSecondHead = GameManagerSetting.decrementPerSecondHead;
            decrementPerPlatformTail = GameManagerSetting.decrementPerPlatformTail;
            decrementPerSecondTail = GameManagerSetting.decrementPerSecondTail;
            headExpansionDecreaseByPlatform = GameManagerSetting.headExpansionDecreaseByPlatform;
            tailExpansionDecreaseByPlatform = GameManagerSetting.tailExpansionDecreaseByPlatform;
        }

        void Start()
        {
            // A ball on trial from the song list has no song chosen: it plays the first one.
            if (songData == null)
            {
                songData = SongData.songList.First(song => song.songId != SongData.END_LESS);
            }
            Log("Start: " + songData.title + ", mode " + gameMode + (testBall ? ", ball on trial " + testBallID : ""));
            mainTrack = SongModel.Song.fromEncryptedFile(this, songData).tracks[0];
            notes = mainTrack.notes;
            SoundManager.instance.soundImpl.loadSong(this, songData, false, 0, null);

            canvasManager.setAppearanceValues();
            if (getGameMode() != (int)GameMode.ENDLESS)
            {
                canvasManager.initProgressBar();
            }
            rewind(true);
            canvasManager.startFadeInMenu();
        }

        void OnEnable()
        {
            InputTouch.OnTouchLeft += onTouchLeft;
            InputTouch.OnTouchRight += onTouchRight;
            EventRegister.StartEventListener<CollectingItemEvent>(this);
        }

        void OnDisable()
        {
            InputTouch.OnTouchLeft -= onTouchLeft;
            InputTouch.OnTouchRight -= onTouchRight;
            EventRegister.StopEventListener<CollectingItemEvent>(this);
        }

        void OnDestroy()
        {
            isPlaying = false;
        }

        /// <summary>
        /// The HUD's tap: the round starts, or goes on, from where the ball stands.
        /// </summary>
        public void OnGameStart()
        {
            Log("OnGameStart: note " + nextNote + " at " + lastLandTime + " s");
            isPlaying = true;
            startFrame = Time.frameCount;
            gameSpeed = baseSpeed * speedFactor;
            bgCubeSpeed = gameSpeed;
            canvasManager.moveIn();
            if (getGameMode() == (int)GameMode.ENDLESS)
            {
                canvasManager.hideOnEndlessMode();
            }
            SoundManager.instance.soundImpl.seekTo(lastLandTime);
            SoundManager.instance.soundImpl.play();
            if (OnGameStarted != null)
            {
                OnGameStarted();
            }
            // Going on from the last note: the song is already complete.
            if (nextNote == notes.Count)
            {
                endOfTrack();
            }
        }

        void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            if (!headExpansionDecreaseByPlatform)
            {
                currentHeadLength = Mathf.Max(0, currentHeadLength - decrementPerSecondHead * Time.deltaTime);
            }
            if (!tailExpansionDecreaseByPlatform)
            {
                currentTailLength = Mathf.Max(0, currentTailLength - decrementPerSecondTail * Time.deltaTime);
            }

            float time = songTime();
            Note note = notes[nextNote];
            if (touched && time >= note.time)
            {
                land();
            }
            else if (!touched && time > note.time + currentTailLength / baseSpeed)
            {
                miss();
            }
            if (isPlaying)
            {
                // Read again: a new endless lap has sent the song back to its start.
                time = songTime();
                float from = lastLandTime, to = notes[nextNote].time;
                float progress = Mathf.Clamp01((time - from) / Mathf.Max(0.01f, to - from));
                player.moveTo((lapOffset + time) * baseSpeed, JUMP_HEIGHT * 4 * progress * (1 - progress));
            }
        }

        private void onTouchLeft()
        {
            onTouch(0);
        }

        private void onTouchRight()
        {
            onTouch(1);
        }

        /// <summary>
        /// The tap that starts the round does not count as a touch.
        /// </summary>
        private void onTouch(int side)
        {
            if (!isPlaying || Time.frameCount == startFrame || touched)
            {
                return;
            }
            float time = songTime();
            Note note = notes[nextNote];
            player.jump(side, laneX(side));
            if (side != note.side)
            {
                miss();
                return;
            }
            touched = true;
            perfect = time <= note.time && time >= note.time - currentHeadLength / baseSpeed;
            if (time >= note.time)
            {
                land();
            }
        }

        private void land()
        {
            AnimationCube platform = platforms[nextNote];
            platform.onJumpIn(player.transform);
            platform.onJumpOut(player.transform, perfect);

            if (perfect)
            {
                perfectsInARow++;
                int level = Mathf.Min(3, perfectsInARow / PERFECTS_PER_COMBO_LEVEL);
                if (level > comboSoundIndex)
                {
                    comboSoundIndex = level;
                    maxComboLevelReached = Mathf.Max(maxComboLevelReached, level);
                    EventManager.TriggerEvent(new ComboGainEvent(level));
                }
            }
            else
            {
                perfectsInARow = 0;
                comboSoundIndex = 0;
            }
            canvasManager.Add1Point();
            canvasManager.createPointSeed();
            if (platform.completionPoint.activeSelf)
            {
                EventManager.TriggerEvent(new CollectingItemEvent(2, platform.completionPoint));
            }
            if (checkpoint < 3 && nextNote == mainTrack.checkPoints[checkpoint])
            {
                checkpoint++;
                restartNote = nextNote;
                checkpointScore = canvasManager.getPoint();
                if (getGameMode() != (int)GameMode.ENDLESS)
                {
                    canvasManager.createCheckPointSeed(checkpoint);
                }
            }
            if (getGameMode() != (int)GameMode.ENDLESS)
            {
                canvasManager.createProgressSeed(notes[nextNote].time / (notes[notes.Count - 1].time + 1));
            }
            if (headExpansionDecreaseByPlatform)
            {
                currentHeadLength = Mathf.Max(0, currentHeadLength - decrementPerPlatformHead);
            }
            if (tailExpansionDecreaseByPlatform)
            {
                currentTailLength = Mathf.Max(0, currentTailLength - decrementPerPlatformTail);
            }

            lastLandTime = notes[nextNote].time;
            touched = false;
            nextNote++;
            if (nextNote == notes.Count)
            {
                endOfTrack();
            }
        }

        /// <summary>
        /// In endless mode the song starts again, faster, with the ball going on from where it is.
        /// </summary>
        private void endOfTrack()
        {
            if (getGameMode() != (int)GameMode.ENDLESS)
            {
                endRound("GameComplete");
                return;
            }
            endlessLap++;
            lapOffset += lastLandTime;
            speedFactor *= ENDLESS_SPEED_UP;
            gameSpeed = baseSpeed * speedFactor;
            bgCubeSpeed = gameSpeed;
            Log("endless lap " + endlessLap + ", speed x" + speedFactor);
            SoundManager.instance.soundImpl.setMusicSpeed(speedFactor);
            SoundManager.instance.soundImpl.seekTo(0);
            nextNote = 0;
            lastLandTime = 0;
            canvasManager.cacheEndlessScore();
            canvasManager.showIncreasedSpeed(speedFactor);
            startRenderPlatforms();
        }

        private void miss()
        {
            player.fall();
            endRound("GameOver");
        }

        private void endRound(string eventName)
        {
            endedAt = songTime();
            lastScore = canvasManager.getPoint();
            Log(eventName + ": note " + nextNote + "/" + notes.Count + " at " + endedAt + " s, score " + lastScore + ", stars " + checkpoint);
            isPlaying = false;
            bgCubeSpeed = IDLE_BG_CUBE_SPEED;
            SoundManager.instance.soundImpl.pause();
            canvasManager.moveOut();
            if (OnGameEnded != null)
            {
                OnGameEnded();
            }
            EventManager.TriggerEvent(new GameEvent(eventName));
            StartCoroutine(testBall ? backToShop() : showSummary());
        }

        private IEnumerator showSummary()
        {
            yield return new WaitForSeconds(1);
            SceneManager.LoadSceneAsync(SCENE_SUMMARY, LoadSceneMode.Additive);
        }

        /// <summary>
        /// A round with a ball on trial goes back to the shop, which offers the ball.
        /// </summary>
        private IEnumerator backToShop()
        {
            yield return new WaitForSeconds(1);
            testBall = false;
            SoundManager.instance.unloadSoundMp3();
            ShopScript shop = FindObjectOfType<ShopScript>();
            FreeShop freeShop = FindObjectOfType<FreeShop>();
            if (shop != null)
            {
                shop.appearFromInGame(shop.ShowDialogConfirmBuy);
            }
            else if (freeShop != null)
            {
                freeShop.startAppearanceEffect(freeShop.ShowDialogConfirmBuy);
            }
            SceneManager.UnloadSceneAsync(gameObject.scene.name);
        }

        /// <summary>
        /// Sets the round back: to the start of the song (restart), or to where it may go on from:
        /// the last checkpoint reached with the score it had there, or in endless mode the start
        /// of the lap.
        /// </summary>
        internal void rewind(bool restart)
        {
            if (restart)
            {
                checkpoint = 0;
                restartNote = -1;
                checkpointScore = 0;
                endlessLap = 0;
                endlessModeContinueCount = 0;
                timeContinue = 0;
                numCollectedDiamonds = 0;
                maxComboLevelReached = 0;
                speedFactor = 1;
                lapOffset = 0;
                SoundManager.instance.soundImpl.setMusicSpeed(1);
                canvasManager.setPoint(0);
                canvasManager.cacheEndlessScore();
                canvasManager.setDiamondText(0);
                canvasManager.resetProgressStar();
                if (getGameMode() != (int)GameMode.ENDLESS)
                {
                    canvasManager.setValueToProgressBar(0);
                }
            }
            else if (getGameMode() == (int)GameMode.ENDLESS)
            {
                endlessModeContinueCount++;
                restartNote = -1;
                canvasManager.setCachedEndlessScore();
            }
            else
            {
                canvasManager.setPoint(checkpointScore);
            }
            Log("rewind: " + (restart ? "restart" : "continue from note " + (restartNote + 1)));
            nextNote = restartNote + 1;
            lastLandTime = restartNote >= 0 ? notes[restartNote].time : 0;
            touched = false;
            perfectsInARow = 0;
            comboSoundIndex = 0;
            currentHeadLength = headLength;
            currentTailLength = tailLength;
            startRenderPlatforms();
            float x = restartNote >= 0 ? laneX(notes[restartNote].side) : 0;
            player.placeAt(new Vector3(x, 0, (lapOffset + lastLandTime) * baseSpeed));
        }

        /// <summary>
        /// After the result screen: the HUD comes back and waits for the tap that goes on.
        /// </summary>
        public void startAppearanceEffect()
        {
            cameraMenu.GetComponent<Camera>().enabled = true;
            EventManager.TriggerEvent(new GameEvent("GameContinue"));
            canvasManager.startFadeInMenu();
        }

        /// <summary>
        /// Lays out a platform for each note still to come: at the note's time along the way, in
        /// its side's lane, as long as the base length and the current head and tail; a checkpoint
        /// note's platform carries a diamond. Passed platforms are hidden. A platform (prefab) holds
        /// its cube and the children "ComboHolder" (PerfectPoint) and "CompletionPoint".
        /// </summary>
        public void startRenderPlatforms()
        {
            for (int i = 0; i < notes.Count; i++)
            {
                if (platforms.Count <= i)
                {
                    platforms.Add(Instantiate(platformPrefab, platformGroup).GetComponent<AnimationCube>());
                }
                AnimationCube platform = platforms[i];
                platform.gameObject.SetActive(i >= nextNote);
                if (i < nextNote)
                {
                    continue;
                }
                Transform cube = platform.cube;
                DG.Tweening.DOTween.Kill(cube);
                platform.transform.localPosition = new Vector3(laneX(notes[i].side), platform.transform.localPosition.y, (lapOffset + notes[i].time) * baseSpeed);
                cube.localScale = new Vector3(cube.localScale.x, cube.localScale.y, basicLength + currentHeadLength + currentTailLength);
                cube.localPosition = new Vector3(cube.localPosition.x, cube.localPosition.y, (currentTailLength - currentHeadLength) / 2);
                platform.perfectPoint = platform.transform.Find("ComboHolder");
                platform.perfectPoint.gameObject.SetActive(false);
                platform.completionPoint = platform.transform.Find("CompletionPoint").gameObject;
                platform.completionPoint.SetActive(mainTrack.checkPoints.Contains(i));
                platform.DoPosition();
            }
            updatePlatformPosY();
        }

        /// <summary>
        /// Puts the platforms' tops where the ball lands, for the ball's size.
        /// </summary>
        public void updatePlatformPosY()
        {
            foreach (AnimationCube platform in platforms)
            {
                Vector3 position = platform.transform.localPosition;
                position.y = -player.radius() - platform.cube.localPosition.y - platform.cube.localScale.y / 2;
                platform.transform.localPosition = position;
            }
        }

        public void OnEvent(CollectingItemEvent item)
        {
            if (item.itemType == 2)
            {
                numCollectedDiamonds++;
                item.item.SetActive(false);
                canvasManager.createDiamondSeed();
                canvasManager.setDiamondText(numCollectedDiamonds);
            }
        }

        private void sendChallengeRecord()
        {
            ChallengeData challenge = ChallengeScene.challengeData;
            int score = canvasManager.getPoint();
            int percent = getCompleteNotePercent();
            ChallengeHelper.saveSongCompletion(challenge.challengeId, songData.songId, percent);
            if (challenge.myRecord == null)
            {
                challenge.myRecord = new MyRecord();
            }
            if (songData.songId == challenge.song1.songId)
            {
                challenge.myRecord.score1 = Math.Max(challenge.myRecord.score1, score);
            }
            else if (songData.songId == challenge.song2.songId)
            {
                challenge.myRecord.score2 = Math.Max(challenge.myRecord.score2, score);
            }
            else if (songData.songId == challenge.song3.songId)
            {
                challenge.myRecord.score3 = Math.Max(challenge.myRecord.score3, score);
            }
            challenge.completion = Math.Max(challenge.completion, percent);
            ChallengeHelper.resyncMyRecordToLeaderboard(challenge);
            ParseClient.updateChallengeRecord_v2(challenge.challengeId, challenge.myRecord, challenge.completion);
        }

        /// <summary>
        /// Stars: the checkpoints passed, 0 to 3.
        /// </summary>
        public int getCheckpoint()
        {
            return checkpoint;
        }

        public float getElapsedTimeOfTheSongInSeconds()
        {
            return endedAt;
        }

        public int getCompleteNotePercent()
        {
            return nextNote * 100 / notes.Count;
        }

        public int getPercentToNextCheckPoint()
        {
            return checkpoint >= 3 ? 0 : (mainTrack.checkPoints[checkpoint] + 1 - nextNote) * 100 / notes.Count;
        }

        private float songTime()
        {
            return SoundManager.instance.soundImpl.currentTime();
        }

        private float laneX(int side)
        {
            return (side == 0 ? -0.5f : 0.5f) * laneWidth;
        }
    }
}
