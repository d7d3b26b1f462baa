/*
 * Settings panel showing this machine's name, its IPv4 address, and the connected client's name
 * and link state. HandleEditorBtn toggles the name field between viewing and editing and commits
 * through ClientConnectInfo on the second press. Closing the panel discards an unfinished edit.
 */
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

public class SettingPanel : MonoBehaviour
{
    private int edit = 0;
    public Button editBtn;
    public Sprite[] sprites;
    public Image clientImage;
    public Text clientName;
    public Text selfIpText;
    public InputField selfName;

    void Start()
    {
        edit = 0;
        selfName.enabled = false;
        selfName.textComponent.text = ClientConnectInfo.instance.selfTextName.text;
        clientName.text = ClientConnectInfo.instance.clientTextName.text;
        string hostName = Dns.GetHostName();
        IPAddress[] ipadrlist = Dns.GetHostAddresses(hostName);
        string localIp = string.Empty;
        // The last IPv4 address in the host's list wins; with none, the text stays empty.
        foreach (IPAddress ip in ipadrlist)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                localIp = ip.ToString();
            }
        }
        selfIpText.text = localIp;
    }


    public void HandleEditorBtn()
    {
        if (edit == 1)
        {
            ClientConnectInfo.instance.ShowSelf(selfName.text);
            // 编辑
            selfName.enabled = false;
        }
        else
        {
            //查看
            selfName.text =  ClientConnectInfo.instance.selfTextName.text;
            selfName.enabled = true;
            selfName.ActivateInputField();
            selfName.Select();
        }
        // edit alternates between 0 and 1, and sprites 0 and 1 are the button images for those
        // states.
        edit = 1 - edit;
        editBtn.image.sprite = sprites[edit];
    }

    // true 失连   false 连接

    public void ChangeClient(bool loseLink)
    {
        clientName.text = ClientConnectInfo.instance.clientTextName.text;
        if (loseLink)
        {
            // Sprites 2 and 3 mark a lost and a live client link.
            clientImage.sprite = sprites[2];
        }
        else
        {
            clientImage.sprite = sprites[3];
        }
    }

    public void HandleClosePanel()
    {
        gameObject.SetActive(false);
        // Resets the field to the committed name, dropping unsaved edits.
        selfName.text = ClientConnectInfo.instance.selfTextName.text;
        edit = 0;
        selfName.enabled = false;
        editBtn.image.sprite = sprites[edit];
    }
    public void HandleQuitBtn()
    {
        Application.Quit();
    }
}
