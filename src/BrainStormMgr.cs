/*
 * Shows incoming messages in two places. An "add" first appears as a bubble near the computer area
 * and, once the bubble has scaled in, is copied into a scrolling list; "delete" and "edit" act on
 * list entries by id. Only one bubble and one list entry spawn at a time: curBubbleItem and
 * curBrainItem mark the item still scaling, other messages wait in queues, and the scale-complete
 * callbacks dequeue the next. List shifts are animated by parenting the older entries to a helper
 * rect, tweening the helper, and moving the entries back into the scroll content.
 */
using DG.Tweening;
using LordeTra.Command;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class BrainStormMgr : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and null before that. BrainItem and BubbleItem read their tween times through
    /// this instance.
    /// </summary>
    private static BrainStormMgr m_Me;

    public static BrainStormMgr me
    {
        get
        {
            return m_Me;
        }
    }

    private List<BrainItem> allLeftMsg;
    private List<BubbleItem> allBubbleMsg;
    

    public RectTransform msgListMovingHelper;
    public RectTransform bubbleGroupRect;
    public ScrollRect scroll;
    private RectTransform scroll_Rect;

    public GameObject brainItemPrefab;
    public GameObject bubbleItemPrefab;
    public float spaceing = 60;
    private int leftMsgSpriteIndex = 2;
    Vector2 computerPos;

    public float bubbleTweenTime = 0.55f;
    public float leftTweenTime = 0.55f;
    Queue<PadSayHelloMsg> leftMsgQueue;
    Queue<PadSayHelloMsg> bubbleMsgQueue;

    public Vector2 oneCharSize = new Vector2(40, 40);
    public int maxShowCharNums = 22;


    void Awake()
    {
        m_Me = this;

        allLeftMsg = new List<BrainItem>();
        allBubbleMsg = new List<BubbleItem>();
        scroll_Rect = scroll.transform as RectTransform;

        scroll.content.sizeDelta = Vector2.zero;
        //计算computer固定味置 
        computerPos.x = Screen.width / 2;
        computerPos.y = Screen.height / 2;
        // helperTargetPos accumulates every requested shift. A new tween therefore targets the sum
        // of all shifts rather than a point measured from the helper's mid-tween position.
        helperTargetPos = msgListMovingHelper.anchoredPosition;
    }

    public void OnMessage(PadSayHelloMsg msg)
    {
        // string.Compare returns 0 for equal strings. Actions other than add, delete and edit are
        // ignored.
        if (string.Compare(msg.action, "add") == 0)
        {
            if(PicsEffectMgr.me != null)
            {
                // Hides whichever picture root is not the one currently being interacted with.
                if (PicsEffectMgr.me.curInteractiveRoot == PicsEffectMgr.me.downPicsRoot)
                {
                    PicsEffectMgr.me.upPicsRoot.gameObject.SetActive(false);
                }
                else if(PicsEffectMgr.me.curInteractiveRoot == PicsEffectMgr.me.upPicsRoot)
                {
                    PicsEffectMgr.me.downPicsRoot.gameObject.SetActive(false);
                }
            }
            OnBubbleMsg(msg);
        }
        else if (string.Compare(msg.action, "delete") == 0)
        {
            var target = allLeftMsg.Find(item => item.msgId == msg.id);
            if (target != null)
            {
                int index = allLeftMsg.FindIndex(item => item == target);
                // h is the room the entry took up, its height plus spacing. For example, 160 + 60
                // gives 220.
                float h = target.rectTransform.sizeDelta.y + spaceing;
                scroll.enabled = false;
                // Entries before the target in the list are older and sit further down. Only these
                // move with the helper, shifting up by h to close the gap, while newer entries
                // stay in place.
                for (int i = 0; i < index; i++)
                {
                    allLeftMsg[i].transform.SetParent(msgListMovingHelper);
                }
                helperTargetPos.y += h;
                Vector2 sizeDelta = scroll.content.sizeDelta;
                sizeDelta.y -= h;
                scroll.content.sizeDelta = sizeDelta;
                msgListMovingHelper.DOAnchorPos(helperTargetPos, 0.5f).OnComplete(() =>
                {
                    // The target is removed before this runs, but because it sat at index,
                    // positions 0 to index-1 still hold the same older entries.
                    for (int i = 0; i < index; i++)
                    {
                        allLeftMsg[i].transform.SetParent(scroll.content.transform);
                    }
                    scroll.enabled = true;
                });
                allLeftMsg.Remove(target);

                if (allLeftMsg.Count < 1)
                {
                    scroll.gameObject.SetActive(false);
                }
                // DestroyImmediate removes the object at once instead of at the end of the frame.
                DestroyImmediate(target.gameObject);
            }
            else
            {
                Debug.Log("没有找到id: " + msg.id + "\t消息： " + msg.text);
            }
        }
        else if (string.Compare(msg.action, "edit") == 0)
        {
            var target = allLeftMsg.Find(item => item.msgId == msg.id);
            if (target != null)
            {
                int index = allLeftMsg.FindIndex(item => item == target);

                Vector2 size = GetRightSizeForMsg(target.typewriter.getText.font, msg.text);

                // h is positive when the new text needs more height, and the older entries then
                // shift down by h. For example, going from 160 to 209 gives h = 49.
                float h = size.y - target.rectTransform.sizeDelta.y;
                scroll.enabled = false;
                for (int i = 0; i < index; i++)
                {
                    allLeftMsg[i].transform.SetParent(msgListMovingHelper);
                }
                helperTargetPos.y -= h;
                Vector2 sizeDelta = scroll.content.sizeDelta;
                sizeDelta.y += h;
                scroll.content.sizeDelta = sizeDelta;
                msgListMovingHelper.DOAnchorPos(helperTargetPos, 0.5f).OnComplete(() =>
                {
                    for (int i = 0;  i < index; i++)
                    {
                        allLeftMsg[i].transform.SetParent(scroll.content.transform);
                    }
                    scroll.enabled = true;
                });

                target.rectTransform.sizeDelta = size;
                target.EditMsg(msg);
            }
            else
            {
                Debug.Log("没有找到id: " + msg.id + "\t消息： " + msg.text);
            }
        }
    }


    void OnBubbleMsg(PadSayHelloMsg msg)
    {
        if (bubbleMsgQueue == null)
        {
            bubbleMsgQueue = new Queue<PadSayHelloMsg>();
        }
        // 最大的泡泡最多同时显示六个
        if (bubblesShowCount >= MaxBubbleCount)
        {
            bubbleMsgQueue.Enqueue(msg);
            return;
        }
        // A message that arrives while a bubble is still scaling in is also deferred. That
        // bubble's OnFinishScale dequeues it.
        if (curBubbleItem != null)
        {
            lock (bubbleMsgQueue)
            {
                bubbleMsgQueue.Enqueue(msg);

            }
            return;
        }
        GameObject go = Instantiate<GameObject>(bubbleItemPrefab, bubbleGroupRect);
        BubbleItem item = go.GetComponent<BubbleItem>();

        Vector2 size = GetRightSizeForMsg(item.typewriter.getText.font, msg.text);

        // Spawns on alternating sides of the computer area: curBubbleSide is 1 or -1 and flips
        // after every bubble.
        item.rectTransform.anchoredPosition = new Vector2(computerSize.x * curBubbleSide * -1, computerSize.y);
        Debug.Log(item.rectTransform.anchoredPosition + "\tcomputersize:" + computerSize+"\tcurBubbleSide:"+curBubbleSide);

        item.rectTransform.sizeDelta = size;
        curBubbleItem = item;

        // This runs before the new item's OnSpawn sets its spawType. As a result, only earlier
        // bubbles on the side about to be used are pushed aside, by the new bubble's width.
        TweenBubblePosAndScale(size.x);
        bubblesShowCount++;
        item.OnSpawn(sprites[bubbleSpriteIndex], msg,curBubbleSide, OnFinishScale, OnFinishAlpha);
        // Random.Range(int, int) excludes its upper bound, so the next bubble uses sprite 0 or 1.
        // The first bubble uses index 0.
        bubbleSpriteIndex = UnityEngine.Random.Range(0, 2);
        curBubbleSide = -curBubbleSide;

        allBubbleMsg.Add(item);
    }

    /// <summary>
    /// Estimates size from UTF-8 bytes capped at 225, at 45 bytes per line, with a fixed width of
    /// 540. For example, 100 bytes gives 3 lines and a height of 160 + 49 × 2 = 258.
    /// </summary>
    Vector2 GetRightSize(string msg)
    {
        Vector2 outSize = Vector2.zero;
        //中文占三个字节 英文占一个;
        int count = System.Text.Encoding.UTF8.GetByteCount(msg);
        if (count > 9 * 25)
        {
            count = 9 * 25;
        }

        int lines = count / 45;
        int cCount = count % 45;
        if (cCount > 0)
        {
            lines++;
        }

        if (lines <= 1)
        {
            outSize.x = 540;
            outSize.y = 160;
        }
        else
        {
            outSize.x = 540;

            lines--;
            outSize.y = 160 + 49 * lines;
        }
        return outSize;
    }

    /// <summary>
    /// A single line is as wide as the summed glyph advances at size 32 plus 80. Beyond one line
    /// the width is fixed at 380. The line count comes from UTF-8 bytes at 20 per line, capped at
    /// 200 bytes. For example, 18 bytes gives a width of sum + 80 and a height of 160, while 30
    /// bytes gives 2 lines and a size of 380 × 209.
    /// </summary>
    Vector2 GetRightSizeForMsg(Font font, string msg)
    {
        Vector2 outSize = Vector2.zero;
        int fSize = 32;

        // Puts the glyphs into the font texture so that GetCharacterInfo below returns their
        // metrics.
        font.RequestCharactersInTexture(msg, fSize, FontStyle.Normal);
        CharacterInfo info;
        float sum = 0f;
        for (int i = 0; i < msg.Length; i++)
        {
            font.GetCharacterInfo(msg[i], out info, fSize);
            sum += info.advance;
        }

        int count = UTF8Encoding.UTF8.GetByteCount(msg);
        if (count > 4 * 50)
        {
            count = 4 * 50;
        }

        int lines = count / 20;
        int cCount = count % 20;
        if (cCount > 0)
        {
            lines++;
        }

        if (lines <= 1)
        {
            outSize.x = sum + 80;
            outSize.y = 160;
        }
        else
        {
            outSize.x = 380;

            lines--;
            outSize.y = 160 + 49 * lines;
        }
        return outSize;
    }
    /// <summary>
    /// Starts at 1, so the first bubble spawns at x = -computerSize.x. It then alternates between 1
    /// and -1.
    /// </summary>
    int curBubbleSide = 1;
    void TweenBubblePosAndScale(float offset)
    {
        foreach (var item in allBubbleMsg)
        {
            if (curBubbleSide == item.spawType)
            {
                item.TweenScaleAndPos(offset);
            }
        }
    }
    /// <summary>
    /// Once a bubble has scaled in, its message also goes to the list, and the next queued bubble
    /// may start while fewer than six show.
    /// </summary>
    void OnFinishScale(BubbleItem item, PadSayHelloMsg b_Msg)
    {
        OnLeftMessage(b_Msg);

        // PadSayHelloMsg is a value type, so a nullable is used to mark that nothing was dequeued.
        PadSayHelloMsg? padMsg = null;
        lock (bubbleMsgQueue)
        {
            if (bubbleMsgQueue.Count > 0 && bubblesShowCount < MaxBubbleCount)
            {
                padMsg = bubbleMsgQueue.Dequeue();
            }
        }

        // Cleared before the recursive call so that OnBubbleMsg does not queue the dequeued
        // message again.
        curBubbleItem = null;
        if (padMsg != null)
        {
            OnBubbleMsg(padMsg.Value);
        }
    }

    /// <summary>
    /// Invoked by a bubble after it has faded out.
    /// </summary>
    void OnFinishAlpha(BubbleItem item)
    {
        item.StopAllCoroutines();
        // Frees one of the six bubble slots, so a waiting message can now be shown, unless a bubble
        // is still scaling in: its OnFinishScale takes the next one.
        this.bubblesShowCount--;
        allBubbleMsg.Remove(item);
        DestroyImmediate(item.gameObject);

        PadSayHelloMsg? padMsg = null;
        lock (bubbleMsgQueue)
        {
            if (bubbleMsgQueue.Count > 0 && curBubbleItem == null)
            {
                padMsg = bubbleMsgQueue.Dequeue();
            }
        }

        if (curBubbleItem == item) curBubbleItem = null;
        if (padMsg != null)
        {
            OnBubbleMsg(padMsg.Value);
        }
    }

    //左边消息
    void OnLeftMessage(PadSayHelloMsg msg)
    {
        if (leftMsgQueue == null)
        {
            leftMsgQueue = new Queue<PadSayHelloMsg>();
        }
        // After a reset, or after every entry has been deleted, the list is hidden, so the next
        // message shows it again.
        if(!scroll.gameObject.activeSelf)
        {
            scroll.gameObject.SetActive(true);
        }
        if (curBrainItem != null)
        {
            lock (leftMsgQueue)
            {
                leftMsgQueue.Enqueue(msg);
            }
            return;
        }
        GameObject go = Instantiate<GameObject>(brainItemPrefab, scroll.content.transform);
        BrainItem item = go.GetComponent<BrainItem>();

        Vector2 size = GetRightSizeForMsg(item.typewriter.getText.font, msg.text);
        Vector2 sizeDelta = scroll.content.sizeDelta;
        sizeDelta.y += size.y + spaceing;
        scroll.content.sizeDelta = sizeDelta;
        item.rectTransform.sizeDelta = size;
        curBrainItem = item;
        // The new entry takes the top slot. Older entries slide down by its height plus spacing.
        item.rectTransform.anchoredPosition = new Vector2(0, -30);
        if (allLeftMsg.Count > 0)
        {
            scroll.enabled = false;
            foreach (var entry in allLeftMsg)
            {
                entry.transform.SetParent(msgListMovingHelper);
            }
            
            helperTargetPos.y -= item.rectTransform.sizeDelta.y + spaceing;
            msgListMovingHelper.DOAnchorPos(helperTargetPos, leftTweenTime).SetEase(Ease.OutBack).OnComplete(() =>
            {
                foreach (var entry in allLeftMsg)
                {
                    entry.transform.SetParent(scroll.content.transform);
                    scroll.enabled = true;
                }
            });
        }
        item.OnSpawn(sprites[leftMsgSpriteIndex],msg, OnFinishScale);
        // Alternates between sprites 2 and 3, because 5 - 2 = 3 and 5 - 3 = 2.
        leftMsgSpriteIndex = 5 - leftMsgSpriteIndex;
        allLeftMsg.Add(item);

        // The list holds at most 120 entries; the oldest is destroyed first, and its room leaves the
        // content.
        if (allLeftMsg.Count > 120)
        {
            // sizeDelta is the local copy that already includes the new entry, so subtracting the
            // oldest entry's room gives the final content height.
            sizeDelta.y -= allLeftMsg[0].rectTransform.sizeDelta.y + spaceing;
            scroll.content.sizeDelta = sizeDelta;
            DestroyImmediate(allLeftMsg[0].gameObject);
            allLeftMsg.RemoveAt(0);
        }
    }

    /// <summary>
    /// When scaling finishes, dequeues the next waiting list message, if there is one, and spawns
    /// it.
    /// </summary>
    void OnFinishScale(BrainItem item)
    {
        PadSayHelloMsg? padMsg = null;
        lock (leftMsgQueue)
        {
            if (leftMsgQueue.Count > 0)
            {
                padMsg = leftMsgQueue.Dequeue();
                
            }
        }
        curBrainItem = null;
        if (padMsg != null)
        {
            OnLeftMessage(padMsg.Value);
        }
    }

    /// <summary>
    /// Advances the typewriter of every item whose text is still being typed. Items with finishType
    /// set are skipped.
    /// </summary>
    public void UpdateByCamera()
    {
        foreach (var item in allBubbleMsg)
        {
            if (!item.finishType)
            {
                item.UpdateByMgr();
            }
        }
        
        foreach (var item in allLeftMsg)
        {           
            if (!item.finishType)
            {
                item.UpdateByMgr();
            }
        }
    }
    private Vector2 helperTargetPos;
    public void UpdateComputerPos(Vector2 scrPos,float w,float h)
    {
        // Half the screen size scaled by w and h. For example, with a width of 1920 and w = 0.5
        // the x value is 480. Bubbles spawn at this offset from bubbleGroupRect.
        computerSize = new Vector2(Screen.width*w / 2.0f,Screen.height*h / 2.0f);
       bubbleGroupRect.anchoredPosition = scrPos;
    }
    private BubbleItem curBubbleItem;
    private BrainItem curBrainItem;
    private int bubbleSpriteIndex;
    [HideInInspector]
    public Vector2 computerSize;
    private int bubblesShowCount;
    private const int MaxBubbleCount = 6;
    public Sprite[] sprites;

    //session结束
    public void ResetMsg()
    {
        // The queues are created lazily by the first message, so they may still be null here.
        if (bubbleMsgQueue != null)
        {
            lock (bubbleMsgQueue)
            {
                bubbleMsgQueue.Clear();
            }
        }
        if (leftMsgQueue != null)
        {
            lock (leftMsgQueue)
            {
                leftMsgQueue.Clear();
            }
        }
        // Destroys each list entry, walking from the last index down.
        for (int i = allLeftMsg.Count - 1; i >= 0; i--)
        {
            DestroyImmediate(allLeftMsg[i].gameObject);
        }
        allLeftMsg.Clear();
        // Stops any running helper tween first, so its completion callback cannot reparent items
        // that have been destroyed; the scroll view it would have re-enabled is enabled here.
        DOTween.Kill(msgListMovingHelper);
        scroll.enabled = true;
        // Puts the helper back at its rest position and syncs helperTargetPos, so the next shift
        // starts from there.
        msgListMovingHelper.anchoredPosition = new Vector2(-30, 30);
        helperTargetPos = msgListMovingHelper.anchoredPosition;
        scroll.content.sizeDelta = Vector2.zero;
        if (scroll.gameObject.activeSelf)
        {
            scroll.gameObject.SetActive(false);
        }
    }
}
