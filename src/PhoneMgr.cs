/*
 * Tracks a phone on the desk from screen positions reported by an external detector, and drives
 * the hand effects from its status codes. GetPhonePosByAI mirrors a normalized position into
 * screen pixels. GetPhonePos then casts a ray from the event camera through that point, and on a
 * hit with the Desk tag it marks the phone present and launches the picture effects there.
 * UpdateByCamera keeps PicsEffectMgr updated each tick without casting a new ray. Init must supply
 * the canvas and camera and getImeiNumer must be set first; RemovePhone resets the state.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhoneMgr : MonoBehaviour
{
    private bool m_hasPhone = false;
    public bool hasPhone
    {
        get
        {
            return m_hasPhone;
        }
    }

    static PhoneMgr m_Me = null;
    public static PhoneMgr me
    {
        get
        {
            return m_Me;
        }
    }
    public GameObject handLeaveEffect;
    public GameObject handLeaveEffect_Bot;

    public GameObject haveHandEffect;
    Vector3 curPhonePos;
    Canvas phoneBg;
    Camera eventCamera;
    Transform phoneEffect;
    /// <summary>
    /// Seconds the hand status group must hold before the leave effect shows.
    /// </summary>
    private float handleEffectDelay = 2f;
    /// <summary>
    /// Realtime stamp of the last switch into Has_Hand, used to measure handleEffectDelay.
    /// </summary>
    private float handleEffectDelayTime = 0;
    [HideInInspector]
    public string getImeiNumer = null;
    public bool phoneStanding = false;
    /// <summary>
    /// The status group last acted on, so the one-time work of each transition runs only once.
    /// </summary>
    private HandleHandEffectType handleHandEffectChecked = HandleHandEffectType.None;

    /// <summary>
    /// All three arguments are optional; without a canvas and a camera no position is ever
    /// computed.
    /// </summary>
    public void Init(Canvas bg = null, Camera eventCam=null,Transform _pEffect=null)
    {
        phoneBg = bg;
        eventCamera = eventCam;
        phoneEffect = _pEffect;
        if(phoneEffect!=null)
            phoneEffect.gameObject.SetActive(false);
    }
    void Awake()
    {
        m_Me = this;
    }


    /// <summary>
    /// dt is not used. With usePhonePos false no ray is cast, so this only keeps PicsEffectMgr
    /// updated while a phone is present or standing.
    /// </summary>
    public void UpdateByCamera(float dt)
    {
        GetPhonePos(Vector2.zero);
    }

    private bool CanGetPos()
    {
        return phoneBg != null && eventCamera != null && !string.IsNullOrEmpty(getImeiNumer);
    }
    /// <summary>
    /// AI
    /// </summary>
    /// <param name="scrPos"></param>
    /// <param name="phoneStatus">镜头上方  0-手放在桌面  1-手离开桌面  2-手不在镜头 3-图标移出桌面</param>
    /// <param name="callback"></param>
    public void GetPhonePosByAI(Vector2 scrPos, int phoneStatus, Action<bool> callback = null)
    {
        // Both axes are mirrored. On a 1920x1080 screen, x 0.25 gives 1440, and y 0 gives 1080.
        scrPos.x = Screen.width * (1 - scrPos.x);
        scrPos.y = Screen.height * (1 - scrPos.y);
        GetPhonePos(scrPos, true);
        // The callback runs only when a phone is present after the ray; otherwise it is never
        // invoked.
        if (m_hasPhone)
        {
            if (callback != null)
                callback(true);
            // Status 0 or 2 enters Has_Hand, and the timer starts only at that switch.
            if (phoneStatus == 0 || phoneStatus == 2)
            {
                if (handleHandEffectChecked != HandleHandEffectType.Has_Hand)
                {
                    handleHandEffectChecked = HandleHandEffectType.Has_Hand;
                    handleEffectDelayTime = Time.realtimeSinceStartup;
                }
                // For example, first seen at 10.0 s, the leave effect shows on the first report
                // after 12.0 s, and the bottom effect follows 4 seconds later.
                if (!handLeaveEffect.activeSelf && Time.realtimeSinceStartup - handleEffectDelayTime > handleEffectDelay)
                {
                    haveHandEffect.SetActive(false);
                    handLeaveEffect.SetActive(true);
                    StartCoroutine(DelayHandleEffectBot());
                }
            }
            else if (phoneStatus == 3 || phoneStatus == 1)
            {
                // Status 1 or 3 enters No_Hand; the swap below happens only if the leave effect is
                // showing at that switch.
                if (handleHandEffectChecked != HandleHandEffectType.No_Hand)
                {
                    handleHandEffectChecked = HandleHandEffectType.No_Hand;
                    if (!haveHandEffect.activeSelf&&handLeaveEffect.activeSelf)
                    {
                        // Stops the delay that would still show the bottom effect.
                        StopAllCoroutines();
                        // StopAllCoroutines ends every coroutine on this component, not only the
                        // pending bottom-effect delay.
                        handLeaveEffect_Bot.SetActive(false);
                        handLeaveEffect.SetActive(false);
                        haveHandEffect.SetActive(true);
                    }
                }
            }
        }
    }

    IEnumerator DelayHandleEffectBot()
    {
        // Cancelled by StopAllCoroutines when the status moves to No_Hand before the 4 seconds
        // pass.
        yield return new WaitForSeconds(4);
        handLeaveEffect_Bot.SetActive(true);

    }

    /// <summary>
    /// 移开手机
    /// </summary>
	public void RemovePhone(bool realRemove=true)
    {
        // With realRemove false this runs only while a phone is present. With true it always runs
        // and clears getImeiNumer, so CanGetPos fails until a new one is set.
        if (m_hasPhone||realRemove)
        {
            phoneStanding = false;
            // Back to None, so the next status of either group counts as a transition.
            handleHandEffectChecked = HandleHandEffectType.None;
            handLeaveEffect_Bot.SetActive(false);
            handLeaveEffect.SetActive(false);
            haveHandEffect.SetActive(false);
            CirclesController circle = FindObjectOfType<CirclesController>();
            if (circle)
                circle.StopShow();

            m_hasPhone = false;
            if (realRemove)
            {
                getImeiNumer = null;
            }
            if (phoneEffect != null)
                phoneEffect.gameObject.SetActive(false);

            PicsEffectMgr.me.RemoveAll(realRemove);
            if (CenterSelectedMgr.me != null)
            {
                CenterSelectedMgr.me.HideByClient();
            }
        }
    }

    /// <summary>
    /// 获取手机坐标
    /// </summary>
    void GetPhonePos(Vector2 scrPos, bool usePhonePos = false)
    {
        // Does nothing until Init has supplied the canvas and camera and getImeiNumer holds a
        // value.
        if (CanGetPos())
        {
            Vector3 scrInput = Input.mousePosition;
            if (usePhonePos)
            {
                scrInput = scrPos;
            }


            if (usePhonePos)
            {
                // Using the canvas plane distance as depth puts the point on the canvas, so the
                // ray runs from the camera through where the phone was seen.
                scrInput.z = phoneBg.planeDistance;

                Vector3 worldPos = eventCamera.ScreenToWorldPoint(scrInput);
                Ray ray = new Ray();
                ray.origin = eventCamera.transform.position;
                ray.direction = worldPos - ray.origin;
                Debug.DrawRay(ray.origin, ray.direction, Color.red);
                RaycastHit hit;
                // A hit on an object not tagged Desk changes nothing; only a miss within 5000
                // units removes the phone, without clearing getImeiNumer.
                if (Physics.Raycast(ray, out hit, 5000))
                {
                    if (hit.transform.CompareTag("Desk"))
                    {
                        m_hasPhone = true;
                        // The desk-local point places phoneEffect, while Launch receives the
                        // world-space hit point.
                        curPhonePos = hit.transform.InverseTransformPoint(hit.point);
                        if (phoneEffect != null)
                        {
                            phoneEffect.localPosition = curPhonePos;
                            phoneEffect.gameObject.SetActive(true);
                        }

                        PicsEffectMgr.me.Launch(hit.point, false);
                    }
                }
                else
                {
                    CameraDeviceMgr.instance.RemovePhone(false);
                }

                }

            //表示电容屏检测到手机
            if (m_hasPhone || phoneStanding)
            {
                // Also runs after a hit sets m_hasPhone in this same call, so effects update in
                // the frame the phone is found.
                PicsEffectMgr.me.UpdateByPhone();
            }
        }

    }

    /// <summary>
    /// None means no status has been handled since the last reset.
    /// </summary>
    enum HandleHandEffectType
    {
        None,
        Has_Hand,
        No_Hand
    }
}
