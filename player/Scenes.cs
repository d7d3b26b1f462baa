// The host's part: builds scene 0 and scene 1 and the prefabs in code, the way Unity would load them
// from the project's scenes, with each field wired as the components read it. Pictures and sprites
// are blank placeholders (the renderer is not rebuilt).
using LordeTra;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Host.LoadScene runs these builders by index: 0 for the splash, 1 for the table.
    /// </summary>
    public static void Register()
    {
        Host.RegisterScene(0, BuildSplash);
        Host.RegisterScene(1, BuildTable);
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the local values, so localPos is measured from
    /// the parent. A null parent leaves a root object, which Host.LoadScene destroys on the next
    /// load and Dump lists.
    /// </summary>
    static GameObject Make(string name, Transform parent, Vector3 localPos = default(Vector3))
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        return go;
    }

    /// <summary>
    /// The RectTransform is given at creation, so the cast holds and anchoredPosition and sizeDelta
    /// place the object in canvas units.
    /// </summary>
    static GameObject MakeUI(string name, Transform parent, Vector2 pos, Vector2 size)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return go;
    }

    static T UI<T>(string name, Transform parent, Vector2 pos, Vector2 size) where T : Component
    {
        return MakeUI(name, parent, pos, size).AddComponent<T>();
    }

    static Text Label(string name, Transform parent, Vector2 pos, string text = "")
    {
        // Every label is 400 by 60, whatever its text.
        Text t = UI<Text>(name, parent, pos, new Vector2(400, 60));
        t.text = text;
        return t;
    }

    /// <summary>
    /// The button is 120 by 120 and its own Image becomes its image. The listener is what the
    /// player's click line reaches through onClick.Invoke.
    /// </summary>
    static Button MakeButton(string name, Transform parent, Vector2 pos, UnityEngine.Events.UnityAction onClick)
    {
        GameObject go = MakeUI(name, parent, pos, new Vector2(120, 120));
        Button b = go.AddComponent<Button>();
        b.image = go.AddComponent<Image>();
        b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// Sprites and pictures are empty assets whose names alone let Dump show which one is in use.
    /// </summary>
    static Sprite Sprite(string name) { return new Sprite { name = name }; }
    static Texture2D Picture(string name) { return new Texture2D(4, 4) { name = name }; }

    static Camera MakeCamera(string name, bool main)
    {
        GameObject go = Make(name, null);
        // Only the main camera carries the MainCamera tag, which Unity's Camera.main looks for.
        if (main) go.tag = "MainCamera";
        return go.AddComponent<Camera>();
    }

    /// <summary>
    /// The splash is one full-screen 3840 by 2160 raw image on a canvas of the same size. EntryBoot
    /// gets that image and the two splash pictures in order.
    /// </summary>
    static void BuildSplash()
    {
        MakeCamera("Main Camera", true);
        Canvas canvas = MakeUI("Canvas", null, Vector2.zero, new Vector2(3840, 2160)).AddComponent<Canvas>();
        RawImage image = UI<RawImage>("Splash", canvas.transform, Vector2.zero, new Vector2(3840, 2160));
        EntryBoot boot = Make("EntryBoot", null).AddComponent<EntryBoot>();
        boot.image = image;
        boot.imageList = new[] { Picture("splash_1"), Picture("splash_2") };
    }

    static void BuildTable()
    {
        Camera mainCamera = MakeCamera("Main Camera", true);
        Camera effectCamera = MakeCamera("Effect Camera", false);
        // An orthographic size of 10 makes the effect camera see 20 units from top to bottom.
        effectCamera.orthographic = true;
        effectCamera.orthographicSize = 10;

        // The desk: Unity's 10x10 plane, tagged Desk; the phone effect lies on it.
        GameObject deskGo = Make("Desk", null);
        deskGo.tag = "Desk";
        MeshRenderer desk = deskGo.AddComponent<MeshRenderer>();
        desk.sharedMaterial = new Material { name = "Desk" };
        // The box has zero height, so it covers only the surface.
        deskGo.AddComponent<BoxCollider>().size = new Vector3(10, 0, 10);
        // PhoneEffect is a child of the desk, so it moves with the desk. PhoneMgr's three effects
        // hang under it.
        Transform phoneEffect = Make("PhoneEffect", deskGo.transform).transform;

        // The camera picture and the background video.
        Canvas videoCanvas = MakeUI("VideoCanvas", null, Vector2.zero, new Vector2(3840, 2160)).AddComponent<Canvas>();
        videoCanvas.worldCamera = mainCamera;
        videoCanvas.planeDistance = 100;
        RawImage cameraTex = UI<RawImage>("CameraTex", videoCanvas.transform, Vector2.zero, new Vector2(3840, 2160));
        Transform debugImage = UI<Image>("DebugImage", videoCanvas.transform, Vector2.zero, new Vector2(640, 360)).transform;
        MediaPlayer media = Make("BgVideo", null).AddComponent<MediaPlayer>();
        GameObject bgWall = Make("BgWall", null);
        // The wall starts inactive; CameraDeviceMgr gets it through BgWall.
        bgWall.SetActive(false);
        // CenterSelectRoot sits 40 units up and 70 units ahead of the origin and is handed over as
        // centerSelectRootPos.
        Transform centerRoot = Make("CenterSelectRoot", null, new Vector3(0, 40, 70)).transform;

        // The UI canvas: console, brainstorm, connection info and settings.
        Transform ui = MakeUI("UICanvas", null, Vector2.zero, new Vector2(3840, 2160)).AddComponent<Canvas>().transform;
        Transform console = MakeUI("Console", ui, Vector2.zero, new Vector2(3840, 2160)).transform;

        // The picture rings: root, a parent for each ring, the circles and the cylinders.
        Transform root = Make("EffectsRoot", null).transform;
        Transform downParent = Make("DownRing", root).transform;
        // Both ring parents and the circle parent stretch y by 1.2, so a picture 10 tall under
        // them shows 12 tall.
        downParent.localScale = new Vector3(1f, 1.2f, 1f);
        Transform upParent = Make("UpRing", root, new Vector3(0, 10, 0)).transform;
        upParent.localScale = new Vector3(1f, 1.2f, 1f);
        // The up ring sits 10 units above the down ring and leans 14 degrees about x.
        upParent.localRotation = Quaternion.Euler(14, 0, 0);
        Transform downPics = Make("DownPics", downParent).transform;
        // The two picture roots get RotateSelf speeds of equal size and opposite sign, 0.2 and
        // -0.2.
        downPics.gameObject.AddComponent<RotateSelf>().speed = 0.2f;
        Transform upPics = Make("UpPics", upParent).transform;
        upPics.gameObject.AddComponent<RotateSelf>().speed = -0.2f;
        GameObject cylDown = Make("CylinderDown", downParent);
        GameObject cylUp = Make("CylinderUp", upParent);
        Transform circleParent = Make("Circles", root).transform;
        circleParent.localScale = new Vector3(1f, 1.2f, 1f);
        circleParent.gameObject.AddComponent<DelayCauss>();
        Transform[] circles = new Transform[3];
        // Three circles, Circle1 to Circle3, each get the circle sprite and start inactive. The
        // same array goes to CirclesController below.
        for (int i = 0; i < circles.Length; i++)
        {
            circles[i] = Make("Circle" + (i + 1), circleParent).transform;
            circles[i].gameObject.AddComponent<SpriteRenderer>().sprite = Sprite("circle");
            circles[i].gameObject.SetActive(false);
        }

        // Every field the managers read is set before any of them wakes, because Host.LoadScene
        // calls Awake only after the whole builder has run.
        GameObject managers = Make("Managers", null);
        CameraDeviceMgr cameraMgr = managers.AddComponent<CameraDeviceMgr>();
        cameraMgr.videoCanvas = videoCanvas;
        cameraMgr.phoneEffect = phoneEffect;
        cameraMgr.consoleTransform = console;
        cameraMgr.camera_Tex = cameraTex;
        cameraMgr.debugImage = debugImage;
        cameraMgr.desk = desk;
        cameraMgr.centerSelectRootPos = centerRoot;
        cameraMgr.BgWall = bgWall;
        cameraMgr.media = media;
        // HttpManager gets no fields here.
        managers.AddComponent<HttpManager>();

        PhoneMgr phoneMgr = managers.AddComponent<PhoneMgr>();
        // The three phone effects are children of PhoneEffect and start inactive.
        phoneMgr.handLeaveEffect = Make("HandLeaveEffect", phoneEffect);
        phoneMgr.handLeaveEffect_Bot = Make("HandLeaveEffectBot", phoneEffect);
        phoneMgr.haveHandEffect = Make("HaveHandEffect", phoneEffect);
        phoneMgr.handLeaveEffect.SetActive(false);
        phoneMgr.handLeaveEffect_Bot.SetActive(false);
        phoneMgr.haveHandEffect.SetActive(false);

        // CirclesController sits on the circles' own parent, beside DelayCauss.
        CirclesController circlesController = circleParent.gameObject.AddComponent<CirclesController>();
        circlesController.circles = circles;
        PicsEffectMgr pics = managers.AddComponent<PicsEffectMgr>();
        pics.effectCamera = effectCamera;
        // Both meshes are empty, named meshes; nothing is built into them here.
        pics.upMesh = new Mesh { name = "UpMesh" };
        pics.downMesh = new Mesh { name = "DownMesh" };
        pics.circleParent = circleParent;
        pics.upPicsRoot = upPics;
        pics.downPicsRoot = downPics;
        pics.root = root;
        pics.cyclinderDown = cylDown;
        pics.cyclinderUp = cylUp;
        pics.controller = circlesController;

        // Brainstorm: bubbles beside the laptop, then the list.
        BrainStormMgr brain = managers.AddComponent<BrainStormMgr>();
        // The bubble group is a 10 by 10 rectangle at the middle of the UI canvas.
        brain.bubbleGroupRect = (RectTransform)MakeUI("BubbleGroup", ui, Vector2.zero, new Vector2(10, 10)).transform;
        ScrollRect scroll = UI<ScrollRect>("MsgList", ui, new Vector2(-1500, 900), new Vector2(600, 1800));
        // The list content starts at zero size. The moving helper is a second child of the scroll
        // view, offset 30 left and 30 up.
        scroll.content = (RectTransform)MakeUI("Content", scroll.transform, Vector2.zero, Vector2.zero).transform;
        brain.msgListMovingHelper = (RectTransform)MakeUI("MovingHelper", scroll.transform, new Vector2(-30, 30), Vector2.zero).transform;
        brain.scroll = scroll;
        // The sprite order is two bubble sprites, then two list sprites.
        brain.sprites = new[] { Sprite("bubble_1"), Sprite("bubble_2"), Sprite("list_1"), Sprite("list_2") };
        brain.bubbleItemPrefab = MessagePrefab<BubbleItem>("BubbleItem");
        brain.brainItemPrefab = MessagePrefab<BrainItem>("BrainItem");
        // The list is wired fully and only then hidden, so it starts inactive.
        scroll.gameObject.SetActive(false);

        PadMgr pad = managers.AddComponent<PadMgr>();
        // PadItem is a prefab with a 480 by 270 raw image; the four pad pictures follow.
        pad.padItemPrefab = Host.CreatePrefab("PadItem");
        pad.padItemPrefab.AddComponent<RawImage>().rectTransform.sizeDelta = new Vector2(480, 270);
        pad.effectTexs = new Texture[] { Picture("pad_1"), Picture("pad_2"), Picture("pad_3"), Picture("pad_4") };

        // Connection info and the settings panel.
        ClientConnectInfo info = UI<ClientConnectInfo>("ClientConnectInfo", ui, new Vector2(1700, 1000), new Vector2(400, 100));
        // Index 0 is the lost-link sprite and index 1 is the linked one.
        info.status = new[] { Sprite("link_lost"), Sprite("link_ok") };
        info.selfTextName = Label("SelfName", info.transform, new Vector2(0, 0));
        info.clientTextName = Label("ClientName", info.transform, new Vector2(0, -60));
        info.image = UI<Image>("LinkIcon", info.transform, new Vector2(-250, 0), new Vector2(60, 60));
        // The tip sits under the UI canvas, not under ClientConnectInfo, 900 below the middle. Its
        // label is its child.
        info.connectTip = MakeUI("ConnectTip", ui, new Vector2(0, -900), new Vector2(1600, 120));
        info.tipText = Label("TipText", info.connectTip.transform, Vector2.zero);

        SettingPanel panel = UI<SettingPanel>("SettingPanel", ui, Vector2.zero, new Vector2(1200, 800));
        // The panel's sprites run edit, save, client lost, client ok, and the edit button starts
        // on the edit one.
        panel.sprites = new[] { Sprite("edit"), Sprite("save"), Sprite("client_lost"), Sprite("client_ok") };
        panel.clientImage = UI<Image>("ClientIcon", panel.transform, new Vector2(-300, 0), new Vector2(60, 60));
        panel.clientName = Label("PanelClientName", panel.transform, new Vector2(0, 0));
        panel.selfIpText = Label("SelfIp", panel.transform, new Vector2(0, 100));
        panel.selfName = UI<InputField>("SelfNameInput", panel.transform, new Vector2(0, 200), new Vector2(400, 60));
        panel.selfName.textComponent = Label("SelfNameText", panel.selfName.transform, Vector2.zero);
        // Each button calls a panel method directly, so the player's click EditBtn, CloseBtn or
        // QuitBtn reaches HandleEditorBtn, HandleClosePanel or HandleQuitBtn.
        panel.editBtn = MakeButton("EditBtn", panel.transform, new Vector2(300, 200), panel.HandleEditorBtn);
        panel.editBtn.image.sprite = panel.sprites[0];
        MakeButton("CloseBtn", panel.transform, new Vector2(500, 350), panel.HandleClosePanel);
        MakeButton("QuitBtn", panel.transform, new Vector2(0, -300), panel.HandleQuitBtn);
        info.settingPanel = panel;
        // The panel is hidden after its wiring. Its buttons are found by a click line only once it
        // is active, since Find sees active objects only.
        panel.gameObject.SetActive(false);
        // SettingBtn stays on the UI canvas, outside the panel, and calls ClientConnectInfo's
        // HanldeSettingBtn.
        MakeButton("SettingBtn", ui, new Vector2(1800, -1000), info.HanldeSettingBtn);

        Transform orbitCenter = Make("OrbitCenter", null, new Vector3(0, 0, 80)).transform;
        // Orbit starts 20 units along x from its target OrbitCenter; both are 80 units ahead.
        TestRotate orbit = Make("Orbit", null, new Vector3(20, 0, 80)).AddComponent<TestRotate>();
        orbit.target = orbitCenter;

        // The prefabs are registered inside the scene build, so they exist as resources before any
        // behaviour of scene 1 wakes.
        RegisterPrefabs();
    }

    /// <summary>
    /// Builds a prefab asset with a background Image, a typing Text, and User and Time labels,
    /// starting at zero scale. It wires those four into T when T is BubbleItem or BrainItem; for
    /// any other T the parts are made but left unwired.
    /// </summary>
    static GameObject MessagePrefab<T>(string name) where T : MonoBehaviour
    {
        GameObject go = Host.CreatePrefab(name);
        Image bg = go.AddComponent<Image>();
        go.transform.localScale = Vector3.zero;
        Text text = Label("Text", go.transform, Vector2.zero);
        TypewriterEffect typewriter = text.gameObject.AddComponent<TypewriterEffect>();
        typewriter.charsPerSecond = 0.05f;
        Text user = Label("User", go.transform, new Vector2(0, 60));
        // User and Time share the same spot, 60 above the text.
        Text time = Label("Time", go.transform, new Vector2(0, 60));
        // When T is BubbleItem the block below wires it; when T is BrainItem, the GetComponent
        // lookup after it does.
        BubbleItem bubble = go.AddComponent<T>() as BubbleItem;
        if (bubble != null)
        {
            bubble.bg = bg;
            bubble.typewriter = typewriter;
            bubble.user = user;
            bubble.time = time;
        }
        BrainItem item = go.GetComponent<BrainItem>();
        if (item != null)
        {
            item.bg = bg;
            item.typewriter = typewriter;
            item.user = user;
            item.time = time;
        }
        return go;
    }

    static void RegisterPrefabs()
    {
        // Prefab/PicItem: a ring picture; child 0 is the reflection that the down ring shows.
        GameObject item = Host.CreatePrefab("PicItem");
        RotateItem rotateItem = item.AddComponent<RotateItem>();
        rotateItem.meshFilter = item.AddComponent<MeshFilter>();
        rotateItem.mp = item.AddComponent<MeshRenderer>();
        rotateItem.mp.sharedMaterial = new Material { name = "PicItem" };
        // Reflection is made before CoverMesh and Cover so that it stays child 0 of PicItem.
        Make("Reflection", item.transform);
        rotateItem.coverFilter = Make("CoverMesh", item.transform).AddComponent<MeshFilter>();
        rotateItem.cover = Make("Cover", item.transform);
        // The path is the key LoadResource matches exactly; an unregistered path gives null there.
        Host.RegisterResource("Prefab/PicItem", item);

        // Prefab/CenterSelected: the enlarged picture, which a touch can hit.
        GameObject center = Host.CreatePrefab("CenterSelected");
        center.AddComponent<MeshFilter>();
        center.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "CenterSelected" };
        // The box is 10 by 10 across and 0.1 thick.
        center.AddComponent<BoxCollider>().size = new Vector3(10, 0.1f, 10);
        // Wiggle is turned on for the enlarged picture's RotateSelf; its speed is not set here.
        center.AddComponent<RotateSelf>().wiggle = true;
        center.AddComponent<CenterSelectedMgr>();
        Host.RegisterResource("Prefab/CenterSelected", center);
    }
}
