/*
 * Drives the gameplay HUD: a score label, a song-progress bar with checkpoint stars, a diamond
 * counter and a combo group, plus a start menu that fades in before play and fades out on the
 * first valid tap. setAppearanceValues records the on-screen X positions of the three HUD groups
 * and pushes them off-screen; moveIn and moveOut then tween them relative to those positions with
 * DOTween. Gameplay code launches small "seed" sprites along curved iTween paths toward a HUD
 * target, and iTween calls back by method name into the onCompleteAnim methods, which update the
 * bar or stars and destroy the sprite. When the graphics level is 0 or the score effect is off,
 * progress and star updates are applied directly. Touch, GameEvent and ComboGainEvent
 * subscriptions exist only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TapBattle;
using UnityEngine;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    public class CanvasManager :
        MonoBehaviour, 
        EventListener<ComboGainEvent>, 
        EventListener<GameEvent>
    {
        /// <summary>
        /// Running score mirrored into the score label. Add1Point, setPoint and the endless-mode
        /// cache all read or write it.
        /// </summary>
        private int m_point = 0;

        // Inspector fields
        [SerializeField] Text score;
        [SerializeField] private Text textStart;
        public GameObject menu;
        [SerializeField] GameObject diamond;
        [SerializeField] GameObject checkPointProgress;
        [SerializeField] GameObject progressSeedPrefab;
        [SerializeField] GameObject starSeedPrefab;
        [SerializeField] GameObject diamondSeedPrefab;
        [SerializeField] GameObject comboGroup;
        [SerializeField] Transform seedGroup;

        // Manual references to scene objects
        public GameManager gameManager;
        public Player player;
        public Text textIncreasedSpeed;

        /// <summary>
        /// Set by readyToTap and cleared by gettingReady. OnTouch starts a game only while this is
        /// true.
        /// </summary>
        private bool isReadyToTap;
        /// <summary>
        /// Width of the bar's Bg child, set in initProgressBar. It maps a 0–1 fraction to a local X
        /// on the bar, so initProgressBar must run before any progress or seed update.
        /// </summary>
        private float checkPointProgressWidth;
        private Transform progressHandler;
        private Vector3 worldSize;
        private bool isSeedInitialized;
        /// <summary>
        /// On-screen X positions captured by setAppearanceValues. moveIn tweens back to these
        /// values and moveOut offsets from them.
        /// </summary>
        private float songProgressXIn;
        private float diamondGroupXIn;
        private float comboGroupXIn;
        /// <summary>
        /// True from the first tap's fadeOutMenu until GameComplete or GameOver. It stops the
        /// fade-out and OnGameStart from running twice, and it makes startFadeInMenu only re-arm
        /// tapping.
        /// </summary>
        private bool fading;
        private int startingEndlessScore;

        private static void Log(object message)
        {
            Utils.Log("CanvasManager", message);
        }

        private void Awake()
        {
            m_point = 0;
            if (score == null)
            {
                // When the inspector field is empty, this falls back to a child named "Score" and
                // then to a scene object named "TextStart".
                score = transform.Find("Score").GetComponent<Text>();
            }
            score.text = m_point.ToString();

            if (textStart == null)
            {
                textStart = GameObject.Find("TextStart").GetComponent<Text>();
            }

            // Needs a Camera on this object or a parent; the computed worldSize scales the random
            // arcs of the seeds.
            calculateDeviceSizeInWorldSize();
        }

        public void setAppearanceValues()
        {
            songProgressXIn = checkPointProgress.transform.localPosition.x;
            diamondGroupXIn = diamond.transform.localPosition.x;
            comboGroupXIn = comboGroup.transform.localPosition.x;
            // Must run while the groups sit at their on-screen positions, because setDisappeared
            // adds its offsets to the current positions.
            setDisappeared();
        }

        public void setDisappeared()
        {
            checkPointProgress.SetActive(false);
            comboGroup.SetActive(false);
            diamond.SetActive(false);
            // The progress bar moves right by 0.7 of Device.expandedWidth; the diamond and combo
            // groups move left by 0.5.
            checkPointProgress.transform.localPosition += Vector3.right * 0.7f * Device.expandedWidth;
            diamond.transform.localPosition += Vector3.right * -0.5f * Device.expandedWidth;
            comboGroup.transform.localPosition += Vector3.right * -0.5f * Device.expandedWidth;
        }

        public void moveIn()
        {
            // song progress
            checkPointProgress.SetActive(true);
            // Each tween takes 0.3 s. The combo group stays inactive until its tween actually
            // starts after the 0.2 s delay.
            checkPointProgress.transform.DOLocalMoveX(songProgressXIn, 0.3f);

            // diamond
            diamond.SetActive(true);
            diamond.transform.DOLocalMoveX(diamondGroupXIn, 0.3f);

            // combo
            comboGroup.transform.DOLocalMoveX(comboGroupXIn, 0.3f).OnStart(() => { comboGroup.SetActive(true); })
                .SetDelay(0.2f);
        }

        public void moveOut()
        {
            // song progress
            checkPointProgress.transform.DOLocalMoveX(songProgressXIn + 0.7f * Device.expandedWidth, 0.3f);

            // combo
            comboGroup.transform.DOLocalMoveX(comboGroupXIn - 0.5f * Device.expandedWidth, 0.3f);

            // diamond
            diamond.transform.
                DOLocalMoveX(diamondGroupXIn - 0.5f * Device.expandedWidth, 0.3f).
                SetDelay(0.2f).
                OnComplete(() => { setDisappeared(); });
        }

        internal void initProgressBar()
        {
            // width
            checkPointProgressWidth = 
                checkPointProgress.transform.Find("Bg").GetComponent<RectTransform>().sizeDelta.x;
            Log("checkPoint width = " + checkPointProgressWidth);

            // handler
            progressHandler = checkPointProgress.transform.Find("Handler");

            // stage percent
            var checkPoints = gameManager.mainTrack.checkPoints;
            var notes = gameManager.mainTrack.notes;
            // Positions only the first two stars. Each star sits at the midpoint between its
            // checkpoint note and the next note, divided by the last note's time plus 1. For
            // example, notes at 10 s and 12 s with the last note at 99 s give 11 / 100 = 0.11 of
            // the bar width. checkPoints needs at least two entries, each with a following note.
            for (int i = 0; i < 2; i++)
            {
                int index = checkPoints[i];
                float startTime = (notes[index].time + notes[index + 1].time) / 2;
                float percent = startTime / (notes[notes.Count - 1].time + 1);
                Log("startTime = " + startTime + ", percent + " + percent);
                Transform starImage = checkPointProgress.transform.Find("CheckPoint").GetChild(i);
                Vector3 position = starImage.localPosition;
                position.x = percent * checkPointProgressWidth;
                starImage.localPosition = position;
            }
        }

        private void calculateDeviceSizeInWorldSize()
        {
            Camera cam = GetComponentInParent<Camera>();
            // An orthographic view is 2 × size tall and that height times aspect wide; size 5 and
            // aspect 0.5625 give 5.625 × 10 world units.
            worldSize = new Vector3(cam.orthographicSize * 2.0f * cam.aspect, cam.orthographicSize * 2, 0);
            print("worldSize = " + worldSize);
        }

        public void OnEvent(GameEvent newEvent)
        {
            // On game end, this hides the score and menu, removes seeds still in flight, and
            // clears fading so the next startFadeInMenu performs a real fade.
            if (newEvent.EventName.Equals("GameComplete") || newEvent.EventName.Equals("GameOver"))
            {
                score.gameObject.SetActive(false);
                menu.SetActive(false);

                // destroy all flying seeds
                for (int i = 0; i < seedGroup.childCount; i++)
                {
                    // Destroy is deferred to the end of the frame, so childCount stays fixed
                    // during this loop and every child is reached.
                    Destroy(seedGroup.GetChild(i).gameObject);
                }

                fading = false;
            }
            else if (newEvent.EventName.Equals("GameContinue"))
            {
                menu.SetActive(true);
                // After a continue, the stars for checkpoints already reached are lit again.
                setProgressStar(gameManager.getCheckpoint());
            }
        }

        public void OnEvent(ComboGainEvent newEvent)
        {
            // Any positive combo shows the same "Great" greeting.
            if (newEvent.combo > 0)
            {
                GetComponent<ComboDirector>().fadeInComboGreeting("Great");
            }
        }

        private void OnEnable()
        {
            // Both touch sides share one handler, and OnDisable removes it so a disabled canvas
            // ignores taps.
            InputTouch.OnTouchLeft += OnTouch;
            InputTouch.OnTouchRight += OnTouch;

            EventRegister.StartEventListener<GameEvent>(this);
            EventRegister.StartEventListener<ComboGainEvent>(this);
        }

        private void OnDisable()
        {
            InputTouch.OnTouchLeft -= OnTouch;
            InputTouch.OnTouchRight -= OnTouch;

            EventRegister.StopEventListener<GameEvent>(this);
            EventRegister.StopEventListener<ComboGainEvent>(this);
        }

        private void OnTouch()
        {
            // Taps during play are ignored. A tap starts the game only after readyToTap and while
            // a key press or the left mouse button is also reported.
            if (GameManager.isPlaying)
            {
                return;
            }

            if (isReadyToTap)
            {
                if (Input.anyKeyDown || Input.GetMouseButton(0))
                {
                    score.gameObject.SetActive(true);
                    fadeOutMenu();
                    showComboGroup();
                }
            }
        }

        public void hideScore()
        {
            score.gameObject.SetActive(false);
        }

        public void showScore()
        {
            score.gameObject.SetActive(true);
        }

        public void showComboGroup()
        {
            comboGroup.SetActive(true);
        }

        public void hideComboGroup()
        {
            comboGroup.SetActive(false);
        }

        private void Start()
        {
            textStart.gameObject.SetActive(true);
            score.gameObject.SetActive(false);

            // Makes the seed image transparent and gives its trail a white colour; see
            // setSeedColor.
            setSeedColor(Color.white);
        }

        private void fadeOutMenu()
        {
            if (fading)
            {
                return;
            }

            fading = true;

            gameManager.OnGameStart();

            // Kills any fade-in still pending under id 999000, set in startFadeInMenu, so it
            // cannot undo this fade-out.
            DOTween.Kill(999000);
            menu.GetComponent<CanvasGroup>().DOFade(0, 0.3f);
        }

        public void startFadeInMenu()
        {
            // While a started game is still marked as fading, the menu stays hidden and only
            // tapping is re-armed.
            if (fading)
            {
                readyToTap();
                return;
            }

            gameObject.SetActive(true);
            // Tapping is armed when the tween starts after its 0.1 s delay, not when the fade
            // finishes.
            menu.GetComponent<CanvasGroup>().DOFade(1, 0.3f).
                SetId(999000).SetDelay(0.1f).
                OnStart(() => { readyToTap(); });
        }

        public void hideOnEndlessMode()
        {
            checkPointProgress.SetActive(false);
        }

        public void Add1Point()
        {
            // Each hit adds 1 plus the combo sound index; index 3 adds 4.
            int point = 1 + gameManager.comboSoundIndex;
            m_point += point;
            score.text = m_point.ToString();
        }

        public int getPoint()
        {
            return m_point;
        }

        public void setPoint(int point)
        {
            m_point = point;
            score.text = m_point.ToString();
        }

        internal void readyToTap()
        {
            // The prefab objects themselves are moved to the ball and scaled down, so every later
            // Instantiate copy starts there.
            progressSeedPrefab.transform.localPosition = player.relativeBallPosition;
            progressSeedPrefab.transform.localScale = Vector3.one * 0.2f;

            if (!isSeedInitialized)
            {
                isSeedInitialized = true;
                // fakeSeed runs only once for the life of this component.
                StartCoroutine(fakeSeed());
            }

            starSeedPrefab.transform.localPosition = player.relativeBallPosition;
            starSeedPrefab.transform.localScale = Vector3.one * 0.2f;

            diamondSeedPrefab.transform.localPosition = player.relativeBallPosition;
            diamondSeedPrefab.transform.localScale = Vector3.one * 0.1f;

            isReadyToTap = true;
        }

        private System.Collections.IEnumerator fakeSeed()
        {
            // Launches one nearly transparent progress seed along a fixed left-then-down path. Its
            // trail is off for the first 0.5 s and on afterwards, and the seed is destroyed after
            // 1.1 s.
            yield return new WaitForSeconds(0.1f);

            GameObject progressSeed = Instantiate(progressSeedPrefab, seedGroup);
            Vector3[] path =
            {
                Vector3.zero,
                Vector3.left * 10,
                (Vector3.left + Vector3.down) * 10,
            };
            iTween.MoveTo(progressSeed, iTween.Hash("path", path, "time", 1.0f, "easeType", iTween.EaseType.easeOutSine));
            Destroy(progressSeed, 1.1f);
            progressSeed.GetComponent<Image>().DOFade(0.01f, 0);
            progressSeed.GetComponent<TrailRenderer>().enabled = false;
            yield return new WaitForSeconds(0.5f);
            progressSeed.GetComponent<TrailRenderer>().enabled = true;
        }

        internal void createProgressSeed(float percent)
        {
            if (GameSystem.graphicLevel > 0 && GameSystem.instance.scoreGainEffect)
            {
                // Zero becomes 0.01 so that setValueToProgressBar takes its animated branch
                // instead of snapping.
                if (percent == 0)
                {
                    percent = 0.01f;
                }

                GameObject newSeed = Instantiate(progressSeedPrefab, seedGroup);
                Transform newSeedTransform = newSeed.transform;
                newSeed.GetComponent<Image>().DOFade(0.8f, 0.1f);
                float time = UnityEngine.Random.Range(0.8f, 1.2f);
                // The midpoint lies up to ±0.44 of world width sideways and 0.2–0.4 of world
                // height above the seed, with slight depth jitter. The flight then lasts 0.8–1.2
                // s.
                Vector3 intermediatePosition = new Vector3(UnityEngine.Random.Range(-0.22f, 0.22f) * 2 * worldSize.x + newSeedTransform.position.x,
                    UnityEngine.Random.Range(0.2f, 0.4f) * worldSize.y + newSeedTransform.position.y,
                    UnityEngine.Random.Range(-0.5f, 0.5f)+newSeedTransform.position.z);
                Vector3[] path =
                {
                    intermediatePosition,
                    progressHandler.position,
                };
                newSeedTransform.DOScale(1, 0.5f);
                // iTween invokes the completion by method name on this GameObject and passes the
                // AnimData, so renaming onCompleteAnimProgressSeed breaks the callback without a
                // compile error.
                iTween.MoveTo(newSeed, iTween.Hash("path", path, "time", time, "easeType", iTween.EaseType.easeOutSine,
                    "oncompletetarget", gameObject, "onComplete", "onCompleteAnimProgressSeed",
                    "oncompleteparams", new AnimData(percent, newSeed)));
            }
            else
            {
                setValueToProgressBar(percent);
            }
        }

        internal void createCheckPointSeed(int checkpoint)
        {
            if (GameSystem.graphicLevel > 0 && GameSystem.instance.scoreGainEffect)
            {
                GameObject newSeed = Instantiate(starSeedPrefab, seedGroup);
                Transform newSeedTransform = newSeed.transform;
                newSeed.GetComponent<Image>().DOFade(1, 0.2f);
                float time = UnityEngine.Random.Range(0.8f, 1.2f);
                Vector3 intermediatePosition = new Vector3(UnityEngine.Random.Range(-0.22f, 0.22f) * 2 * worldSize.x + newSeedTransform.position.x,
                    UnityEngine.Random.Range(0.2f, 0.4f) * worldSize.y + newSeedTransform.position.y,
                    UnityEngine.Random.Range(-0.5f, 0.5f) + newSeedTransform.position.z);
                var checkPointPosition =
                    GameObject.Find("CheckPoint " + checkpoint).transform.position;
                Vector3[] path =
                {
                    intermediatePosition,
                    checkPointPosition,
                };
                newSeedTransform.DOScale(1, 0.5f);
                iTween.MoveTo(newSeed, iTween.Hash("path", path, "time", time, "easeType", iTween.EaseType.easeOutSine,
                    "oncompletetarget", gameObject, "onComplete", "onCompleteAnimStarSeed",
                    "oncompleteparams", new AnimData(checkpoint, newSeed)));
            }
            else
            {
                GameObject.Find("CheckPoint " + checkpoint).GetComponent<Image>().color = Color.white;
            }
        }

        internal void createPointSeed()
        {
            if (GameSystem.graphicLevel > 0 && GameSystem.instance.scoreGainEffect)
            {
                GameObject newSeed = Instantiate(progressSeedPrefab, seedGroup);
                Transform newSeedTransform = newSeed.transform;
                newSeed.GetComponent<Image>().DOFade(0.8f, 0.1f);
                float time = UnityEngine.Random.Range(0.8f, 1.2f);
                Vector3 intermediatePosition = new Vector3(UnityEngine.Random.Range(-0.22f, 0.22f) * 2 * worldSize.x + newSeedTransform.position.x,
                    UnityEngine.Random.Range(0.2f, 0.4f) * worldSize.y + newSeedTransform.position.y,
                    UnityEngine.Random.Range(-0.5f, 0.5f) + newSeedTransform.position.z);
                Vector3[] path =
                {
                    intermediatePosition,
                    score.transform.position,
                };
                newSeedTransform.DOScale(1, 0.5f);
                iTween.MoveTo(newSeed, iTween.Hash("path", path, "time", time, "easeType", iTween.EaseType.easeOutSine,
                    "oncompletetarget", gameObject, "onComplete", "onCompleteAnimPointSeed",
                    "oncompleteparams", new AnimData(0, newSeed)));
            }
        }

        private void onCompleteAnimPointSeed(AnimData data)
        {
            // Fades the seed out over 0.5 s, then destroys it.
            data.gameObject.GetComponent<Image>().DOFade(0, 0.5f).
                OnComplete(() => { Destroy(data.gameObject); });
        }

        internal void createDiamondSeed()
        {
            if (GameSystem.graphicLevel > 0 && GameSystem.instance.scoreGainEffect)
            {
                GameObject newSeed = Instantiate(diamondSeedPrefab, seedGroup);
                Transform newSeedTransform = newSeed.transform;
                newSeed.GetComponent<Image>().DOFade(1, 0.2f);
                float time = UnityEngine.Random.Range(0.8f, 1.2f);
                Vector3 intermediatePosition = new Vector3(UnityEngine.Random.Range(-0.22f, 0.22f) * 2 * worldSize.x + newSeedTransform.position.x,
                    UnityEngine.Random.Range(0.2f, 0.4f) * worldSize.y + newSeedTransform.position.y,
                    UnityEngine.Random.Range(-0.5f, 0.5f) + newSeedTransform.position.z);
                var diamondGroupPosition = 
                    diamond.transform.Find("Icon").position;
                Vector3[] path =
                {
                    intermediatePosition,
                    diamondGroupPosition,
                };
                newSeedTransform.DOScale(0.8f, 0.5f);
                // The GameObject itself, not an AnimData, is the completion parameter.
                iTween.MoveTo(newSeed, iTween.Hash("path", path, "time", time, "easeType", iTween.EaseType.easeOutSine,
                    "oncompletetarget", gameObject, "onComplete", nameof(onCompleteAnimDiamondSeed),
                    "oncompleteparams", newSeed));
            }
        }

        internal void gettingReady()
        {
            isReadyToTap = false;
        }

        private void onCompleteAnimProgressSeed(AnimData data)
        {
            Destroy(data.gameObject, 0.3f);
            setValueToProgressBar(data.percent);
        }

        private void onCompleteAnimStarSeed(AnimData data)
        {
            Transform checkPoint = 
                checkPointProgress.transform.Find("CheckPoint").GetChild((int)data.percent-1);
            checkPoint.GetComponent<Image>().color = Color.white;
            data.gameObject.transform.DOScale(0.1f, 0.5f).OnComplete(()=>Destroy(data.gameObject));

            // Two diamonds fly from the star to the diamond icon, the second 0.3 s after the
            // first, and each shrinks and is destroyed on arrival. The diamond count text is not
            // changed here.
            for (int i = 0; i < 2; ++i)
            {
                GameObject diamondObject = Instantiate(diamondSeedPrefab, seedGroup);
                // Both variables are declared inside the loop, so each completion closure acts on
                // its own diamond.
                Transform diamondSeed = diamondObject.transform;
                diamondSeed.position = checkPoint.transform.position;
                diamondSeed.GetComponent<Image>().DOFade(1, 0.2f);
                Vector3 diamondGroupPosition = 
                    diamond.transform.Find("Icon").position;
                diamondSeed.DOScale(0.6f, 0.5f);
                diamondSeed.DOMove(diamondGroupPosition, 1f).
                    SetDelay(i * 0.3f).OnComplete(() =>
                {
                    diamondSeed.DOScale(0.1f, 0.5f).
                        OnComplete(() => Destroy(diamondObject));
                });
            }
        }

        private void onCompleteAnimDiamondSeed(GameObject seedObject)
        {
            seedObject.transform.DOScale(0.6f, 0.3f);
            seedObject.GetComponent<Image>().DOFade(0, 0.5f).
                OnComplete(() => Destroy(seedObject));
        }

        public void setValueToProgressBar(float percent)
        {
            Image sliderImage = checkPointProgress.transform.Find("Cover").GetComponent<Image>();
            float currentEndPosition = percent * checkPointProgressWidth;
            float fillAmount;
            // A fraction of exactly 0 or 1 snaps the handler and fill. Other fractions tween the
            // handler over 0.4 s, pulse its scale from 2 to 1, and pad the fill by 13 units on
            // each side. With width 400, 0.5 gives 213/426 = 0.5 and 0.1 gives 53/426 ≈ 0.124.
            if (percent == 0 || percent == 1)
            {
                fillAmount = percent;
                progressHandler.localPosition =
                    new Vector3(percent * checkPointProgressWidth, 0, 0);
            }
            else
            {
                fillAmount = (currentEndPosition + 13) / (checkPointProgressWidth + 26);
                progressHandler.DOLocalMoveX(percent * checkPointProgressWidth, 0.4f);
                progressHandler.localScale = Vector3.one * 2;
                progressHandler.DOScale(1, 1);
            }
            sliderImage.fillAmount = fillAmount;
        }

        public void setProgressStar(int checkpoint)
        {
            // Lights stars 0 to checkpoint - 1; 0 lights none.
            for (int i = 0; i < checkpoint; ++i)
            {
                Image star = checkPointProgress.transform.Find("CheckPoint").GetChild(i).GetComponent<Image>();
                star.color = Color.white;
            }
        }

        public void resetProgressStar() {
            // Greys the first three stars to 145/255 on each channel, so the CheckPoint group
            // needs at least three children.
            for (int i = 0; i < 3; ++i)
            {
                Image star = checkPointProgress.transform.Find("CheckPoint").GetChild(i).GetComponent<Image>();
                star.color = new Color(145f / 255, 145f / 255, 145f / 255);
            }
        }

        public void hideCheckpointStar() {
            Transform checkpoints = checkPointProgress.transform.Find("CheckPoint");
            for (int i = 0; i < 3; ++i)
            {
                checkpoints.GetChild(i).gameObject.SetActive(false);
            }
        }

        public void setDiamondText(int diamonds)
        {
            // The count text is the diamond group's second child. The immediate layout rebuild
            // resizes the group to the new text this frame.
            diamond.transform.GetChild(1).GetComponent<Text>().text = diamonds.ToString();
            LayoutRebuilder.ForceRebuildLayoutImmediate(diamond.GetComponent<RectTransform>());
        }

        internal void cacheEndlessScore()
        {
            startingEndlessScore = m_point;
        }

        internal void setCachedEndlessScore()
        {
            setPoint(startingEndlessScore);
        }

        internal void showIncreasedSpeed(float currentSpeedPercent)
        {
            // The speed multiplier becomes a truncated percentage: 1.257 shows "Speed + 25%".
            textIncreasedSpeed.text = "Speed + " + (int)((currentSpeedPercent-1) * 100) + "%";
            textIncreasedSpeed.gameObject.SetActive(true);
            // Seven 0.5 s yoyo loops end at alpha 0 after 3.5 s. The label is then hidden and its
            // alpha restored to 1 for the next show.
            textIncreasedSpeed.DOFade(0, 0.5f).SetLoops(7, LoopType.Yoyo).OnComplete(() =>
            {
                textIncreasedSpeed.gameObject.SetActive(false);
                textIncreasedSpeed.DOFade(1, 0);
            });
        }

        internal void hideSongProgressBar()
        {
            checkPointProgress.GetComponent<CanvasGroup>().DOFade(0, 1);
        }

        internal void showSongProgressBar()
        {
            checkPointProgress.GetComponent<CanvasGroup>().alpha = 1;
        }

        internal void setSeedColor(Color color)
        {
            // The seed image starts fully transparent, so only its coloured trail shows until a
            // DOFade raises the alpha.
            progressSeedPrefab.GetComponent<Image>().color = Utils.setAlpha(color, 0);
            TrailRenderer trailRenderer = progressSeedPrefab.GetComponent<TrailRenderer>();
            trailRenderer.startColor = color;
            trailRenderer.endColor = color;
        }

        /// <summary>
        /// Carries a seed and its target value, a progress fraction or a checkpoint number, into
        /// the iTween completion callbacks.
        /// </summary>
        private class AnimData
        {
            internal float percent;
            internal GameObject gameObject;

            internal AnimData(float percent, GameObject gameObject)
            {
                this.percent = percent;
                this.gameObject = gameObject;
            }
        }
    }
}
