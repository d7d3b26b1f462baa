/*
 * Shows this machine's name, the connected client's name and link status, and a connection tip.
 * Awake restores the saved name or falls back to the host name, starts a 60-second countdown and
 * schedules CheckDevice every 2 seconds. CheckDevice reports camera and touch failures from
 * PQMeeting, and once the stage reaches End it prompts the user to start the phone app.
 * UpdateByMain, called from CameraDeviceMgr.Update, moves the stage from Checking to End.
 * ChangeStatus restarts or cancels the countdown as the client disconnects or connects.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClientConnectInfo : MonoBehaviour {

    public static ClientConnectInfo instance;
    /// <summary>
    /// Index 0 is the disconnected sprite and index 1 the connected one, as ChangeStatus uses them.
    /// </summary>
    public Sprite[] status;
    public Text selfTextName;
    public Text clientTextName;
    public Image image;

    public GameObject connectTip;
    public Text tipText;

    private float startTime = 0;

    public SettingPanel settingPanel;

    /// <summary>
    /// None means no countdown; Checking counts from startTime; End means the countdown ran out and
    /// the start prompt is due.
    /// </summary>
    enum CheckingStage{
        None,
        Checking,
        End
    }

    private CheckingStage checkTip = CheckingStage.None;
    /// <summary>
    /// Seconds spent in Checking before the stage can move to End.
    /// </summary>
    private float tipInterval = 60;

    public void ShowConnection(string name) {
        clientTextName.text = name;
        ChangeStatus(false);
    }

    public void ShowSelf(string name) {
        selfTextName.text = name;
        // Saved under the same key that Awake reads back.
        PlayerPrefs.SetString("pq_holo_name", name);
        PlayerPrefs.Save();
    }

    public void ChangeStatus(bool loseLink) {
        if (loseLink)
        {
            image.sprite = status[0];
            // A lost link restarts the countdown, so the start prompt can appear 60 seconds later
            // if nothing reconnects.
            startTime = Time.realtimeSinceStartup;
            checkTip = CheckingStage.Checking;
            settingPanel.ChangeClient(true);
        }
        else
        {
            image.sprite = status[1];
            settingPanel.ChangeClient(false);
            // Reconnecting ends any countdown and hides the tip.
            if (checkTip != CheckingStage.None)
            {
                checkTip = CheckingStage.None;
                connectTip.SetActive(false);
            }
        }
    }

    public void UpdateByMain() {
        // Device errors push startTime forward, and an open tip also blocks the change, so End
        // comes 60 seconds after the last error with no tip showing.
        if (checkTip == CheckingStage.Checking && Time.realtimeSinceStartup - startTime > tipInterval && !connectTip.activeSelf)
        {
            checkTip = CheckingStage.End;
        }
    }

    public void HanldeSettingBtn() {
        if (!settingPanel.gameObject.activeSelf) {
            Debug.Log("change");
            settingPanel.gameObject.SetActive(true);
        }
        
    }

    // Use this for initialization
    void Awake () {
        instance = this;
        image.sprite = status[0];
        string savedName = PlayerPrefs.GetString("pq_holo_name");
        var hostName = System.Net.Dns.GetHostName();
        if (!string.IsNullOrEmpty(savedName))
        {
            selfTextName.text = savedName;
        }
        else {
            PlayerPrefs.SetString("pq_holo_name",hostName);
            selfTextName.text = hostName;
            PlayerPrefs.Save();
        }
        startTime = Time.realtimeSinceStartup;
        checkTip = CheckingStage.Checking;
        connectTip.SetActive(false);
        // Called by name, first at once and then every 2 seconds.
        InvokeRepeating("CheckDevice", 0, 2f);
    }

    void CheckDevice() {
        // Init status codes: -1 means no camera, -2 no touch device and 0 a failed init; any other
        // value goes on to a live device check.
        int info = PQMeeting.instance.get_init_status;
        if (info == -1)
        {
            startTime = Time.realtimeSinceStartup;
            // Only the camera error sets the stage to None, which stops the start prompt until
            // ChangeStatus(true) starts a new countdown.
            checkTip = CheckingStage.None;
            connectTip.SetActive(true);
            tipText.text = "Camera device not detected.";
            return;
        }
        else if (info == -2)
        {
            startTime = Time.realtimeSinceStartup;
            connectTip.SetActive(true);
            tipText.text = "Touch device not detected.";
            return;
        }
        else if (info == 0) {
            startTime = Time.realtimeSinceStartup;
            connectTip.SetActive(true);
            tipText.text = "Init Failed.";
            return;
        }
        // A live check that uses the same -1 and -2 codes.
        info = PQMeeting.instance.CheckDevice();
        if (info == -1)
        {
            startTime = Time.realtimeSinceStartup;
            connectTip.SetActive(true);
            tipText.text = "Camera device not detected.";
        }
        else if (info == -2)
        {
            startTime = Time.realtimeSinceStartup;
            connectTip.SetActive(true);
            tipText.text = "Touch device not detected.";
        }
        else
        {
            // None and Checking hide a device tip once the device is back; End shows the prompt.
            if (checkTip != CheckingStage.End)
            {
                connectTip.SetActive(false);
            }
            else if(checkTip == CheckingStage.End)
            {
                connectTip.SetActive(true);
                tipText.text = "Please open mobie phone Holo Board& click to \" Start \"";
            }
        }
    }
}
