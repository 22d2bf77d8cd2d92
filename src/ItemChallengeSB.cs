/*
 * Drives a challenge entry's notification badge and a looping background particle effect. Start
 * shows the badge if the challenge has ended or the user has no positive score, and a
 * ChallengeEndingEvent of type Ended turns it on later. While enabled, showEffect spawns drifting
 * seeds that cross bgEffect and destroy themselves.
 */
using System.Collections;
using DG.Tweening;
using QuaroNor;
using TapBattle;
using UnityEngine;
using UnityEngine.UI;

public class ItemChallengeSB : MonoBehaviour, EventListener<ChallengeEndingEvent>
{

	public GameObject imageNotification;
    public RectTransform textRemainingGroup;
    public RectTransform bgEffect;

    void Start () {
        long remainSec = ChallengeHelper.getRemainingTimeSeconds();
        bool isJoined = false;
        if (ChallengeScene.challengeData != null) {
            // Counts the user as joined only with a record whose score1 is positive.
            if (ChallengeScene.challengeData.myRecord != null && ChallengeScene.challengeData.myRecord.score1 > 0) {
                isJoined = true;
            }
        }
        imageNotification.SetActive(remainSec <= 0 || !isJoined);
        LayoutRebuilder.ForceRebuildLayoutImmediate(textRemainingGroup);
    }

    void OnEnable()
    {
        EventRegister.StartEventListener<ChallengeEndingEvent>(this);
        // Started in OnEnable, so the effect restarts each time the object is re-enabled; Unity
        // stops it on disable.
        StartCoroutine(showEffect());
    }
    void OnDisable()
    {
        EventRegister.StopEventListener<ChallengeEndingEvent>(this);
    }

    public void OnEvent(ChallengeEndingEvent newEvent)
    {
        if (newEvent.eventType == ChallengeEndingEventType.Ended) {
            imageNotification.SetActive(true);
        }
    }

    IEnumerator showEffect()
    {
        // Every 2 seconds it starts three seeds, each after its own random 0 to 2 second delay, so
        // the spawns are spread out.
        int rateOverTime = 3;
        WaitForSeconds delay = new WaitForSeconds(2);
        GameObject seedPrefab = Resources.Load("NewSongGlowSeed") as GameObject;
        while (true) {
            for (int i = 0; i < rateOverTime; i++) {
                StartCoroutine(createSeed(seedPrefab.transform));
            }
            yield return delay;
        }
    }

    IEnumerator createSeed(Transform prefab) {
        yield return new WaitForSeconds(Random.Range(0, 2f));
        Transform seed = Instantiate(prefab, bgEffect.transform);
        seed.localScale = Vector3.one * Random.Range(0.6f, 1f);
        seed.eulerAngles = Vector3.forward * Random.Range(-180f, 180f);
        seed.GetComponent<AutoRotate>().rotateVector = Vector3.forward * Random.Range(-40f, 40f);
        float time = Random.Range(8, 14f);
        Vector2 pos = Vector2.zero;
        // Starts at the left edge, with y within 45% of the height above or below the centre.
        pos.x = - bgEffect.sizeDelta.x/2;
        pos.y = Random.Range(-0.45f, 0.45f) * bgEffect.sizeDelta.y;
        seed.localPosition = pos;
        // Moves right by 0.9 to 1.05 widths from the start, over 8 to 14 seconds.
        seed.DOLocalMoveX(Random.Range(0.9f, 1.05f) * bgEffect.sizeDelta.x, time).SetRelative().SetEase(Ease.OutQuad);
        // The fade starts 2.1 s before the move ends and lasts 2 s; with time 10 it starts at 7.9
        // s and destroys the seed at 9.9 s.
        seed.GetComponent<Image>().DOFade(0, 2).SetDelay(time-2.1f).OnComplete(()=>Destroy(seed.gameObject));
       
    }
}
