/*
 * Runs a settings panel that loads saved preferences into sliders, toggles and a dropdown, then
 * saves each change back to PlayerPrefs through its UI event handlers. Each handler also pushes
 * the new value to the live object that uses it (GameManager, Player, GameSystem.instance or
 * GradientController.instance) when that object exists, so the panel works both over a running
 * game and on its own. Start fades the panel in, restores the values, and only then looks up
 * GameManager and Player. Closing fades the panel out, unloads its scene, has GameManager rebuild
 * its platforms and saves the preferences.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using QuaroNor.UI;
using QuaroNor;

public class ExpansionSettings : MonoBehaviour {

	/// <summary>
	/// Panel animated by the zoom-and-fade effects on open and close; closing unloads the scene
	/// only after its fade-out finishes.
	/// </summary>
	public Transform root;

	public Text textHeadLength;
	public Text textTailLength;
	public Text textDecrementPerPlatformHead;
	public Text textDecrementPerSecondHead;
	public Text textDecrementPerPlatformTail;
	public Text textDecrementPerSecondTail;
	public Text textBasicLength;
	public Text textSpeedOnJump;
	public Text textDeltaTime;
    public Text textBallSize;
    

	/// <summary>
	/// Overlay objects switched on to cover the decrement option that is not in use;
	/// onToggleExpansionDecrement keeps each head or tail pair in opposite states.
	/// </summary>
	public GameObject disablingDecrementByPlatformHead;
	public GameObject disablingDecrementByTimeHead;
	public GameObject disablingDecrementByPlatformTail;
	public GameObject disablingDecrementByTimeTail;
	

	public Slider sliderHeadLength;
	public Slider sliderTailLength;
	public Slider sliderDerementPerPlatformHead;
	public Slider sliderDecrementPerSecondHead;
	public Slider sliderDerementPerPlatformTail;
	public Slider sliderDecrementPerSecondTail;
	public Slider sliderBasicLength;
	public Slider sliderSpeedOnJump;
    public Slider sliderDeltaTime;
    public Slider sliderBallSize;

	/// <summary>
	/// Head and tail each have a by-platform and a by-time toggle, but onToggleExpansionDecrement
	/// reads only the by-platform ones to decide which mode is chosen.
	/// </summary>
	public Toggle toggleDecrementByPlatformHead;
	public Toggle toggleDecrementByTimeHead;
	public Toggle toggleDecrementByPlatformTail;
	public Toggle toggleDecrementByTimeTail;
	
	[Space(10)]
	public Toggle togglePerfectPointAnim;
	public Toggle toggleBgLine;
	public Toggle toggleScoreGainEffect;
	public Toggle toggleJumpEffect;
	public Toggle toggleBallTrail;
    public Toggle toggleMeteorCube;
    public Toggle toggleBgStarlight;
    public Dropdown dropdownDeltaTime;

    /// <summary>
    /// Both references stay null when the scene has no such object; every handler checks before
    /// using them and still saves the preference.
    /// </summary>
    GameManager gameManager;
	Player player;

	/// <summary>
	/// Order matters: stored values are pushed into the widgets and handlers before gameManager and
	/// player are looked up, so that first pass only updates prefs and labels.
	/// </summary>
	void Start () {
		fadeIn ();
		setupInitialValue ();

		gameManager = FindObjectOfType<GameManager> ();
		player = FindObjectOfType<Player> ();

	}

	/// <summary>
	/// Missing keys fall back to defaults: lengths of 1, every visual toggle on (1 means on) and
	/// dropdown index 0. Only head and tail length are reapplied afterwards; decrement, jump speed,
	/// basic length and ball size are not read here.
	/// </summary>
	void setupInitialValue () {
		float initHeadLength = PlayerPrefs.GetFloat ("headLength", 1);
		float initTailLength = PlayerPrefs.GetFloat ("tailLength", 1);

		sliderHeadLength.value = initHeadLength;
		sliderTailLength.value = initTailLength;
		togglePerfectPointAnim.isOn = PlayerPrefs.GetInt ("perfect_point_anim", 1) == 1;
		toggleBgLine.isOn = PlayerPrefs.GetInt ("ingame_bg_line", 1) == 1;
		toggleScoreGainEffect.isOn = PlayerPrefs.GetInt ("score_gain_effect", 1) == 1;
		toggleJumpEffect.isOn = PlayerPrefs.GetInt ("jump_effect", 1) == 1;
		toggleBallTrail.isOn = PlayerPrefs.GetInt ("ingame_ball_trail", 1) == 1;
        toggleMeteorCube.isOn = PlayerPrefs.GetInt ("ingame_meteor_cube", 1) == 1;
        toggleBgStarlight.isOn = PlayerPrefs.GetInt ("bg_starlight", 1) == 1;
        // The dropdown stores its option index, not a time value.
        dropdownDeltaTime.value = PlayerPrefs.GetInt ("moving_delta_time", 0);

        applyInitValue ();
	}

	void applyInitValue () {
		onHeadLengthChanged (sliderHeadLength);
		onTailLengthChanged (sliderTailLength);
	}

	void fadeIn () {
		TransformEffect.zoomAndFadeIn (root);
	}

	/// <summary>
	/// Each visual toggle handler follows the same pattern: store 1 for on and 0 for off, then copy
	/// the state to the running GameSystem if one exists.
	/// </summary>
	public void onTogglePerfectPointAnim (Toggle toggle) {
		PlayerPrefs.SetInt ("perfect_point_anim", toggle.isOn ? 1 : 0);
		if (GameSystem.instance != null) {
			GameSystem.instance.perfectPointAnim = toggle.isOn;
		}
	}
	public void onToggleBgLine (Toggle toggle) {
		PlayerPrefs.SetInt ("ingame_bg_line", toggle.isOn ? 1 : 0);
		if (GameSystem.instance != null) {
			GameSystem.instance.bgLine = toggle.isOn;
		}
	}

	public void onToggleScoreGainEffect (Toggle toggle) {
		PlayerPrefs.SetInt ("score_gain_effect", toggle.isOn ? 1 : 0);
		if (GameSystem.instance != null) {
			GameSystem.instance.scoreGainEffect = toggle.isOn;
		}
	}

	public void onToggleJumpEffect (Toggle toggle) {
		PlayerPrefs.SetInt ("jump_effect", toggle.isOn ? 1 : 0);
		if (GameSystem.instance != null) {
			GameSystem.instance.jumpEffect = toggle.isOn;
		}
	}

	public void onToggleBallTrail (Toggle toggle) {
		PlayerPrefs.SetInt ("ingame_ball_trail", toggle.isOn ? 1 : 0);
		if (GameSystem.instance != null) {
			GameSystem.instance.ballTrail = toggle.isOn;
		}
	}
	public void onToggleMeteorCube (Toggle toggle) {
		PlayerPrefs.SetInt ("ingame_meteor_cube", toggle.isOn ? 1 : 0);
    }

    /// <summary>
    /// Turning on creates both the starlights and the meteor shower, and turning off destroys both;
    /// when GradientController has no instance only the preference is saved.
    /// </summary>
    public void onToggleBgStarlight (Toggle toggle) {
		PlayerPrefs.SetInt ("bg_starlight", toggle.isOn ? 1 : 0);
        if (GradientController.instance != null) {
            if (toggle.isOn) {
                GradientController.instance.createStarlights ();
                GradientController.instance.createMeteorShower ();
            }
            else {
                GradientController.instance.destroyStarLights ();
                GradientController.instance.destroyMeteorShower ();
            }
        }
    }

    /// <summary>
    /// Reads the index from dropdownDeltaTime itself, so whatever calls it, the saved and applied
    /// value is the dropdown's current one.
    /// </summary>
    public void onDeltaTimeChanged () {
        int deltaTime = dropdownDeltaTime.value;
        PlayerPrefs.SetInt ("moving_delta_time", deltaTime);
        if (GameSystem.instance != null) {
            print ("game system delta time = " + deltaTime);
            GameSystem.instance.deltaTime = deltaTime;
        }
    }

	/// <summary>
	/// Sets both the base and the current head length so the change takes effect at once; the label
	/// shows one decimal, e.g. a slider value of 2 becomes 2.0.
	/// </summary>
	public void onHeadLengthChanged (Slider slider) {
		if (gameManager != null) {
			gameManager.headLength = slider.value;
			gameManager.currentHeadLength = slider.value;
		}
		PlayerPrefs.SetFloat ("headLength", slider.value);
		textHeadLength.text = slider.value.ToString ("0.0");
	}

	public void onTailLengthChanged (Slider slider) {
		if (gameManager != null) {
			gameManager.tailLength = slider.value;
			gameManager.currentTailLength = slider.value;
		}
		PlayerPrefs.SetFloat ("tailLength", slider.value);
		textTailLength.text = slider.value.ToString ("0.0");
	}

	/// <summary>
	/// The four decrement handlers share one shape: update gameManager if present, save under a key
	/// named after the field, and show three decimals, e.g. 0.05 as 0.050.
	/// </summary>
	public void onDecrementPerPlatformHeadChanged (Slider slider) {
		if (gameManager != null) {
			gameManager.decrementPerPlatformHead = slider.value;
		}
		PlayerPrefs.SetFloat ("decrementPerPlatformHead", slider.value);
		textDecrementPerPlatformHead.text = slider.value.ToString ("0.000");
	}

	public void onDecrementPerSecondHeadChanged (Slider slider) {
		if (gameManager != null) {
			gameManager.decrementPerSecondHead = slider.value;
		}
		PlayerPrefs.SetFloat ("decrementPerSecondHead", slider.value);
		textDecrementPerSecondHead.text = slider.value.ToString ("0.000");
	}

	public void onDecrementPerPlatformTailChanged (Slider slider) {
		if (gameManager != null) {
			gameManager.decrementPerPlatformTail = slider.value;
		}
		PlayerPrefs.SetFloat ("decrementPerPlatformTail", slider.value);
		textDecrementPerPlatformTail.text = slider.value.ToString ("0.000");
	}

	public void onDecrementPerSecondTailChanged (Slider slider) {
		if (gameManager != null) {
			gameManager.decrementPerSecondTail = slider.value;
		}
		PlayerPrefs.SetFloat ("decrementPerSecondTail", slider.value);
		textDecrementPerSecondTail.text = slider.value.ToString ("0.000");
	}

	/// <summary>
	/// The slider value is passed to the player unchanged and shown as a percentage in its default
	/// number format.
	/// </summary>
	public void onJumpSpeedChanged (Slider slider) {
		if (player != null) {
			player.setAdditionalSpeedOnJump (slider.value);
		}
		PlayerPrefs.SetFloat ("speedOnJump", slider.value);
		textSpeedOnJump.text = slider.value.ToString () + "%";
	}

	/// <summary>
	/// Head and tail are both re-evaluated on every call, whichever toggle changed. The chosen
	/// option's toggle is made non-interactable so it cannot be switched off directly, the other is
	/// enabled, and the overlays are swapped to match; gameManager receives the same choice as a
	/// bool.
	/// </summary>
	public void onToggleExpansionDecrement () {
		print ("toggleDecrementByPlatformHead.isOn = " + toggleDecrementByPlatformHead.isOn);
		if (toggleDecrementByPlatformHead.isOn) {
			toggleDecrementByPlatformHead.interactable = false;
			toggleDecrementByTimeHead.interactable = true;
			disablingDecrementByPlatformHead.SetActive (false);
			disablingDecrementByTimeHead.SetActive (true);
			if (gameManager != null) {
				gameManager.headExpansionDecreaseByPlatform = true;
			}
			PlayerPrefs.SetInt ("headExpansionDecreaseByPlatform", 0);
		} else {
			toggleDecrementByPlatformHead.interactable = true;
			toggleDecrementByTimeHead.interactable = false;
			disablingDecrementByPlatformHead.SetActive (true);
			disablingDecrementByTimeHead.SetActive (false);
			if (gameManager != null) {
				gameManager.headExpansionDecreaseByPlatform = false;
			}
			PlayerPrefs.SetInt ("headExpansionDecreaseByPlatform", 1);
		}

		print ("toggleDecrementByPlatformTail.isOn = " + toggleDecrementByPlatformTail.isOn);
		if (toggleDecrementByPlatformTail.isOn) {
			toggleDecrementByPlatformTail.interactable = false;
			toggleDecrementByTimeTail.interactable = true;
			disablingDecrementByPlatformTail.SetActive (false);
			disablingDecrementByTimeTail.SetActive (true);
			if (gameManager != null) {
				gameManager.tailExpansionDecreaseByPlatform = true;
			}
			PlayerPrefs.SetInt ("tailExpansionDecreaseByPlatform", 0);
		} else {
			toggleDecrementByPlatformTail.interactable = true;
			toggleDecrementByTimeTail.interactable = false;
			disablingDecrementByPlatformTail.SetActive (true);
			disablingDecrementByTimeTail.SetActive (false);
			if (gameManager != null) {
				gameManager.tailExpansionDecreaseByPlatform = false;
			}
			PlayerPrefs.SetInt ("tailExpansionDecreaseByPlatform", 1);
		}
	}

	public void onToggleTestMode (Toggle toggleTestMode) {
		if (toggleTestMode.isOn) {
			PlayerPrefs.SetInt ("testMode", 0);
		} else {
			PlayerPrefs.SetInt ("testMode", 1);
		}
	}

	/// <summary>
	/// Shown with two decimals, unlike the head and tail lengths.
	/// </summary>
	public void onBasicLengthChanged (Slider slider) {
		if (gameManager != null) {
			gameManager.basicLength = slider.value;
		}
		PlayerPrefs.SetFloat ("basicLength", slider.value);
		textBasicLength.text = slider.value.ToString ("0.00");
	}

	/// <summary>
	/// The slider holds a percentage added to a scale of 1: a value of 20 calls
	/// changeBallSize(1.2), stores 20 and shows 20%. The saved value is truncated to an int, so
	/// 20.7 is stored as 20.
	/// </summary>
	public void onBallSizeChanged (Slider slider) {
		if (player != null) {
			player.changeBallSize (1 + slider.value/100f);
		}
		PlayerPrefs.SetInt ("ballSize", (int) slider.value);
		textBallSize.text = slider.value.ToString () + "%";
	}

	/// <summary>
	/// Everything else waits for the fade-out to complete, so the panel stays visible while it
	/// animates; platforms are repositioned and rendered again after the unload, and Save writes to
	/// disk every preference set while the panel was open.
	/// </summary>
	public void onClickButtonClose () {
		TransformEffect.zoomAndFadeOut (root).OnComplete (delegate() {
			SceneManager.UnloadSceneAsync ("TwistTheBall-PlatformJumper/Scene/ExpansionSettings");
			if (gameManager != null) {
				gameManager.updatePlatformPosY ();
				gameManager.startRenderPlatforms ();
			}
			PlayerPrefs.Save();
		});
	}
}
