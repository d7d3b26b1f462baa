/*
 * Shows one bubble, spawned on side spawType (1 or -1) and mirrored horizontally when the side is
 * -1. It scales in while its text types out. Nine seconds after typing ends it fades over one
 * second and then reports back to the manager, which destroys it. The manager calls
 * TweenScaleAndPos as newer bubbles arrive on the same side, which shrinks this bubble and moves
 * it aside.
 */
using LordeTra.Command;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BubbleItem : MonoBehaviour
{
    public TypewriterEffect typewriter;
    public Image bg;

    RectTransform m_RectTransform;
    public RectTransform rectTransform
    {
        get
        {
            if (m_RectTransform == null)
            {
                m_RectTransform = transform as RectTransform;
            }
            return m_RectTransform;
        }
    }

    [HideInInspector]
    public bool finishType;
    [HideInInspector]
    public bool finishScale;
    [HideInInspector]
    public int spawType;
    private int tweenTimes;
    private System.Action<BubbleItem> alphaCallBack;
    public Text user;
    public Text time;
    Vector2 spawnPos;
    public void OnSpawn(Sprite sprite,PadSayHelloMsg msg,int _spawType, Action<BubbleItem,PadSayHelloMsg> cal = null ,Action<BubbleItem> _alphaCal = null)
    {
        spawType = _spawType;
        // With spawType -1, x scale -1 mirrors the bubble. The text and user label get the same
        // scale, so their world x scale is -1 × -1 = 1 and they read normally.
        Vector3 scale = new Vector3(spawType,1,1);
        alphaCallBack = _alphaCal;
        user.text = msg.user +" // "+msg.time;
        finishType = false;
        finishScale = false;
        bg.sprite = sprite;
        bg.color = new Color(1, 1, 1, EnvConfigMgr.me.bubbleAlpha);
        typewriter.transform.localScale = scale;
        user.transform.localScale = scale;

        spawnPos = rectTransform.anchoredPosition;
        if (spawType < 0)
        {
            // On the mirrored side the user label is anchored to the parent's top-right corner
            // with its pivot at the left, and made 30 narrower than the bubble.
            var rectT = user.transform as RectTransform;
            rectT.anchorMin = Vector2.one;
            rectT.anchorMax = Vector2.one;
            rectT.pivot = new Vector2(0, 0.5f);
            rectT.anchoredPosition = new Vector2(-30, 21);
            rectT.sizeDelta = new Vector2(rectTransform.sizeDelta.x-30, 42);
        }

        //缩放
        rectTransform.DOScale(scale, BrainStormMgr.me.bubbleTweenTime).SetEase(Ease.OutBack).OnComplete(() => {
            finishScale = true;
            if (cal != null)
            {
                cal(this,msg);
            }
        });
        // Typing starts right away, while the scale tween is still running.
        typewriter.StartEffect(msg.text, OnFinishType);
    }

    void OnFinishType()
    {
        finishType = true;
        StartCoroutine(DelayCrossAlpha());
    }

    IEnumerator DelayCrossAlpha()
    {
        // CrossFadeAlpha(0, 1, true) fades each graphic to transparent over one second, ignoring
        // time scale. The next wait lets the fade finish before the callback runs.
        yield return new WaitForSeconds(9);

        bg.CrossFadeAlpha(0, 1, true);
        typewriter.getText.CrossFadeAlpha(0, 1, true);
        user.CrossFadeAlpha(0, 1, true);
        yield return new WaitForSeconds(1);
        if (alphaCallBack != null)
        {
            alphaCallBack(this);
        }
    }

    public void TweenScaleAndPos(float offset = 0)
    {
        // Only the first two pushes have any effect. The first moves the bubble x by -(offset +
        // 30) × spawType and y by +160 and stores the result, and it shrinks the bubble to 0.8.
        // For example, offset 300 with spawType 1 moves it x -330 and y +160.
        tweenTimes++;
        if (tweenTimes == 1)
        {
            spawnPos = spawnPos- new Vector2((offset + 30) * spawType, -160);
            rectTransform.DOAnchorPos(spawnPos, BrainStormMgr.me.bubbleTweenTime).SetEase(Ease.OutBack);
            Vector3 tScale = new Vector3(spawType*0.8f, 0.8f, 0.8f);
            rectTransform.DOScale(tScale, BrainStormMgr.me.bubbleTweenTime).SetEase(Ease.OutBack);
        }
        else if (tweenTimes == 2)
        {
            // The second push moves the same amount again from the stored position and shrinks the
            // bubble to 0.6, without storing the new position. Any later call does nothing.
            Vector2 posFinal = spawnPos - new Vector2((offset + 30) * spawType, -160);
            rectTransform.DOAnchorPos(posFinal, BrainStormMgr.me.bubbleTweenTime).SetEase(Ease.OutBack);
            Vector3 tScale = new Vector3(spawType * 0.6f, 0.6f, 0.6f);
            rectTransform.DOScale(tScale, BrainStormMgr.me.bubbleTweenTime).SetEase(Ease.OutBack);
        }
    }
    public void UpdateByMgr()
    {

        typewriter.UpdateTypeEffect();
    }
}
