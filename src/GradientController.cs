/*
 * Builds one gradient sky object that survives scene loads, with two colored image layers and,
 * when the player's starlight setting is on, two glow emitters under it. Callers create it once
 * through createGradientBackground, then reach it through instance to fade the layers back to
 * outGameColors or to add and remove the emitters.
 */
using DG.Tweening;
using QuaroNor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The gradient sky behind every scene, kept across scene loads, with its starlights and meteor
/// shower when the player has them on.
/// </summary>
public class GradientController : MonoBehaviour
{
    public static GradientController instance;

    public static readonly SkyBackground outGameColors = new SkyBackground(new Color(0.05f, 0.1f, 0.3f), new Color(0.1f, 0.45f, 0.6f));

    public Image top;
    public Image bottom;
    private GameObject starlights;
    private GameObject meteorShower;

    public static void createGradientBackground()
    {
        // A second call keeps the existing sky, so layers and emitters are never doubled.
        if (instance != null)
        {
            return;
        }
        GameObject go = new GameObject("GradientBackground");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<GradientController>();
        instance.top = createLayer(go.transform, "Top", outGameColors.top);
        instance.bottom = createLayer(go.transform, "Bottom", outGameColors.bottom);
        // The setting defaults to 1, so a player who never changed it gets both emitters.
        if (PlayerPrefs.GetInt("bg_starlight", 1) == 1)
        {
            instance.createStarlights();
            instance.createMeteorShower();
        }
    }

    private static Image createLayer(Transform parent, string name, Color color)
    {
        GameObject layer = new GameObject(name);
        layer.transform.SetParent(parent, false);
        Image image = layer.AddComponent<Image>();
        image.color = color;
        return image;
    }

    /// <summary>
    /// Both layers tween at once over duration seconds from whatever color they show now.
    /// </summary>
    public void switchToColorOutGame(float duration)
    {
        top.DOColor(outGameColors.top, duration);
        bottom.DOColor(outGameColors.bottom, duration);
    }

    public void createStarlights()
    {
        if (starlights == null)
        {
            starlights = createEmitter("Starlights", Color.white, new Color(1, 0.9f, 0.6f));
        }
    }

    public void createMeteorShower()
    {
        if (meteorShower == null)
        {
            meteorShower = createEmitter("MeteorShower", new Color(0.6f, 0.8f, 1), Color.white);
        }
    }

    public void destroyStarLights()
    {
        // Clearing the field lets createStarlights build a fresh emitter later.
        Destroy(starlights);
        starlights = null;
    }

    public void destroyMeteorShower()
    {
        Destroy(meteorShower);
        meteorShower = null;
    }

    /// <summary>
    /// Each emitter sits under the sky's object, so it lasts across scenes with it; its tint is the
    /// midpoint of the two colors, e.g. white and (1, 0.9, 0.6) give (1, 0.95, 0.8).
    /// </summary>
    private GameObject createEmitter(string name, Color color1, Color color2)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(transform, false);
        Image image = go.AddComponent<Image>();
        image.sprite = Resources.Load<Sprite>("LightEmit");
        image.color = Color.Lerp(color1, color2, 0.5f);
        return go;
    }
}
