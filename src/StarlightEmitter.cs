/*
 * Spawns decorative particles under this object. Each second it schedules rateOverTime seeds at
 * random delays within that second. Each seed gets a random tint, alpha, size and rotation, drifts
 * sideways, then shrinks and is destroyed.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StarlightEmitter : MonoBehaviour
{
    public GameObject prefab;

    public Color color1;
    public Color color2;

    // the number of items created every second
    public int rateOverTime = 10;

    private void OnEnable()
    {
        StartCoroutine(doEmit());
    }
    
    private void OnDisable()
    {
        // Stops the emit loop and any seeds still waiting; seeds already spawned keep their
        // tweens.
        StopAllCoroutines();
    }

    private IEnumerator doEmit()
    {
        while (true)
        {
            for (int i = 0; i < rateOverTime; i++)
            {
                StartCoroutine(createSeed());
            }

            yield return new WaitForSeconds(1);
        }
    }

    private IEnumerator createSeed()
    {
        yield return new WaitForSeconds(Random.Range(0f, 1f));
        GameObject seed = Instantiate(this.prefab, transform, true);
        Image image = seed.GetComponentInChildren<Image>();

        Color color = Color.Lerp(color1, color2, Random.Range(0f, 1f));
        color.a = Random.Range(0.3f, 1f);
        image.color = color;

        image.transform.localScale = Vector3.one * Random.Range(0.2f, 1f);
        seed.transform.eulerAngles = Vector3.forward * Random.Range(-180f, 180f);

        // A seed drifts for 4–6 s. Its 1 s shrink starts 0.2–1 s before the drift ends, so
        // destruction comes 0–0.8 s after the drift. E.g. time 5 and offset 0.5: the shrink runs
        // from 4.5 to 5.5.
        float time = Random.Range(4f, 6f);
        // The int overload of Random.Range excludes its maximum, so the target x is 80–119.
        image.transform.DOLocalMoveX(Random.Range(80, 120), time).SetEase(Ease.Linear);
        image.transform.DOScale(0.01f, 1).SetDelay(time - Random.Range(0.2f ,1f)).OnComplete(() =>
        {
            Destroy(seed);
        });
    }
}
