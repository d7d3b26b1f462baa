/*
 * Reads Config/EnvConfig.xml from the working directory into an EnvConfig struct: camera height,
 * pitch and field of view, desk size and placement, and bubble alpha. Init must succeed before
 * envConfig returns a value; until then envConfig is null and bubbleAlpha is 1. Calling Init again
 * reloads the file and replaces the whole struct.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security;
using UnityEngine;

public class EnvConfigMgr : Singleton<EnvConfigMgr>
{

    SecurityElement xml;

    string configPath;

    EnvConfig config;

    bool inited = false;

    /// <summary>
    /// EnvConfig is a struct, so callers get a copy, and their changes don't alter the stored
    /// config.
    /// </summary>
    public EnvConfig? envConfig
    {
        get {
            if (!inited) return null;
            return config;
        }
    }

    /// <summary>
    /// The bubbles' alpha; opaque while no config is loaded.
    /// </summary>
    public float bubbleAlpha
    {
        get { return inited ? config.bubbleAlpha : 1; }
    }

    public bool Init() {
        configPath = Environment.CurrentDirectory + "/Config/EnvConfig.xml";
        // A missing file clears inited, so a reload after the file is deleted makes envConfig null
        // again.
        if (!File.Exists(configPath))
        {
            inited = false;
            return false;
        }

        Mono.Xml.SecurityParser s = new Mono.Xml.SecurityParser();
        s.LoadXml(File.ReadAllText(configPath));
        xml = s.ToXml();
        config = new EnvConfig();
        // A missing tag or attribute makes the parsing throw before inited is set.
        SecurityElement child = xml.SearchForChildByTag("camera");
        // Numbers are written with a dot, whatever the machine's culture.
        config.c_height = float.Parse(child.Attribute("height"), CultureInfo.InvariantCulture);
        config.c_pitch = float.Parse(child.Attribute("pitch"), CultureInfo.InvariantCulture);
        config.c_fov = float.Parse(child.Attribute("fieldofView"), CultureInfo.InvariantCulture);

        child = xml.SearchForChildByTag("desk");
        config.d_length = float.Parse(child.Attribute("length"), CultureInfo.InvariantCulture);
        config.d_width = float.Parse(child.Attribute("width"), CultureInfo.InvariantCulture);
        config.d_height = float.Parse(child.Attribute("height"), CultureInfo.InvariantCulture);
        config.d_disFromCamera = float.Parse(child.Attribute("distanceFromCamera"), CultureInfo.InvariantCulture);
        config.d_horizonOffset = float.Parse(child.Attribute("horizonOffset"), CultureInfo.InvariantCulture);
        // Logged through EnvConfig.ToString.
        Debug.Log(config);

        child = xml.SearchForChildByTag("bubble");
        config.bubbleAlpha = float.Parse(child.Attribute("alpha"), CultureInfo.InvariantCulture);

        inited = true;
        return true;
    }

    /// <summary>
    /// CameraDeviceMgr uses c_pitch as degrees about x and the desk values as world positions and
    /// scales.
    /// </summary>
    public struct EnvConfig
    {
        public float c_height;
        public float c_pitch;
        public float c_fov;

        public float d_length;
        public float d_width;
        public float d_height;
        public float d_disFromCamera;
        public float d_horizonOffset;

        public float bubbleAlpha;

        /// <summary>
        /// Lists the camera and desk values but not bubbleAlpha.
        /// </summary>
        public override string ToString()
        {
            return string.Format("摄像机高度： {0}  摄像机俯仰角：{1}  摄像机广角：{2}  桌子长：{3} 桌子宽：{4}  桌子高：{5} 桌子距离摄像机的水平距离:{6} 桌子的水平偏移:{7}",
                c_height,c_pitch,c_fov,d_length,d_width,d_height,d_disFromCamera,d_horizonOffset);
        }
    }
}
