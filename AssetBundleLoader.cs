/*
 * Loads assets and scenes from asset bundle files on disk, using the config read in Initialize.
 * Each file is looked up under the persistent data path first, then under streaming assets. Loads
 * do nothing until Initialize succeeds, and Initialize also opens the shader bundle, which stays
 * open until Release. A resource load opens every bundle named for the resource, caches them in
 * m_mapAssetBundle and returns the first one's main asset. A scene load empties that cache, opens
 * the scene bundle, switches level and then unloads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.IO;

public class AssetBundleLoader : MonoBehaviour
{
    /// <summary>
    /// Open bundles keyed by file name, reused across resource loads until CleanAssetBundle runs,
    /// either directly or at the start of a scene load.
    /// </summary>
    private Dictionary<string, AssetBundle> m_mapAssetBundle = new Dictionary<string, AssetBundle>();
    private AssetBundleConfig m_aAssetBundleConfig = null;
    private AssetBundle m_aShaderAssetBundle = null;
    public bool Initialize()
    {
        // Any exception while reading the config falls through to the failure log and a false
        // return.
        try
        {
            string strConfigFileName = @"AssetBundleConfig.unity3d";
            AssetBundleConfig_SerializeAgent aScriptObj = ReadAssetBundleConfig(strConfigFileName) as AssetBundleConfig_SerializeAgent;
            if (aScriptObj != null)
            {
                m_aAssetBundleConfig = new AssetBundleConfig();
                m_aAssetBundleConfig.FromAgent(aScriptObj);

                Debug.Log("AssetBundle Config File Load Success");

                LoadShaderList();

                return true;
            }
        }
        catch
        {
        }
        Debug.Log("AssetBundle Config File Load Fail, name = " + Application.persistentDataPath + "/" + @"AssetBundleConfig.unity3d");

        return false;
    }
    public void Release()
    {

        CleanAssetBundle();

        m_aAssetBundleConfig = null;

        if (m_aShaderAssetBundle != null)
        {
            // Unload(false) closes the bundle but keeps objects already loaded from it in memory.
            m_aShaderAssetBundle.Unload(false);
            m_aShaderAssetBundle = null;
        }
    }

    private String CheckAndGetPath(String name)
    {
        String path = Application.persistentDataPath + "/" + name;
        // Streaming assets are tried only when the persistent copy is missing, so a persistent
        // copy takes precedence.
        if (!System.IO.File.Exists(path)) path = Application.streamingAssetsPath + "/" + name;
        if (!System.IO.File.Exists(path)) return null;
        return path;
    }

    private UnityEngine.Object ReadAssetBundleConfig(string strConfigFile)
    {
        string strConfigFilePath = CheckAndGetPath(strConfigFile);
        UnityEngine.Object obj = null;
        if (strConfigFilePath != null)
        {
            AssetBundle configAB = AssetBundle.CreateFromFile(strConfigFilePath);
            if (configAB != null)
            {
                obj = configAB.mainAsset;
                if (obj == null)
                {
                    Debug.Log("obj OR configAB.mainAsset is null");
                }
                // Unloading with false right after taking the main asset releases the file while
                // the returned asset stays usable.
                configAB.Unload(false);
            }
            else
            {
                Debug.Log("configAB is null");
            }
        }
        else
        {
            Debug.Log("AB File is not Exist , filename = " + strConfigFile);
        }
        return obj;
    }
    /// <summary>
    /// Opens each listed bundle not yet cached and returns the first listed one. It returns null
    /// when the list is empty or the first bundle failed to open. Bundles that fail to open are not
    /// cached, so a later call tries them again.
    /// </summary>
    AssetBundle BeginAssetBundleDependence(List<string> _lstAssetBundle)
    {
        //读取所有AB文件
        if (_lstAssetBundle.Count <= 0)
        {
            return null;
        }
        foreach (string strAssetBundle in _lstAssetBundle)
        {
            if (!m_mapAssetBundle.ContainsKey(strAssetBundle))
            {
                AssetBundle ab = AssetBundle.CreateFromFile(CheckAndGetPath(strAssetBundle));
                if (ab != null)
                {
                    m_mapAssetBundle.Add(strAssetBundle, ab);
                }
            }
        }
        if (!m_mapAssetBundle.ContainsKey(_lstAssetBundle[0]))
        {
            return null;
        }
        return m_mapAssetBundle[_lstAssetBundle[0]];


    }
    public void CleanAssetBundle()
    {
        foreach (KeyValuePair<string, AssetBundle> item in m_mapAssetBundle)
        {
            item.Value.Unload(false);
        }
        m_mapAssetBundle.Clear();
    }

    public UnityEngine.Object LoadObjFromAssetBundle(string strName, System.Type t)
    {
        if (m_aAssetBundleConfig != null)
        {
            List<string> lstBundle = new List<string>();
            // Names are lowercased before lookup, so config keys must be stored in lower case to
            // match.
            if (m_aAssetBundleConfig.GetResourceAssetBundleList(strName.ToLower(), lstBundle))
            {
                AssetBundle ab = BeginAssetBundleDependence(lstBundle);
                if (ab != null)
                {
                    return ab.mainAsset;
                }
            }
            Debug.Log("Can't find resource in AB.[" + strName + "]");
        }

        return null;
    }
    public void LoadSceneFromAssetBundle(string _strName)
    {
        CleanAssetBundle();
        StartCoroutine(LoadScene(_strName));
    }

    void LoadShaderList()
    {
        if (m_aShaderAssetBundle == null)
        {
            // Opened only once. A failed open leaves the field null, so the next call tries again.
            string path = CheckAndGetPath(@"baseshader.unity3d");
            try
            {
                Debug.Log("Load Shader list");
                m_aShaderAssetBundle = AssetBundle.CreateFromFile(path);
            }
            catch
            {
            }
        }
    }

    IEnumerator LoadScene(string strSceneName)
    {
        LoadShaderList();

        WWW www = null;
        if (m_aAssetBundleConfig != null)
        {
            List<string> lstBundle = new List<string>();
            if (m_aAssetBundleConfig.GetSceneAssetBundleList(strSceneName, lstBundle))
            {
                // Only the first bundle listed for the scene is opened.
                string strScenePath = CheckAndGetPath(lstBundle[0]);
                if (strScenePath != null)
                {
                    // The coroutine then yields one frame at a time until the file read finishes.
                    www = new WWW("file://" + strScenePath);
                    while (!www.isDone) yield return 0;
                }
                if (www == null || www.assetBundle == null)
                {
                    Debug.LogError("Load Scene from ab fail, name = " + (strScenePath ?? lstBundle[0]));
                }
            }
        }
        // The level is loaded by name even when no scene bundle could be opened.
        Application.LoadLevel(strSceneName);
        // One frame passes so the level change takes effect before the scene bundle is released.
        yield return 0;
        if (www != null)
        {
            if (www.assetBundle != null) www.assetBundle.Unload(false);
            www.Dispose();
        }
        // Frees assets that nothing references any more after the level change.
        Resources.UnloadUnusedAssets();
    }
}
