/*
 * Runs the boot scene. A background thread restarts the local server and nginx processes, while
 * the coroutine shows a cross-fading slideshow and loads scene 1 asynchronously. Update fades the
 * image's alpha up and down at cossSpeed per second and switches to the next texture each time the
 * image reaches full opacity. The scene switch is held back until loading reaches 0.9 and is then
 * allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EntryBoot : MonoBehaviour {

    public Texture2D[] imageList;
    public RawImage image;

    private int curIndex = 0;

    private float alpha = 0;
    /// <summary>
    /// +1 while fading in and -1 while fading out.
    /// </summary>
    private int signal = 1;
    /// <summary>
    /// Alpha change per second; at 0.02, a full fade in takes 50 seconds.
    /// </summary>
    public float cossSpeed = 0.02f;
    private Color color;

    public float dur = 2;

    private bool finish = false;

    // Use this for initialization
    IEnumerator Start () {
        
        // Runs on its own thread so that killing and starting processes doesn't stall the
        // slideshow.
        Thread t = new Thread(CheckAndOpenAdapter);
        t.Start();

        curIndex = 0;
        alpha = 0;
        signal = 1;
        finish = false;
        color = new Color(1, 1, 1, 0);
        // imageList needs at least one entry.
        image.texture = imageList[0];
        image.color = color;

        yield return new WaitForSeconds(1);
        AsyncOperation load = SceneManager.LoadSceneAsync(1);
        load.allowSceneActivation = false;//当异步加载到90%的时候，不会进入下个场景
        while (!load.isDone)
        {
            // While activation is held, Unity stops progress at 0.9, so reaching it means only
            // activation remains.
            if (Mathf.Approximately(load.progress, .9f))
            {
                load.allowSceneActivation = true;//开启切换阶段
            }
            yield return null;
        }
    }

    // Update is called once per frame
    void Update () {
        if (!finish)
        {
            alpha += Time.deltaTime * cossSpeed * signal;
            // The texture is swapped at full opacity and then fades out; with 3 images, the index
            // cycles 0, 1, 2, 0.
            if (alpha >= 1) {
                alpha = 1;
                signal = -1;
                curIndex++;
                if (curIndex >= imageList.Length) {
                    curIndex = 0;
                }
                image.texture = imageList[curIndex];
            }
            else if (alpha <= 0) {
                alpha = 0;
                signal = 1;
            }
            color.a = alpha;
            image.color = color;
        }
    }

    /// <summary>
    /// 这个知识用来启动adapter服务和nginx服务的。要加入脚本放服务的时候记得修改
    /// </summary>
    void CheckAndOpenAdapter() {
        try
        {
            // Paths are built from the working directory with backslashes, which is a Windows
            // layout.
            string path = Environment.CurrentDirectory + "\\pqtable_server.exe";
            if (File.Exists(path))
            {
                // Running copies are killed first, so the new process replaces them.
                Process[] running = Process.GetProcessesByName("pqtable_server");
                if (running.Length > 0)
                {
                    foreach (Process p in running)
                    {
                        p.Kill();
                    }
                }
                Process.Start(path);
            }

            path = Environment.CurrentDirectory + "\\nginx\\nginx.exe";
            if (File.Exists(path))
            {
                Process[] running = Process.GetProcessesByName("nginx");
                UnityEngine.Debug.Log("服务个数：" + running.Length + "   path: "+ path);
                if (running.Length > 0)
                {
                    foreach (Process p in running)
                    {
                        p.Kill();
                    }
                }

                // nginx starts from its own folder; the process's working directory stays.
                ProcessStartInfo info = new ProcessStartInfo(path);
                info.WorkingDirectory = Environment.CurrentDirectory + "\\nginx";
                Process.Start(info);
            }
        }
        catch (System.Exception)
        {
            throw;
        }
    }
}
