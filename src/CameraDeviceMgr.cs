/*
 * Runs the main scene: it places the camera and desk from the environment config, starts the
 * meeting camera pipeline and the network, and then hands each new camera frame and the detected
 * phone and computer positions to the phone and brainstorm managers. Awake sets the screen
 * resolution and the static instance, then loads the config. Start initializes PQMeeting, the
 * phone output and the network, and waits three seconds. It then runs
 * PQMeeting.instance.InitCamera on a worker thread and launches StartShow. StartShow waits until
 * get_init_status reports 1, then calls Process with ProcessCall as its callback at the end of
 * every frame. Update pumps the network, phone and brainstorm updates each frame, and OnDestroy
 * stops the coroutines and shuts down the pipeline and the network.
 */
using LordeTra.MettingPro;
using RenderHeads.Media.AVProVideo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraDeviceMgr : MonoBehaviour {
    static CameraDeviceMgr m_instance;
    /// <summary>
    /// Set in Awake; it is null until an instance has woken.
    /// </summary>
    public static CameraDeviceMgr instance{
        get { return m_instance; }
    }
    public Canvas videoCanvas;
    public Transform phoneEffect;

    public Transform consoleTransform;

    public RawImage camera_Tex;
    WebCamDevice[] _webCamDevices;
    bool hasWebCamDevice = false;
    WebCamTexture curPlayCameraTex;

    public Transform debugImage;

    public MeshRenderer desk;
    public Transform centerSelectRootPos;

    //客户端提交的参数
    PQMEETING_DATA data;
    /// <summary>
    /// The phone id from the last GetPhoneInfo call, which is passed back in on the next call; -1
    /// means no phone is being tracked.
    /// </summary>
    int curPhoneId = -1;
    /// <summary>
    /// The same scheme for the computer: the last id from GetComputerInfo is fed back in, and -1
    /// means none.
    /// </summary>
    int curComputerId = -1;
    /// <summary>
    /// Receives each frame's raw bytes, so pmData must hold at least 1920 * 1080 * 3 = 6,220,800
    /// bytes for this RGB24 format.
    /// </summary>
    Texture2D rawImageTex;
    bool alreadyCheckComputer = false;
    /// <summary>
    /// Passed unchanged to every Process call; nothing here changes it from 0.
    /// </summary>
    int debugShowImage = 0;//0不显示任何信息，1不显示信息, 2显示某块，3显示全部


    System.Threading.Thread init_Thread;
    
    /// <summary>
    /// True once SendToPhoneShow(1) has gone out. It pairs the show and hide messages so each is
    /// sent once per change.
    /// </summary>
    bool sendToPhoneStartShow = false;
    public GameObject BgWall;

    public MediaPlayer media;

    public float phoneVOffset = 6;

    // Use this for initialization
    private void Awake()
    {
        // Forces a fullscreen 3840x2160 window at start-up, whatever the display reports.
        Screen.SetResolution(3840, 2160, true);
        m_instance = this;


        // If the config file is missing, envConfig stays null, and CheckCameraAndDesk then leaves
        // the camera and desk where the scene placed them.
        if (!EnvConfigMgr.me.Init()) {
            Debug.Log("初始化配置失败，请检查配置");
        }
        
    }

    IEnumerator Start () {
        PQMeeting.instance.Init();
        // Stays hidden until StartShow sees the camera pipeline ready.
        media.gameObject.SetActive(false);
        
        CheckCameraAndDesk();

        // 让远程视频画面输出到游戏场景 使用canvas rawimage方式
        PhoneMgr.me.Init(videoCanvas, videoCanvas.worldCamera, phoneEffect);

        data = new PQMEETING_DATA();
        rawImageTex = new Texture2D(1920, 1080, TextureFormat.RGB24, false);

        NetManager.me.InitNetwork(string.Empty, 3392, null);
        //等待没有初始化无效数据设置,这是个延时，可能让摄像机数据出问题？
        yield return new WaitForSeconds(3);
        // InitCamera runs off the main thread so camera start-up doesn't block frames; StartShow
        // learns that it finished only by polling get_init_status.
        init_Thread = new System.Threading.Thread(PQMeeting.instance.InitCamera);
        init_Thread.Start(); 

        media.Events.AddListener(HandleMediaEvent);

        StartCoroutine(StartShow());
    }

    private void HandleMediaEvent(MediaPlayer player, MediaPlayerEvent.EventType e, ErrorCode error)
    {
        if (e == MediaPlayerEvent.EventType.FinishedPlaying)
        {
            // When the clip finishes, the player seeks to a fixed position instead of being left
            // at the end.
            player.Control.SeekFast(40000);
        }
        else if (e == MediaPlayerEvent.EventType.FirstFrameReady)
        {
            // The background wall is switched on once the video has a frame to show.
            BgWall.SetActive(true);
        }
    }

    void CheckCameraAndDesk() {
        // Without a loaded config, the camera and desk are not touched.
        if (EnvConfigMgr.me.envConfig.HasValue)
        {
            EnvConfigMgr.EnvConfig config = EnvConfigMgr.me.envConfig.Value;

            Camera.main.transform.position = new Vector3(0, config.c_height, 0);
            Camera.main.transform.rotation = Quaternion.Euler(config.c_pitch, 0, 0);
            Camera.main.fieldOfView = config.c_fov;

            // Width and length are divided by 10 before they become the x and z scale; for
            // example, a d_width of 20 gives an x scale of 2.
            desk.transform.localScale = new Vector3(config.d_width / 10, 1, config.d_length / 10);
            // The z position adds half the desk length to d_disFromCamera; for example, a length
            // of 1.2 and a distance of 0.5 give z = 1.1.
            desk.transform.localPosition = new Vector3(config.d_horizonOffset, config.d_height, config.d_length / 2 + config.d_disFromCamera);
            // The picture-effect root takes the same local position as the desk.
            PicsEffectMgr.me.root.transform.localPosition = desk.transform.localPosition;
        }
        
    }

    IEnumerator StartShow(){
        // Any status other than 1 keeps this waiting, including the -1, -2 and 0 codes that
        // ClientConnectInfo reports as failures.
        while (PQMeeting.instance.get_init_status != 1)
        {
            yield return new WaitForEndOfFrame();
        }
        media.gameObject.SetActive(true);
        debugImage.gameObject.SetActive(false);
        // Loops for the object's lifetime; StopAllCoroutines in OnDestroy ends it.
        while (true) {
            yield return new WaitForEndOfFrame();
            PQMeeting.instance.Process(ProcessCall,debugShowImage);
        }
    }

    void ProcessCall() {
        // A null value means no frame is ready yet, and the callback does nothing.
        PQMEETING_DATA? getValue = PQMeeting.instance.imageData;
        if (getValue == null)
        {
            return;
        }
        
        if (getValue.Value.pmData != null)
        {
            rawImageTex.LoadRawTextureData( getValue.Value.pmData);
            rawImageTex.Apply();
            camera_Tex.texture = rawImageTex;

            int status;

            Vector2 phonePos;
            Vector2 computerPos;

            // The returned id replaces the stored one, and -1 means no phone was found in this
            // frame.
            curPhoneId = PQMeeting.instance.GetPhoneInfo(out phonePos,out status, curPhoneId);
            if (curPhoneId != -1)
            {
                // A standing phone is forwarded with a callback that announces the phone list, and
                // its position is kept for use while the big picture shows.
                if (PhoneMgr.me.phoneStanding) {
                    PhoneMgr.me.GetPhonePosByAI(phonePos, status, GetPhonePosByAI);
                    lastPhonePos = phonePos;
                }
                else if (PhoneMgr.me.hasPhone)
                {
                    // While the enlarged centre picture shows, the last standing position is sent
                    // instead of the fresh one.
                    if (PicsEffectMgr.me.isBigShowing)
                    {
                        phonePos = lastPhonePos;
                    }
                    PhoneMgr.me.GetPhonePosByAI(phonePos, status, null);
                    
                }
            }
            else
            {
                // With no phone detected, the phone is cleared only when it isn't standing and no
                // big picture is showing.
                if (!PhoneMgr.me.phoneStanding && !PicsEffectMgr.me.isBigShowing)
                {
                    RemovePhone(false);
                }
                
            }
            
            float dir;
            float width;
            curComputerId = PQMeeting.instance.GetComputerInfo(out computerPos, out status,out dir, out width, curComputerId);

            if (curComputerId != -1)
            {
                alreadyCheckComputer = true;
                
                // Detection coordinates are flipped on both axes into screen pixels; at 3840x2160,
                // computerPos (0.25, 0.1) maps to (2880, 1944).
                Vector2 touchPoint = new Vector2(Screen.width * (1-computerPos.x), Screen.height * (1-computerPos.y));
                BrainStormMgr.me.UpdateComputerPos(touchPoint, dir, width);
            }
        }
        
    }

    /// <summary>
    /// Callback passed to GetPhonePosByAI. Whatever hasPhone is, only the first call after a reset
    /// sends SendToPhoneShow(1).
    /// </summary>
    void GetPhonePosByAI(bool hasPhone)
    {
        if (!sendToPhoneStartShow)
        {
            Debug.Log("显示列表");
            sendToPhoneStartShow = true;
            NetManager.me.SendToPhoneShow(1);
        }
    }

    /// <summary>
    /// 清空phone
    /// </summary>
    public void RemovePhone(bool realremove = true)
    {
        PhoneMgr.me.RemovePhone(realremove);
        // The hide message goes out only if a show was announced. Resetting the flag lets the next
        // standing phone announce again.
        if (sendToPhoneStartShow)
        {
            sendToPhoneStartShow = false;
            NetManager.me.SendToPhoneShow(0);
        }
    }

    /// <summary>
    /// The position from the latest frame with a standing phone.
    /// </summary>
    private Vector2 lastPhonePos;

    // Update is called once per frame
    public void Update () {
        //控制命令的输出
        NetManager.me.ParseCommandsByBoot();
        // The frame time is shared by the network and phone updates.
        float dt = Time.deltaTime;

        NetManager.me.Update(dt);
        PhoneMgr.me.UpdateByCamera(dt);
        BrainStormMgr.me.UpdateByCamera();

        ClientConnectInfo.instance.UpdateByMain();

        // Left Shift+R reloads EnvConfig.xml and places the camera and desk again without a
        // restart.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.R))
        {
            ResetConfig();
        }

        // Escape quits the player; this has no effect in the editor.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    void ResetConfig() {
        //重新读取配置
        EnvConfigMgr.me.Init();
        // If the file has gone, Init clears the config, so this leaves the current placement
        // unchanged.
        CheckCameraAndDesk();
    }

    void OnDestroy() {
        // StartShow stops before the pipeline is stopped, so Process isn't called after Stop.
        StopAllCoroutines();
        //释放
        if (rawImageTex != null)
        {
            // The texture was created with new and isn't tied to an asset, so it is destroyed
            // explicitly.
            Destroy(rawImageTex);
        }
        PQMeeting.instance.Stop();
        NetManager.me.Close();
        if (media)
        {
            media.Events.RemoveAllListeners();
        }
    }

}
