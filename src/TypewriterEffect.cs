/*
 * Reveals a string in a Text component one character per timer tick, then shows the whole string
 * and calls a one-shot callback. StartEffect and OnEditMsg both reset state and start
 * OnStartWriter repeating; StartEffect also sets a black color with the configured alpha. The
 * repeat interval is charsPerSecond, so that value acts as seconds per character.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
public class TypewriterEffect : MonoBehaviour
{

    public float charsPerSecond;

    private string words;
    private bool isActive = false;
    private float timer;
    private Text myText;
    public Text getText
    {
        get
        {
            return GetComponent<Text>();
        }
    }
    private int currentPos;
    private Action finishCallback;

    public void UpdateTypeEffect()
    {


    }

    public void StartEffect(string text, Action callback)
    {
        timer = 0f;
        myText = GetComponent<Text>();
        myText.color = new Color(0,0,0,EnvConfigMgr.me.bubbleAlpha);
        words = text;                 //目标字符串
        myText.text = string.Empty;   //累加播放字符串，播放过程就是逐个字符累加的过程
        finishCallback = callback;    //播放完成回调
        currentPos = 0;               //播放位置，该值与目标字符串长度一致时播放完成
        isActive = !string.IsNullOrEmpty(words);  //处理空字符串或空指针的情况
        CancelInvoke("OnStartWriter");
        InvokeRepeating("OnStartWriter", 0, charsPerSecond);
    }

    void OnStartWriter()
    {
        if (isActive)
        {
            currentPos++;
            myText.text = words.Substring(0, currentPos);
            // Stops once every character shows or the shown text reaches 200 bytes in
            // Encoding.Default; OnFinish then sets the full text either way.
            int byteCount = Encoding.Default.GetByteCount(myText.text);
            if (currentPos >= words.Length || byteCount >= 200)
            {
                OnFinish();
                CancelInvoke("OnStartWriter");
            }
        }
        else
        {
            // Empty or null text finishes on the first tick and still calls the callback.
            OnFinish();
            CancelInvoke("OnStartWriter");
        }
    }
    private void OnFinish()
    {
        isActive = false;
        timer = 0f;
        currentPos = 0;
        myText.text = words;
        if (finishCallback != null)
        {
            finishCallback();
            // Cleared so the callback runs only once per start.
            finishCallback = null;
        }
    }

    /// <summary>
    /// 编辑手机 的快速显示
    /// </summary>
    /// <param name="text"></param>
    /// <param name="callback"></param>
    public void OnEditMsg(string text, Action callback)
    {
        timer = 0f;
        finishCallback = callback;    //播放完成回调
        words = text;                 //目标字符串
        myText = GetComponent<Text>();
        myText.text = string.Empty;   //累加播放字符串，播放过程就是逐个字符累加的过程
        currentPos = 0;               //播放位置，该值与目标字符串长度一致时播放完成
        isActive = !string.IsNullOrEmpty(words);  //处理空字符串或空指针的情况
        // Cancelling first means a restart replaces a running reveal instead of adding a second
        // timer.
        CancelInvoke("OnStartWriter");
        InvokeRepeating("OnStartWriter", 0, charsPerSecond);
    }
}
