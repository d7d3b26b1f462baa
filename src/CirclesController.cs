/*
 * Plays a staggered circle animation. StartShow enables the circles one after another, scales each
 * up and pushes it forward, and waits until all have arrived. It then moves them further and fades
 * them out before starting PicsEffectMgr.me.OnShow. StopShow cancels a run and hides every circle.
 * isShowing blocks a second StartShow until StopShow clears it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CirclesController : MonoBehaviour {
    public Transform[] circles;

    private bool isShowing;
    public bool getShowState
    {
        get { return isShowing; }
    }

    Vector3 m_spawnPos;

    public void StartShow(Vector3 spawnPos) {
        if (circles == null || isShowing) return;
        m_spawnPos = spawnPos;
        isShowing = true;
        StartCoroutine(DelayEnable());
    }

    IEnumerator DelayEnable(){
        // Counts the circles whose forward move has finished; the tween callbacks add to it.
        countNum = 0;
        for (int i = 0; i < circles.Length; i++)
        {
            Transform trans = circles[i];

            trans.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);

            trans.localPosition = Vector3.zero;
            trans.gameObject.SetActive(true);

            // The local position was just zeroed, so every circle's target is (0, 0, -120).
            m_spawnPos = trans.localPosition;
            m_spawnPos.z = -120f;
            trans.DOScale(new Vector3(1, 1, 1), 0.67f).OnComplete(()=> {
                trans.DOLocalMove(m_spawnPos, 0.83f).OnComplete(()=> {
                    countNum += 1;
                });
            });
            // Circles start 0.17 s apart, and each takes 0.67 + 0.83 = 1.5 s to arrive; with 4
            // circles, the last arrives 0.51 + 1.5 = 2.01 s after the start.
            yield return new WaitForSeconds(0.17f);
        }
        // Waits until every circle's move callback has counted in.
        while (countNum != circles.Length) {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.2f);
        for (int i = 0; i < circles.Length; i++){
            Transform t = circles[i];
            m_spawnPos = t.localPosition;
            m_spawnPos.z = -483f;
            t.DOLocalMove(m_spawnPos, 1);
            t.GetComponent<SpriteRenderer>().DOFade(0, 1);
        }

        yield return new WaitForSeconds(0.2f);
        // Started on this component, so StopShow's StopAllCoroutines also ends OnShow.
        StartCoroutine(PicsEffectMgr.me.OnShow());
    }

    public void StopShow() {
        if (isShowing)
        {
            // The circles' running tweens are killed too, so their callbacks can't count into the
            // next show.
            StopAllCoroutines();
        }
        // Cleared even when nothing was showing, so StopShow can always hide the circles.
        isShowing = false;

        for (int i = 0; i < circles.Length; i++)
        {
            DOTween.Kill(circles[i]);
            circles[i].gameObject.SetActive(false);
        }
    }

    int countNum;

}
