/*
 * Loads Unity AssetBundles from the streaming-assets folder and keeps each one in a table keyed by
 * name, with a reference count. Repeated loads of the same name share one bundle, and the bundle
 * is unloaded once its count falls back to zero. The manifest bundle is loaded on first use, and
 * LoadBundle reads it to load a bundle's dependencies before the bundle itself. Asset reads only
 * look in bundles already in the table and return null for a name that is not there.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs a loaded bundle with its key and a count of outstanding loads. The count starts at 1
/// because an instance is only created by the first load of that name.
/// </summary>
public class ABInfo
{
    string m_Name;
    public int refCount;
    AssetBundle m_AssetBundle;
    bool m_Disposed = false;
    public ABInfo(string _name, AssetBundle bundle)
    {
        m_Name = _name;
        m_AssetBundle = bundle;
        refCount = 1;
    }
    public string name
    {
        get
        {
            return m_Name;
        }
    }
    public AssetBundle assetBundle
    {
        get
        {
            return m_AssetBundle;
        }
    }

    public void Dispose()
    {
        if (m_Disposed)
        {
            return;
        }
        // Unload(true) also destroys every object already loaded from this bundle, so anything
        // still holding those assets loses them.
        m_AssetBundle.Unload(true);
    }
}

public class AssetBundleMgr : Singleton<AssetBundleMgr>
{
    private AssetBundleManifest m_MainAssetBundleManifest;

    public string relativeBuildPath = "Assets/BundleRes/";
    public string relativeSavedPath = "Assets/StreamingAssets/";

    public AssetBundleMgr()
    {
    }

    public AssetBundleManifest mainAssetBundleManifest
    {
        get
        {
            // The first read loads the bundle named "StreamingAssets", which LoadOneBundle does
            // not lowercase, and reads its manifest asset. Later reads return the cached manifest.
            if(m_MainAssetBundleManifest==null)
            {
                LoadOneBundle("StreamingAssets");
                m_MainAssetBundleManifest = LoadAssetFromBundle<AssetBundleManifest>("StreamingAssets", "AssetBundleManifest");
            }
            return m_MainAssetBundleManifest;
        }
    }

    public string buildAssetBundlePath
    {
        get
        {
            return Application.dataPath + "/BundleRes";
        }
    }

    public string savedAssetBundlePath
    {
        get
        {
            return Application.streamingAssetsPath + "/";
        }
    }



    /// <summary>
    /// Keys are names as stored by LoadOneBundle: lowercased, except for "StreamingAssets".
    /// </summary>
    Dictionary<string, ABInfo> bundles = new Dictionary<string, ABInfo>();


    /// <summary>
    /// Loads the bundle's dependencies first, then the bundle itself.
    /// </summary>
    public void LoadBundle(string bundleName, bool loadallAssets = true)
    {
        // GetAllDependencies lists direct and indirect dependencies. Each one loaded here gets its
        // count raised, while UnLoadBundle only lowers the count of the name it is given.
        var deps = mainAssetBundleManifest.GetAllDependencies(bundleName);
        if (deps.Length == 0)
        {
            LoadOneBundle(bundleName);
            return;
        }
        foreach (var dep in deps)
        {
            if(!string.IsNullOrEmpty(dep))
            LoadOneBundle(dep);
        }
        LoadOneBundle(bundleName);
    }

    void LoadOneBundle(string bundleName, bool loadAllAssets = true)
    {
        // Every other name is lowercased, so "UI/Main" and "ui/main" resolve to one entry and one
        // file.
        if (!bundleName.Equals("StreamingAssets"))
        {
            bundleName = bundleName.ToLower();
        }
        ABInfo info;
        // When the bundle is already loaded, only the count rises and the loadAllAssets flag has
        // no effect.
        if (bundles.TryGetValue(bundleName, out info))
        {
            info.refCount++;
            return;
        }
        var bundlePath = Path.Combine(savedAssetBundlePath, bundleName);
        // This is a synchronous load. For example, the key "ui/main" reads the file at
        // streamingAssetsPath + "/ui/main".
        AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);
        info = new ABInfo(bundleName, bundle);
        bundles.Add(bundleName, info);

        if (loadAllAssets)
        {
            bundle.LoadAllAssets();
        }
    }

    public void UnLoadBundle(string bundleName)
    {
        ABInfo info;
        if (bundles.TryGetValue(bundleName, out info))
        {
            info.refCount--;
            // The entry is released only when the count reaches exactly zero. For example, two
            // loads followed by two unloads remove it.
            if (info.refCount == 0)
            {
                info.Dispose();
                bundles.Remove(bundleName);
            }
        }
    }

    public T LoadAssetFromBundle<T>(string bundleName, string prefab) where T : UnityEngine.Object
    {
        ABInfo info;
        if (bundles.TryGetValue(bundleName, out info))
        {
            // The lookup uses bundleName exactly as passed, with no lowercasing, so callers must
            // pass the stored key.
            return info.assetBundle.LoadAsset<T>(prefab);
        }
        Debug.LogError(string.Format("获取{0}上的资源{1}出错",bundleName,prefab));
        return null;
    }

    public UnityEngine.Object[] LoadAllAssetsFromBundle(string bundleName)
    {
        ABInfo info;
        if (bundles.TryGetValue(bundleName, out info))
        {
            return info.assetBundle.LoadAllAssets();
        }
        return null;
    }

    public AssetBundleRequest LoadAssetsFromBundleAsync(string bundleName)
    {
        ABInfo info;
        if (bundles.TryGetValue(bundleName, out info))
        {
            // The request is returned at once, and the assets become available through it when it
            // completes.
            return info.assetBundle.LoadAllAssetsAsync();
        }
        return null;
    }
}
