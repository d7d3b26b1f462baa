/*
 * Represents one entry in the message list. On spawn it fills in the header, tints the background
 * and scales in, and about 0.2 s later it starts typing the text. finishScale and finishType
 * record when each part has finished. The callback given to OnSpawn runs when scaling ends, and
 * the manager advances the typewriter through UpdateByMgr for as long as finishType is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LordeTra.Command;
using DG.Tweening;

public class BrainItem : MonoBehaviour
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
    public Text user;
    public Text time;
    System.Action<BrainItem> cal;
    public int msgId;
    public void OnSpawn(Sprite sprite, PadSayHelloMsg msg,Action<BrainItem> _cal = null)
    {
        cal = _cal;
        user.text = msg.user +"  " + msg.time;
        finishType = false;
        finishScale = false;
        bg.sprite = sprite;
        // Background alpha comes from the environment config.
        bg.color = new Color(1,1, 1, EnvConfigMgr.me.bubbleAlpha);
        msgId = msg.id;
        //缩放
        rectTransform.DOScale(Vector3.one, BrainStormMgr.me.leftTweenTime).SetEase(Ease.OutBack).OnComplete(() => {
            finishScale = true;
            if(cal != null)
            {
                cal(this);
            }
        });

        StartCoroutine(DelayFinishScale(msg.text,cal));
    }

    public void EditMsg(PadSayHelloMsg msg)
    {
        finishType = false;
        user.text = msg.user + "  " + msg.time;
        // Clearing finishType and restarting the typewriter with the new text makes the manager
        // resume calling UpdateByMgr on this item.
        typewriter.OnEditMsg(msg.text,OnFinishType);
    }

    IEnumerator DelayFinishScale(string text,Action<BrainItem> cal)
    {
        yield return new WaitForSeconds(0.2f);
        typewriter.StartEffect(text, OnFinishType);
    }

    void OnFinishType()
    {
        finishType = true;
    }

    public void UpdateByMgr()
    {

        typewriter.UpdateTypeEffect();
    }
}
