/*
 * Maps resource and scene names to lists of asset bundle names, stored as indexes into one shared
 * list of bundle names. Unity cannot serialize a Dictionary or a list of lists, so the
 * ScriptableObject agent keeps each map as parallel lists of names and wrapped index lists.
 * FromAgent rebuilds the dictionaries from an agent, ToAgent flattens them back, and the two
 * lookups turn a name into bundle file names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AssetBundleConfig_IndexList
{
    public List<int> m_lstAssetBundleIndex = new List<int>();
}

[Serializable]
public class AssetBundleConfig_SerializeAgent : ScriptableObject
{
    /// <summary>
    /// Every index in the two index lists below points into this list.
    /// </summary>
    public List<string> m_lstAssetBundle = new List<string>();

    /// <summary>
    /// Parallel to m_lstResourceAssetBundleIndex: entry i here belongs with entry i there, and the
    /// same holds for the scene pair.
    /// </summary>
    public List<string> m_lstResourceName = new List<string>();
    public List<AssetBundleConfig_IndexList> m_lstResourceAssetBundleIndex = new List<AssetBundleConfig_IndexList>();

    public List<string> m_lstSceneName = new List<string>();
    public List<AssetBundleConfig_IndexList> m_lstSceneAssetBundleIndex = new List<AssetBundleConfig_IndexList>();
};

public class AssetBundleConfig
{
    public List<string> m_lstAssetBundle;
    public Dictionary<string, List<int>> m_mapResource;
    public Dictionary<string, List<int>> m_mapScene;

    public void FromAgent(AssetBundleConfig_SerializeAgent _aAgent)
    {
        m_lstAssetBundle = _aAgent.m_lstAssetBundle;
        m_mapResource = new Dictionary<string, List<int>>();
        for (int i = 0; i < _aAgent.m_lstResourceName.Count; ++i)
        {
            // The dictionary holds the agent's own index list, not a copy, so both objects share
            // it; a repeated name makes Add throw.
            m_mapResource.Add(_aAgent.m_lstResourceName[i], _aAgent.m_lstResourceAssetBundleIndex[i].m_lstAssetBundleIndex);
        }
        m_mapScene = new Dictionary<string, List<int>>();
        for (int i = 0; i < _aAgent.m_lstSceneName.Count; ++i)
        {
            m_mapScene.Add(_aAgent.m_lstSceneName[i], _aAgent.m_lstSceneAssetBundleIndex[i].m_lstAssetBundleIndex);
        }

    }

    public AssetBundleConfig_SerializeAgent ToAgent()
    {
        AssetBundleConfig_SerializeAgent aAgent = new AssetBundleConfig_SerializeAgent();

        foreach (string strAssetBundle in m_lstAssetBundle)
        {
            aAgent.m_lstAssetBundle.Add(strAssetBundle);
        }
        foreach (KeyValuePair<string, List<int>> pair in m_mapResource)
        {
            aAgent.m_lstResourceName.Add(pair.Key);
            AssetBundleConfig_IndexList lstIndex = new AssetBundleConfig_IndexList();
            lstIndex.m_lstAssetBundleIndex = pair.Value;
            aAgent.m_lstResourceAssetBundleIndex.Add(lstIndex);
        }
        foreach (KeyValuePair<string, List<int>> pair in m_mapScene)
        {
            aAgent.m_lstSceneName.Add(pair.Key);
            AssetBundleConfig_IndexList lstIndex = new AssetBundleConfig_IndexList();
            lstIndex.m_lstAssetBundleIndex = pair.Value;
            aAgent.m_lstSceneAssetBundleIndex.Add(lstIndex);
        }

        return aAgent;

    }

    /// <summary>
    /// Fills the caller's list with bundle names in stored index order and returns whether the name
    /// is known; for example indexes [2,0] over bundles [a,b,c] give [c,a]. Indexes at or past the
    /// bundle count are skipped, so a known name can return true with an empty list.
    /// </summary>
    public bool GetResourceAssetBundleList(string _strResourceName, List<string> _lstAssetBundle)
    {
        // Cleared first so that a false return always leaves the list empty.
        _lstAssetBundle.Clear();
        if (m_mapResource.ContainsKey(_strResourceName))
        {
            List<int> lstIndex = m_mapResource[_strResourceName];
            foreach (int nIndex in lstIndex)
            {
                if (m_lstAssetBundle.Count > nIndex)
                {
                    _lstAssetBundle.Add(m_lstAssetBundle[nIndex]);
                }
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Same lookup as GetResourceAssetBundleList, but over the scene map.
    /// </summary>
    public bool GetSceneAssetBundleList(string _strSceneName, List<string> _lstAssetBundle)
    {
        _lstAssetBundle.Clear();
        if (m_mapScene.ContainsKey(_strSceneName))
        {
            List<int> lstIndex = m_mapScene[_strSceneName];
            foreach (int nIndex in lstIndex)
            {
                if (m_lstAssetBundle.Count > nIndex)
                {
                    _lstAssetBundle.Add(m_lstAssetBundle[nIndex]);
                }
            }
            return true;
        }
        return false;
    }
} 
