/*
 * Turns pad commands received through PQMLSocket.parsePadCommandEvent into UI picture items and a
 * centered 3D view of a chosen picture. Items are RawImage copies of a prefab kept in padPics,
 * each matched with the add message that made it in allMsgs; both dictionaries are keyed by
 * message id. A picture comes either from the effectTexs array or, after an upload-finish command,
 * from records listed by HttpManager and downloaded from the local server. usingWWWTex chooses the
 * source, and source numbers are 1-based in both modes. Other message kinds go to BrainStormMgr
 * and ClientConnectInfo.
 */
using DG.Tweening;
using LitJson;
using LordeTra;
using LordeTra.Command;
using LordeTra.MettingPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PadMgr : MonoBehaviour
{

    static PadMgr m_Me = null;
    public static PadMgr me
    {
        get
        {
            return m_Me;
        }
    }

    public Vector2Int mappedScreeSize;
    public Transform pad;
    /// <summary>
    /// Created in Start together with the event subscription, so no command reaches it while it is
    /// null.
    /// </summary>
    Dictionary<int, RawImage> padPics = null;
    public Texture[] effectTexs = null;
    /// <summary>
    /// Image records from the last list reply; null while a reply is pending or after a failed one.
    /// </summary>
    private List<ImageServerData> wwwTexs = null;
    private bool usingWWWTex = false;

    public GameObject padItemPrefab;
    /// <summary>
    /// The add message for each live item, kept so later commands can read its src.
    /// </summary>
    Dictionary<int, PadCommandMsg> allMsgs = null;
    /// <summary>
    /// Id of the item shown in the center, or -1 when none is shown.
    /// </summary>
    int curCenterShowIndex = -1;
    /// <summary>
    /// 1-based source number of the centered picture, stepped by the left and right commands.
    /// </summary>
    int curCenterShowSrcIndex;
    string padId;

    // Use this for initialization
    void Awake()
    {
        m_Me = this;
        usingWWWTex = false;
    }
    void Start()
    {
        // Unsubscribed in OnDestroy so the static event drops its reference to this component.
        PQMLSocket.parsePadCommandEvent += HandlePadOperate;
        padPics = new Dictionary<int, RawImage>();
        allMsgs = new Dictionary<int, PadCommandMsg>();
    }
    /// <summary>
    /// Dispatches on msgId: 1 works on pad items, 2 greets BrainStormMgr, 3 carries console
    /// commands and 4 reports a client connection. Any other id is ignored.
    /// </summary>
    void HandlePadOperate(Command data)
    {
        if (data.msgId == 1)
        {
            PadCommandMsg msg = JsonMapper.ToObject<PadCommandMsg>(data.msg.ToJson());
            // Action names must match exactly; an action with no branch here changes nothing.
            if (msg.action.CompareTo("add") == 0)
            {
                // A repeated add for an id that already has an item is ignored.
                if (!padPics.ContainsKey(msg.id))
                {
                    GameObject obj = Instantiate(padItemPrefab, CameraDeviceMgr.instance.consoleTransform);
                    RawImage rawImg = obj.GetComponent<RawImage>();
                    padPics.Add(msg.id, rawImg);
                    if (!usingWWWTex)
                    {
                        // src is 1-based, so src 1 shows effectTexs[0].
                        rawImg.texture = effectTexs[msg.src - 1];
                    }
                    else
                    {
                        // Passes src - 1 as the record id to match, so src 3 picks the record
                        // whose id is 2. The texture arrives once the list and download are done.
                        StartCoroutine(GetRemoteUrlTexture(rawImg, msg.src - 1));
                    }
                    // The item starts at the bubble group, shifted left and up by half its size,
                    // and is then tweened to its target.
                    Vector2 offsetPos = BrainStormMgr.me.bubbleGroupRect.anchoredPosition;
                    offsetPos.x -= rawImg.rectTransform.sizeDelta.x * .5f;
                    offsetPos.y += rawImg.rectTransform.sizeDelta.y * .5f;

                    rawImg.rectTransform.anchoredPosition = offsetPos;
                    // x and y are scaled from 0..10000 to screen pixels, with y flipped. On a
                    // 1920x1080 screen, x 5000 and y 2500 give (960, 810).
                    Vector2 newPosition = new Vector2(Screen.width * 1f * msg.x / 10000, Screen.height - Screen.height * 1f * msg.y / 10000);
                    rawImg.rectTransform.DOAnchorPos(newPosition, .5f);
                    allMsgs.Add(msg.id, msg);
                }
            }
            else if (msg.action.CompareTo("move") == 0)
            {
                if (padPics.ContainsKey(msg.id))
                {
                    // A move jumps straight to the new position without a tween, using the same
                    // scaling as add.
                    padPics[msg.id].rectTransform.anchoredPosition = new Vector2(Screen.width * 1f * msg.x / 10000, Screen.height - Screen.height * 1f * msg.y / 10000);
                }
            }
            else if (msg.action.CompareTo("up") == 0)
            {

            }
            else if (msg.action.CompareTo("delete") == 0)
            {
                if (padPics.ContainsKey(msg.id))
                {

                    GameObject.DestroyImmediate(padPics[msg.id].gameObject);
                    padPics.Remove(msg.id);
                    allMsgs.Remove(msg.id);

                    // If the deleted item was the centered one, the center view is hidden and the
                    // index reset.
                    if (msg.id == curCenterShowIndex)
                    {
                        CenterSelectedMgr.me.HideByClient();
                        curCenterShowIndex = -1;

                    }
                }
            }
            else if (msg.action.CompareTo("enlarge") == 0)
            {
                if (padPics.ContainsKey(msg.id))
                {
                    // The source number comes from the stored add message, not from this enlarge
                    // message.
                    curCenterShowSrcIndex = allMsgs[msg.id].src;

                    if (!usingWWWTex)
                    {
                        // curCenterShowIndex changes only when ShowWithTexture reports that it
                        // created a center object.
                        if (ShowWithTexture(padPics[msg.id].transform.position, effectTexs[curCenterShowSrcIndex - 1]))
                        {
                            curCenterShowIndex = msg.id;
                        }
                    }
                    else
                    {
                        // In download mode the center shows whatever texture the item holds at
                        // this moment.
                        if (ShowWithTexture(padPics[msg.id].transform.position, padPics[msg.id].texture))
                        {
                            curCenterShowIndex = msg.id;
                        }
                    }
                }
            }
            else if (msg.action.CompareTo("shrink") == 0)
            {
                // Shrink only hides the view when one exists and is showing; curCenterShowIndex
                // keeps its value.
                if (PicsEffectMgr.me.curCenterObj != null)
                {
                    if (CenterSelectedMgr.me != null && CenterSelectedMgr.me.isShow)
                    {
                        CenterSelectedMgr.me.HideByClient();
                    }
                }
            }
            else if (msg.action.CompareTo("left") == 0)
            {
                if (PicsEffectMgr.me.curCenterObj != null)
                {
                    if (CenterSelectedMgr.me != null && CenterSelectedMgr.me.isShow)
                    {
                        // Steps back and wraps, so with 5 pictures going left from 1 gives 5.
                        curCenterShowSrcIndex--;
                        if (!usingWWWTex)
                        {
                            if (curCenterShowSrcIndex < 1)
                            {
                                curCenterShowSrcIndex = effectTexs.Length;
                            }
                        }
                        else
                        {
                            if (curCenterShowSrcIndex < 1)
                            {
                                curCenterShowSrcIndex = wwwTexs.Count;
                            }
                        }
                        CenterSelectedMgr.me.HandleChangeTexture(curCenterShowSrcIndex, 2, usingWWWTex);
                    }
                }
            }
            else if (msg.action.CompareTo("right") == 0)
            {
                if (PicsEffectMgr.me.curCenterObj != null)
                {
                    if (CenterSelectedMgr.me != null && CenterSelectedMgr.me.isShow)
                    {
                        // Steps forward and wraps, so with 5 pictures going right from 5 gives 1.
                        curCenterShowSrcIndex++;
                        if (!usingWWWTex)
                        {
                            if (curCenterShowSrcIndex > effectTexs.Length)
                            {
                                curCenterShowSrcIndex = 1;
                            }
                        }
                        else
                        {
                            if (curCenterShowSrcIndex > wwwTexs.Count)
                            {
                                curCenterShowSrcIndex = 1;
                            }
                        }
                        CenterSelectedMgr.me.HandleChangeTexture(curCenterShowSrcIndex, 2, usingWWWTex);
                    }
                }
            }
        }
        else if (data.msgId == 2)
        {
            PadSayHelloMsg msg = JsonMapper.ToObject<PadSayHelloMsg>(data.msg.ToJson());
            BrainStormMgr.me.OnMessage(msg);
        }
        else if (data.msgId == 3)
        {
            ConsoleMsg cmsg = JsonMapper.ToObject<ConsoleMsg>(data.msg.ToJson());
            if (cmsg.command.CompareTo("uploadfinish") == 0)
            {
                // The list request is asynchronous; until the callback sets it, wwwTexs is null and
                // items that are added wait for it.
                usingWWWTex = true;
                wwwTexs = null;
                HttpManager.me.GetWWWTextures(NetManager.me.tableId, cmsg.id, WWWTextureCallback);
            }
            else if (cmsg.command.CompareTo("clear") == 0)
            {
                // Clear removes the items but keeps the current picture source.
                RemovePad();
            }
            else if (cmsg.command.CompareTo("reload") == 0)
            {
                // Reload switches back to the built-in textures before removing the items and
                // resetting BrainStormMgr.
                usingWWWTex = false;
                RemovePad();
                BrainStormMgr.me.ResetMsg();
            }
        }
        else if (data.msgId == 4)
        {
            // Shows the name of the client that connected.
            ClientInfo cmsg = JsonMapper.ToObject<ClientInfo>(data.msg.ToJson());
            ClientConnectInfo.instance.ShowConnection(cmsg.name);
        }

    }

    /// <summary>
    /// Once the list is there, loads every record whose id matches srcId; a destroyed RawImage is
    /// skipped after the download.
    /// </summary>
    public IEnumerator GetRemoteUrlTexture(RawImage rawImage, int srcId)
    {
        while (wwwTexs == null) yield return null;
        // Every record with a matching id is downloaded in turn, so with duplicate ids the last
        // successful download stays on the image.
        foreach (ImageServerData imageData in wwwTexs)
        {
            if (imageData.id == srcId)
            {
                // The path is built as in HttpManager: table id, a slash, then the record name
                // with backslashes turned into slashes.
                string serverTableId = "" + NetManager.me.tableId;
                string serverImageName = imageData.name.Replace('\\', '/');
                string fullpath = serverTableId + "/" + serverImageName;

                WWW www = new WWW(HttpManager.localreadUrl + fullpath);

                yield return www;
                if (www.isDone && string.IsNullOrEmpty(www.error) && rawImage != null)
                {
                    rawImage.texture = www.texture;
                }
            }
        }
    }

    /// <summary>
    /// Same as GetRemoteUrlTexture, but writes to the renderer's shared material, so every object
    /// using that material shows the new texture.
    /// </summary>
    public IEnumerator GetRemoteUrlTextureWithShare(MeshRenderer meshRenderer, int srcId)
    {
        while (wwwTexs == null) yield return null;
        foreach (ImageServerData imageData in wwwTexs)
        {
            if (imageData.id == srcId)
            {
                string serverTableId = "" + NetManager.me.tableId;
                string serverImageName = imageData.name.Replace('\\', '/');
                string fullpath = serverTableId + "/" + serverImageName;

                WWW www = new WWW(HttpManager.localreadUrl + fullpath);

                yield return www;
                if (www.isDone && string.IsNullOrEmpty(www.error) && meshRenderer != null)
                {
                    meshRenderer.sharedMaterial.mainTexture = www.texture;
                }
            }
        }
    }

    /// <summary>
    /// On failure the list is set to null, and the methods above wait for a later list.
    /// </summary>
    void WWWTextureCallback(bool state, List<ImageServerData> textures)
    {
        // state is not read; a failed reply arrives as a null list, which keeps the waiting
        // coroutines waiting.
        wwwTexs = textures;
    }


    private void OnDestroy()
    {
        PQMLSocket.parsePadCommandEvent -= HandlePadOperate;
    }

    /// <summary>
    /// Destroys every item and forgets all stored messages; curCenterShowIndex and the center view
    /// are left unchanged.
    /// </summary>
    public void RemovePad()
    {
        if (padPics != null)
        {
            foreach (var val in padPics)
            {
                GameObject.DestroyImmediate(val.Value.gameObject);
            }
            padPics.Clear();
        }
        if (allMsgs != null)
        {
            allMsgs.Clear();
        }
    }

    /// <summary>
    /// 是否显示核心显示
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="tex"></param>
    /// <returns></returns>
    public bool ShowWithTexture(Vector3 pos, Texture tex)
    {
        // Returns false only when curCenterObj is still set after DestroyCenter, and returns true
        // even when the prefab fails to load and nothing is shown.
        PicsEffectMgr.me.DestroyCenter();
        PicsEffectMgr.me.ChangeTweenOnSelected(true);
        if (PicsEffectMgr.me.curCenterObj == null)
        {
            GameObject obj = Resources.Load<GameObject>("Prefab/CenterSelected");

            if (obj)
            {
                PicsEffectMgr.me.isBigShowing = true;
                PicsEffectMgr.me.ChangeTweenOnSelected(false);
                Vector3 spawnPos = pos;
                // Spawns at the item's position tilted -25 degrees and turned 180 degrees, then
                // moves to centerSelectRootPos over 0.2 seconds while growing to scale 6 over 0.3
                // seconds.
                PicsEffectMgr.me.curCenterObj = Object.Instantiate(obj, spawnPos, Quaternion.Euler(-25, 180, 0));
                // Setting the shared material changes the texture of every object using that
                // material.
                PicsEffectMgr.me.curCenterObj.GetComponent<MeshRenderer>().sharedMaterial.mainTexture = tex;
                // Captured before the scale tween, so Occur receives the size the object spawned
                // with.
                Vector3 scale = PicsEffectMgr.me.curCenterObj.transform.localScale;
                

                PicsEffectMgr.me.curCenterObj.transform.DOLocalMove(CameraDeviceMgr.instance.centerSelectRootPos.position, .2f).SetEase(Ease.Linear);
                PicsEffectMgr.me.curCenterObj.transform.DOScale(new Vector3(6, 6, 6), .3f).SetEase(Ease.OutBack)
                     .OnComplete(() =>
                     {
                         
                         // Runs after the scale tween finishes: rotation starts, CenterSelectedMgr
                         // receives the spawn position and original scale, and the RotateSelf is
                         // registered with PicsEffectMgr.
                         RotateSelf ro = PicsEffectMgr.me.curCenterObj.GetComponent<RotateSelf>();
                         ro.StartRotate();

                         CenterSelectedMgr.me.Occur(spawnPos, scale);
                         PicsEffectMgr.me._rotateSelves.Add(ro);
                     });
            }
            return true;
        }
        else
        {
            return false;
        }
    }


}
