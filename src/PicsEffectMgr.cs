/*
 * Builds two rings of picture items around the phone's on-screen position and drives them from
 * phone commands received over a socket event. Launch starts a texture download the first time it
 * is called, with status Start. ServerCallBack stores the textures, or falls back to the default
 * list, and then forces a second Launch and OnShow when a phone is present. Once textures are
 * loaded, Launch places the rings by projecting the phone position through the main camera and the
 * effect camera, and on its first run it spawns the ring items. HandlePhoneOperate scrolls, swaps,
 * selects, shrinks or switches the picture source, but only after a spawn has set canParseCommand.
 * RemoveAll and ResetImagesPic tear everything down so the next Launch starts over.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using LordeTra;
using LordeTra.Command;
using LordeTra.MettingPro;
using UnityEngine;
using UnityEngine.UI;

public class PicsEffectMgr : MonoBehaviour
{
    /// <summary>
    /// Start means textures must be fetched, Checking means a fetch is in progress, and End means
    /// textures are loaded so rings may be placed and spawned.
    /// </summary>
    public enum CheckResStatus
    {
        Start,
        Checking,
        End
    }
    public static PicsEffectMgr me;

    public Camera effectCamera;

    [HideInInspector]
    public List<Texture> effectTextures;
    /// <summary>
    /// For each ring, the angle and local position of every slot, recorded during the spawn in
    /// Launch and read back through GetPicInfoByPosAndIndex.
    /// </summary>
    private Dictionary<RotateItemPosType, List<PicInfo>> posInter;

    public Mesh upMesh;
    public Mesh downMesh;
    public float upRaduis = 20.0f;
    public float downRaduis = 10.0f;
    /// <summary>
    /// Group number set by scroll and change commands and passed on to item texture changes.
    /// </summary>
    private int curItemsGroup;
    public int curGroupStartIndex;
    public int curGroupEndIndex;

    public Transform circleParent;
    public enum PicPosStatus
    {
        Up,
        Down
    }
    public Transform upPicsRoot;
    public Transform downPicsRoot;

    public Transform root;
    [HideInInspector]
    public List<RotateSelf> _rotateSelves; // 底部和上边半圆环以及原点自转
    [HideInInspector]
    public Transform curInteractiveRoot; // 当前交互的半圆环
    [HideInInspector]
    public RotateItem curSelectedItem; // 当前放大的选中的item
    public GameObject cyclinderDown;
    public GameObject cyclinderUp;
    [HideInInspector]
    public int tweenChangeCount = 0; // 0 就是没有动画
    /// <summary>
    /// True while the ring parents swap positions after a change command. The swap tween's
    /// OnComplete clears it, and until then Launch and further change commands are blocked.
    /// </summary>
    private bool isTween = false;
    public Ease tweenEaseType = Ease.Linear;
    public float easeTime = 0.5f;
    [HideInInspector]
    public GameObject curCenterObj; // 当前放大的中心对象
    private CheckResStatus needCheckRes;
    /// <summary>
    /// Sent with GetPicList as the picture source. Switch commands set it to ppt or images, and
    /// RemoveAll(true) puts it back to ppt.
    /// </summary>
    private string showImageFromType = "ppt";
    /// <summary>
    /// Set true only at the end of a spawn in Launch and set false in ResetImagesPic. While it is
    /// false, HandlePhoneOperate drops commands and OnShow waits.
    /// </summary>
    private bool canParseCommand;
    public class PicInfo
    {
        public float angle;
        public Vector3 localPos;
    }
    public CheckResStatus GetResStatus()
    {
        return needCheckRes;
    }
    void Awake()
    {
        // Assigned in Awake so other components can reach the instance from their Start;
        // ServerCallBack also calls OnShow through it.
        me = this;
    }

    public CirclesController controller;
    void Start()
    {
        cyclinderDown.SetActive(false);
        cyclinderUp.SetActive(false);
        // Phone commands reach HandlePhoneOperate through this static event, and OnDestroy removes
        // the handler again.
        PQMLSocket.parsePhoneCommandEvent += HandlePhoneOperate;
        _rotateSelves = new List<RotateSelf>();
        _rotateSelves.Add(downPicsRoot.GetComponent<RotateSelf>());
        _rotateSelves.Add(upPicsRoot.GetComponent<RotateSelf>());
        // The parents' starting positions are kept so RemoveAll can return both rings to them.
        upOriginPos = upPicsRoot.parent.localPosition;
        downOriginPos = downPicsRoot.parent.localPosition;
        needCheckRes = CheckResStatus.Start;
        canParseCommand = false;
        // x is d_disFromCamera and y is d_disFromCamera plus d_length, read from the config or its
        // default value.
        deskZPos = new Vector2(EnvConfigMgr.me.envConfig.GetValueOrDefault().d_disFromCamera, EnvConfigMgr.me.envConfig.GetValueOrDefault().d_length + EnvConfigMgr.me.envConfig.GetValueOrDefault().d_disFromCamera);
        curInteractiveRoot = downPicsRoot; // 底部开始
        isBigShowing = false;

    }

    public void OnDestroy()
    {
        // Unsubscribing keeps the static event from calling into a destroyed manager.
        PQMLSocket.parsePhoneCommandEvent -= HandlePhoneOperate;
    }

    IEnumerator LoadServerImages()
    {
        if (effectTextures == null)
        {
            effectTextures = new List<Texture>();
        }
        // The list is emptied without destroying its textures; ServerCallBack then replaces the
        // list with the downloaded one.
        if (effectTextures.Count > 0)
        {
            effectTextures.Clear();
        }
        // Waits on the HttpManager coroutine, which reports through ServerCallBack. The current
        // source type goes with the request.
        yield return HttpManager.me.GetPicList(NetManager.me.tableId,PhoneMgr.me.getImeiNumer,showImageFromType,ServerCallBack);
    }

    IEnumerator LoadServerDefaultImages()
    {
        if (effectTextures == null)
        {
            effectTextures = new List<Texture>();
        }
        if (effectTextures.Count > 0)
        {
            effectTextures.Clear();
        }
        // Fallback request without a source type; it reports through the same callback, so a
        // second failure starts another default request.
        yield return HttpManager.me.GetDefaultPicList(NetManager.me.tableId,ServerCallBack);
    }

    void ServerCallBack(bool status, List<Texture> textures)
    {
        if (status)
        {
            effectTextures = textures;
            // An empty or null result sets the status back to Start, so the next Launch fetches
            // again.
            if (effectTextures == null || effectTextures.Count < 1)
            {
                needCheckRes = CheckResStatus.Start;
            }
            else
            {
                needCheckRes = CheckResStatus.End;
                Debug.Log("同步资源结束:   " + effectTextures.Count);
                if (PhoneMgr.me.hasPhone)
                {
                    // Forced so the rings are placed and spawned at the position saved when the
                    // fetch began, even if the phone is standing.
                    Launch(lastPhonePos,true);
                    StartCoroutine(me.OnShow());
                }
            }

        }
        else
        {
            Debug.Log("获取默认图片");
            // The status stays Checking here, so Launch will not start a parallel fetch while the
            // default list loads.
            StartCoroutine(LoadServerDefaultImages());
        }
    }

    private Vector3 lastPhonePos;
    private Queue<Vector3> cachedPhonePos;
    /// <summary>
    /// Called on every phone detection. While the phone stays standing and the rings exist, it does
    /// nothing unless forcedLaunch is set. It also skips while a change tween is running.
    /// </summary>
    public void Launch(Vector3 pos,bool forcedLaunch=false)
    {
        // Runs on every call, before any resource or spawn check.
        controller.StartShow(pos);
        if (needCheckRes == CheckResStatus.Start)
        {
            Debug.Log("开始同步资源");
            // ServerCallBack later launches at this saved position once the textures arrive.
            lastPhonePos = pos;
            needCheckRes = CheckResStatus.Checking;
            StartCoroutine(LoadServerImages());
        }
        // The rings are only placed when textures are loaded and no change tween or swap is
        // running, and only when the call is forced, nothing is spawned yet, or the phone is not
        // standing.
        if (needCheckRes == CheckResStatus.End && (forcedLaunch || !spawned || !PhoneMgr.me.phoneStanding) && tweenChangeCount == 0 && !isTween)
        {
            // Assigning to a Vector2 drops the screen depth, so the z of 0 fed to the effect
            // camera is replaced by the phone's z afterwards.
            Vector2 pos2d = Camera.main.WorldToScreenPoint(pos);
            Vector3 worldPos = effectCamera.ScreenToWorldPoint(pos2d);
            worldPos.z = pos.z;
            root.localPosition = worldPos;
            // top is the pixel distance from the phone to the screen's upper edge. With a height
            // of 1080 and the phone at y 200, top is 880, the interactive ring goes to y 358.4
            // (200 + 0.18 * 880) and the other ring to y 772 (200 + 0.65 * 880).
            float top = Screen.height - pos2d.y;

            Vector3 bottomWorldPos = effectCamera.ScreenToWorldPoint(new Vector3(pos2d.x, pos2d.y+top*0.18f));
            bottomWorldPos.z = pos.z;
            curInteractiveRoot.parent.localPosition = root.InverseTransformPoint(bottomWorldPos);

            // The circle follows the ring that currently takes interaction.
            circleParent.localPosition = curInteractiveRoot.parent.localPosition;

            Vector3 upWorldPos = effectCamera.ScreenToWorldPoint(new Vector3(pos2d.x, pos2d.y+top*0.65f));
            upWorldPos.z = pos.z;
            // Whichever ring is not interactive is placed at the upper point.
            if (curInteractiveRoot == downPicsRoot)
            {
                upPicsRoot.parent.localPosition = root.InverseTransformPoint(upWorldPos);
            }
            else
            {
                downPicsRoot.parent.localPosition = root.InverseTransformPoint(upWorldPos);
            }
            // Items are built only once per spawn cycle; later launches only move the rings until
            // RemoveAll clears spawned.
            if (!spawned)
            {
                spawned = true;
                curSelectedItem = null;
                curItemsGroup = 0;
                curGroupStartIndex = curGroupEndIndex = 0;
                if (posInter == null)
                {
                    posInter = new Dictionary<RotateItemPosType, List<PicInfo>>();
                }
                else
                {
                    posInter.Clear();
                }

                if (allRotateItems == null)
                {
                    allRotateItems = new List<RotateItem>();
                }
                else
                {
                    allRotateItems.Clear();
                }

                // 生成
                GameObject templateGo = Resources.Load<GameObject>("Prefab/PicItem");
                if (templateGo)
                {
                    Vector3 localPos = new Vector3(), upLocalPos = new Vector3();
                    localPos.y = 0;

                    // The down ring has 6 slots, 60 degrees apart, at radius downRaduis.
                    // Subtracting 90 puts slot 0 at x 0, z -downRaduis, and its item rotation of
                    // -angle + 180 gives 180 for slot 0 and 120 for slot 1.
                    float angleStep = 60;
                    float angle = 0.0f;
                    List<PicInfo> inters = new List<PicInfo>();
                    int needTextureIndex = 0;
                    for (int i = 0; i < 6; i++)
                    {
                        // The wrap check runs before use, so the index always stays below
                        // effectTextures.Count, which is at least 1 once the status is End.
                        if (needTextureIndex >= effectTextures.Count)
                        {
                            needTextureIndex = 0;
                        }
                        PicInfo itemInter = new PicInfo();
                        localPos.x = downRaduis * Mathf.Cos((angle - 90.0f) * Mathf.Deg2Rad);
                        localPos.z = downRaduis * Mathf.Sin((angle - 90.0f) * Mathf.Deg2Rad);
                        GameObject bg = Instantiate(templateGo, downPicsRoot);
                        RotateItem script = bg.GetComponent<RotateItem>();
                        script.OnSpawn(needTextureIndex, -angle + 180, localPos, i, RotateItemPosType.DOWN, true);
                        // centet obj
                        GameObject bg2 = Instantiate(bg, downPicsRoot);

                        // bg2 is cloned from the already spawned bg and spawned again with the
                        // last argument false, so every down slot holds two items at the same
                        // place; the clone's name gets a 2 suffix.
                        RotateItem script2 = bg2.GetComponent<RotateItem>();
                        script2.OnSpawn(needTextureIndex, -angle + 180, localPos, i, RotateItemPosType.DOWN, false);
                        bg2.name += "2";
                        itemInter.angle = -angle + 180;
                        itemInter.localPos = localPos;
                        inters.Add(itemInter);
                        angle += angleStep;
                        needTextureIndex++;
                        allRotateItems.Add(script);
                        allRotateItems.Add(script2);
                    }
                    // With 4 textures, the down indices are 0,1,2,3,0,1 and needTextureIndex ends
                    // at 2, giving an end index of 1. With 6 or more textures, the end index is 5.
                    curGroupEndIndex = needTextureIndex - 1;
                    posInter.Add(RotateItemPosType.DOWN, inters);

                    List<PicInfo> upInters = new List<PicInfo>();
                    angleStep = 30;
                    angle = 0.0f;
                    // The up ring has 12 slots, 30 degrees apart, at radius upRaduis. Texture
                    // indices continue from the down ring, so with 4 textures the up ring starts
                    // at 2,3,0,1.
                    for (int i = 0; i < 12; i++)
                    {
                        if (needTextureIndex >= effectTextures.Count)
                        {
                            needTextureIndex = 0;
                        }
                        var itemInter = new PicInfo();
                        upLocalPos.x = upRaduis * Mathf.Cos((angle - 90.0f) * Mathf.Deg2Rad);
                        upLocalPos.z = upRaduis * Mathf.Sin((angle - 90.0f) * Mathf.Deg2Rad);
                        GameObject bg = Instantiate(templateGo, upPicsRoot);
                        RotateItem script = bg.GetComponent<RotateItem>();
                        script.OnSpawn(needTextureIndex, -angle + 180, upLocalPos, i, RotateItemPosType.UP, true);
                        itemInter.angle = -angle + 180;
                        itemInter.localPos = upLocalPos;
                        upInters.Add(itemInter);
                        angle += angleStep;
                        needTextureIndex++;
                        allRotateItems.Add(script);
                    }
                    posInter.Add(RotateItemPosType.UP, upInters);
                    // Both rings stay hidden until OnShow activates them. With this spawn,
                    // allRotateItems holds 24 items: 12 on each root.
                    upPicsRoot.gameObject.SetActive(false);
                    downPicsRoot.gameObject.SetActive(false);
                    canParseCommand = true;
                }
            }
        }
    }
    public IEnumerator OnShow()
    {
        upPicsRoot.gameObject.SetActive(true);
        downPicsRoot.gameObject.SetActive(true);
        // Waits until a spawn has completed, because CrossAlpha iterates allRotateItems, which
        // only exists after the spawn.
        while (!canParseCommand)
        {
            yield return null;
        }

        CrossAlpha();

        foreach (RotateSelf t in _rotateSelves)
        {
            t.StartRotate();
        }

        cyclinderDown.SetActive(true);
        cyclinderUp.SetActive(true);
    }

    private bool spawned;
    private Vector3 upOriginPos;
    private Vector3 downOriginPos;
    private Vector2 deskZPos;
    private List<RotateItem> allRotateItems;
    public bool isBigShowing;

    /// <summary>
    /// 手机离开
    /// </summary>
    public void RemoveAll(bool setDefaultImageForm = false)
    {

        // Does nothing unless items were spawned, so calling it again is harmless.
        if (spawned)
        {
            spawned = false;
            cyclinderDown.SetActive(false);
            cyclinderUp.SetActive(false);
            foreach (RotateSelf t in _rotateSelves)
            {
                t.StopRotate();
            }
            // Children are destroyed from last to first because each DestroyImmediate removes the
            // child at once and shifts the indices after it.
            for (int i = upPicsRoot.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(upPicsRoot.GetChild(i).gameObject);
            }

            upPicsRoot.parent.localPosition = upOriginPos;
            upPicsRoot.parent.localScale = new Vector3(1f, 1.2f, 1f);
            // The up parent gets a 14 degree tilt on x while the down parent below goes back to
            // identity, undoing any rotations swapped by change commands.
            upPicsRoot.parent.localRotation = Quaternion.Euler(14, 0, 0);

            for (int i = downPicsRoot.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(downPicsRoot.GetChild(i).gameObject);
            }
            downPicsRoot.parent.localPosition = downOriginPos;

            downPicsRoot.parent.localScale = new Vector3(1f, 1.2f, 1f);
            downPicsRoot.parent.localRotation = Quaternion.identity;

            // Clearing the counter lets Launch and change commands run again even if item tweens
            // were cut off by the destroy.
            tweenChangeCount = 0;
            if (setDefaultImageForm)
            {
                // Only a default reset also forces a new fetch and restores the ppt source.
                needCheckRes = CheckResStatus.Start;
                showImageFromType = "ppt";
            }

            curInteractiveRoot = downPicsRoot;
            circleParent.localPosition = downOriginPos;
            circleParent.localScale = new Vector3(1f, 1.2f, 1f);
        }
    }

    public PicInfo GetPicInfoByPosAndIndex(RotateItemPosType type, int index)
    {
        // Returns null when the ring type has no entry or the index is not below its slot count.
        if (posInter.ContainsKey(type))
        {
            if (index < posInter[type].Count)
            {
                return posInter[type][index];
            }
        }
        return null;
    }

    public void UpdateByPhone()
    {
        // Each registered rotator advances once per call, including a centre object's rotator if
        // OnShow-time code has added one.
        foreach (RotateSelf t in _rotateSelves)
        {
            t.UpdateRotate();
        }

        // While the console transform has children, only the interactive ring is shown; otherwise
        // the other ring is shown again. The activeSelf checks avoid redundant SetActive calls.
        if (CameraDeviceMgr.instance.consoleTransform.childCount > 0)
        {
            if (curInteractiveRoot == downPicsRoot)
            {
                if (upPicsRoot.gameObject.activeSelf)
                {
                    upPicsRoot.gameObject.SetActive(false);
                }
            }
            else
            {
                if (downPicsRoot.gameObject.activeSelf)
                {
                    downPicsRoot.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            if (curInteractiveRoot == downPicsRoot)
            {
                if (!upPicsRoot.gameObject.activeSelf)
                {
                    upPicsRoot.gameObject.SetActive(true);
                }
            }
            else
            {
                if (!downPicsRoot.gameObject.activeSelf)
                {
                    downPicsRoot.gameObject.SetActive(true);
                }
            }
        }
    }

    public void DestroyCenter()
    {
        if (curCenterObj != null)
        {
            RotateSelf objRotate = curCenterObj.GetComponent<RotateSelf>();
            objRotate.StopRotate();
            // The rotator is removed from the list before its object is destroyed, so
            // UpdateByPhone and OnShow no longer iterate it.
            _rotateSelves.Remove(objRotate);
            DestroyImmediate(curCenterObj);
            curCenterObj = null;
            curSelectedItem = null;
        }
    }

    public void ProcessPhoneByMan(string op)
    {

    }

    private void HandlePhoneOperate(Command data)
    {
        if (!canParseCommand)
        {
            return;
        }
        // The message is serialised to JSON and parsed again to map it onto PhoneCommandMsg;
        // status selects the branch and id carries its argument.
        PhoneCommandMsg phoneData = JsonMapper.ToObject<PhoneCommandMsg>(data.msg.ToJson());
        string keyWord = phoneData.status;
        if (keyWord.CompareTo("scroll") == 0)
        {
            // Both signs of id act the same here and 0 does nothing. For id -8, index is 8, the
            // group is (8 - 1) / 6 = 1 and the ring angle is 60 * (7 % 6) = 60.
            int index = Mathf.Abs(phoneData.id);
            if (phoneData.id < 0)
            {
                if (curSelectedItem != null)
                {
                    curItemsGroup = (index - 1) / 6;
                    CenterSelectedMgr.me.HandleChangeTexture(index, 1, false);
                }
                else
                {
                    float angle = 60 * ((index - 1) % 6);
                    curInteractiveRoot.DOLocalRotate(new Vector3(0, angle, 0), 0.3f);
                }
            }
            else if (phoneData.id > 0)
            {
                if (curSelectedItem != null)
                {
                    curItemsGroup = (index - 1) / 6;
                    CenterSelectedMgr.me.HandleChangeTexture(index, 1, false);
                }
                else
                {
                    float angle = 60 * ((index - 1) % 6);
                    curInteractiveRoot.DOLocalRotate(new Vector3(0, angle, 0), 0.3f);
                }
            }
        }
        else if (keyWord.CompareTo("change") == 0)
        {
            // A change is ignored while item tweens or the parent swap from an earlier change are
            // still running.
            if (tweenChangeCount == 0 && !isTween)
            {
                // The interactive ring's rotation is reset before items are re-textured, so the
                // swap starts from angle 0.
                curInteractiveRoot.localRotation = Quaternion.Euler(0, 0, 0);
                if (CameraDeviceMgr.instance.consoleTransform.childCount ==0)
                {
                    isTween = true;
                    // One completion is expected for each child of both rings: each item's
                    // TweenMove decrements this count when its rotation ends.
                    tweenChangeCount = downPicsRoot.childCount + upPicsRoot.childCount;
                    Debug.Log("curItem Group: " + phoneData.id);
                    curItemsGroup = phoneData.id;
                    // A down parent above local y 5 gets the Down tween for its items and becomes
                    // the interactive ring; otherwise the up ring takes that role and its items
                    // tween Down.
                    if (downPicsRoot.parent.localPosition.y > 5f)
                    {
                        for (int i = 0; i < downPicsRoot.childCount; i++)
                        {
                            RotateItem item = downPicsRoot.GetChild(i).GetComponent<RotateItem>();
                            item.TweenMove(RotateItemTween.Down, curItemsGroup);
                        }

                        for (
                            int i = 0;
                            i < upPicsRoot.childCount;
                            i++)
                        {
                            RotateItem item = upPicsRoot.GetChild(i).GetComponent<RotateItem>();
                            item.TweenMove(RotateItemTween.Up, curItemsGroup);
                        }

                        curInteractiveRoot = downPicsRoot;
                    }
                    else
                    {
                        for (int i = 0; i < upPicsRoot.childCount; i++)
                        {
                            RotateItem item = upPicsRoot.GetChild(i).GetComponent<RotateItem>();
                            item.TweenMove(RotateItemTween.Down, curItemsGroup);
                        }

                        for (
                            int i = 0;
                            i < downPicsRoot.childCount;
                            i++)
                        {
                            RotateItem item = downPicsRoot.GetChild(i).GetComponent<RotateItem>();
                            item.TweenMove(RotateItemTween.Up, curItemsGroup);
                        }

                        curInteractiveRoot = upPicsRoot;
                    }

                    // The two parents trade world positions over easeTime, and only the down
                    // parent's tween clears isTween. Their local rotations are exchanged
                    // immediately below.
                    Vector3 temp = upPicsRoot.parent.position;
                    upPicsRoot.parent.DOMove(downPicsRoot.parent.position, easeTime).SetEase(tweenEaseType);
                    downPicsRoot.parent.DOMove(temp, easeTime).SetEase(tweenEaseType).OnComplete(() =>
                    {
                        isTween = false;
                    });

                    Quaternion tempRotate = downPicsRoot.parent.localRotation;
                    downPicsRoot.parent.localRotation = upPicsRoot.parent.localRotation;
                    upPicsRoot.parent.localRotation = tempRotate;
                }
                else
                {
                    // While the console has children, the interactive ring only swaps textures in
                    // place, with no movement and no tween counter.
                    curItemsGroup = phoneData.id;
                    var items = curInteractiveRoot.GetComponentsInChildren<RotateItem>();
                    foreach (RotateItem item in items)
                    {
                        item.ChangeTextureDirect(RotateItemTween.Down, curItemsGroup);
                    }
                }
            }
        }
        else if (keyWord.CompareTo("click") == 0)
        {
            // The phone id is 1-based, so id 3 matches the first visible item with curShowIndex 2.
            // The break makes sure only one item is centred.
            int index = phoneData.id - 1;

            var items = curInteractiveRoot.GetComponentsInChildren<RotateItem>();
            foreach (RotateItem item in items)
            {
                if (!item.hiden)
                {
                    if (item.curShowIndex == index)
                    {
                        // 设置图片
                        me.DestroyCenter();
                        // The old centre is destroyed and the interactive ring's rotation is
                        // restarted before the item shows itself in the centre.
                        me.ChangeTweenOnSelected(true);
                        item.ShowCenterByClient();
                        break;
                    }
                }

            }
        }
        else if (keyWord.CompareTo("tosmall") == 0)
        {
            // Restores textures for the current group on both rings, Down on the interactive ring
            // and Up on the other, before hiding the centre view.
            if (CenterSelectedMgr.me != null)
            {
                var items = curInteractiveRoot.GetComponentsInChildren<RotateItem>();
                foreach (RotateItem item in items)
                {
                    item.ChangeTextureDirect(RotateItemTween.Down, curItemsGroup);
                }

                if (curInteractiveRoot == downPicsRoot)
                {
                    items = upPicsRoot.GetComponentsInChildren<RotateItem>();
                }
                else
                {
                    items = downPicsRoot.GetComponentsInChildren<RotateItem>();
                }

                foreach (RotateItem item in items)
                {
                    item.ChangeTextureDirect(RotateItemTween.Up, curItemsGroup);
                }

                CenterSelectedMgr.me.HideByClient();
            }
        }
        else if (keyWord.CompareTo("switch") == 0)
        {
            // An id of 1 selects ppt and any other id selects images.
            if (phoneData.id == 1)
            {
                showImageFromType = "ppt";
                // The reset is called with false, so RemoveAll keeps the source just chosen
                // instead of putting ppt back.
                ResetImagesPic();
            }
            else
            {
                showImageFromType = "images";
                ResetImagesPic();
            }
        }
    }

    public void ResetImagesPic(bool setDefaultImageForm = false)
    {
        // Start makes the next Launch fetch the textures again for the current source.
        needCheckRes = CheckResStatus.Start;
        RemoveAll(setDefaultImageForm);
        if (effectTextures != null)
        {
            foreach (Texture texture in effectTextures)
            {
                // The old textures are destroyed here, because LoadServerImages only clears the
                // list.
                DestroyImmediate(texture);
            }
        }

        effectTextures = null;
        // Commands are ignored until the next spawn sets this flag again.
        canParseCommand = false;
    }

    public void ChangeTweenOnSelected(bool state)
    {
        // Starts or stops the rotator on whichever ring is currently interactive.
        if (curInteractiveRoot != null)
        {
            RotateSelf objRotate = curInteractiveRoot.GetComponent<RotateSelf>();
            if (state)
            {
                objRotate.StartRotate();
            }
            else
            {
                objRotate.StopRotate();
            }
        }
    }

    public void CrossAlpha()
    {
        foreach (RotateItem t in allRotateItems)
        {
            t.DOCrossAlpha();
        }
    }
}
