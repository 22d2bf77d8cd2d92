/*
 * Shows one gift box tier with its name, sprite, description, diamond range and the balls it can
 * contain. setData selects the tier; back press or the back button plays the disappear animation,
 * then shows ChallengeScene again and unloads this scene.
 */
using System.Collections.Generic;
using DG.Tweening;
using Lean.Localization;
using QuaroNor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GiftBoxDetailScene : MonoBehaviour, BackPressListener
{
    public Text title;
    public Text diamondReward;
    public Text boxDescription;
    public Image box;
    public Transform listBalls;
    public Sprite boxPlatinum;
    public Sprite boxGolden;
    public Sprite boxSilver;
    public StartupAnimController startupAnimController;
    public GameObject ballPrefab;

    /// <summary>
    /// Tier indices into boxNames; tier n contains balls of class n + 1.
    /// </summary>
    public const int CLASS_PLATINUM = 0;
    public const int CLASS_GOLDEN = 1;
    public const int CLASS_SILVER = 2;

    static string[] boxNames = {"PLATINUM BOX", "GOLDEN BOX", "SILVER BOX"};

    void Start()
    {
        startAppearanceEffect();
    }

    void Update()
    {
        
    }

    public bool onBackPress()
    {
        onClickButtonBack();
        // Returns true because the back press has been handled here.
        return true;
    }

    public void onClickButtonBack() {
        startDisappearanceEffect(delegate {
            FindObjectOfType<ChallengeScene>().startAppearanceEffect();
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/GiftBoxDetailScene");
        });
    }

    void startAppearanceEffect() {
        startupAnimController.doAppear(null);
    }

    void startDisappearanceEffect(TweenCallback onComplete) {
        startupAnimController.doDisappear(onComplete);
    }

    void OnEnable() {
        BackPressHandler.addListener(this);
    }

    void OnDisable() {
        BackPressHandler.removeListener(this);
    }

    public void setData(int boxClass) {
        // An unknown tier leaves the scene unchanged.
        if (boxClass != CLASS_PLATINUM && boxClass != CLASS_GOLDEN && boxClass != CLASS_SILVER) {
            return;
        }

        string boxName = boxNames[boxClass];
        title.text = boxName;

        // Platinum values are the defaults; the branches below override them for golden (200 to
        // 300) and silver (100 to 150).
        box.sprite = boxPlatinum;
        string descTerm = "platinum_box_description";
        int minDiamond = 350;
        int maxDiamond = 500;
        if (boxClass == CLASS_GOLDEN) {
            minDiamond = 200;
            maxDiamond = 300;

            box.sprite = boxGolden;
            descTerm = "golden_box_description";
            boxDescription.text = LeanLocalization.GetTranslationText("golden_box_description");
        } else if (boxClass == CLASS_SILVER) {
            minDiamond = 100;
            maxDiamond = 150;

            box.sprite = boxSilver;
            descTerm = "silver_box_description";
        }

        boxDescription.text = LeanLocalization.GetTranslationText(descTerm);

        diamondReward.text = minDiamond + " - " + maxDiamond;

        List<BallData> allBalls = BallHelper.getListBallData();
        // Adds a preview for each ball of the matching class; items are appended each call, so
        // calling setData again adds duplicates.
        foreach (BallData ball in allBalls) {
            if (ball.ballClass == boxClass + 1) {
                GameObject ballItem = Instantiate(ballPrefab, listBalls);
                ballItem.GetComponent<Image>().sprite = Resources.Load<Sprite>("balls/preview/" + ball.iconName);
                // Activated explicitly, so the clone shows even if ballPrefab is an inactive
                // template.
                ballItem.SetActive(true);
            }
        }
    }
}
