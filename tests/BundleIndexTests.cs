/*
 * Builds an AssetBundleConfig from a hand-filled serialize agent, checks its name lookups, then
 * repeats the checks on a copy made through ToAgent and FromAgent. The agent holds names and index
 * lists as parallel lists, one entry per name. Parallel test runs are switched off for the
 * assembly, so classes that set shared engine state do not overlap.
 */
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BundleIndexTests
{
    static AssetBundleConfig Config()
    {
        AssetBundleConfig_SerializeAgent agent = new AssetBundleConfig_SerializeAgent();
        agent.m_lstAssetBundle.AddRange(new[] { "hero.unity3d", "common.unity3d", "town.unity3d" });
        agent.m_lstResourceName.Add("hero");
        // Index 7 is past the three bundles, and the lookup answers only hero and common.
        agent.m_lstResourceAssetBundleIndex.Add(new AssetBundleConfig_IndexList { m_lstAssetBundleIndex = { 0, 1, 7 } });
        agent.m_lstSceneName.Add("town");
        agent.m_lstSceneAssetBundleIndex.Add(new AssetBundleConfig_IndexList { m_lstAssetBundleIndex = { 2 } });
        AssetBundleConfig config = new AssetBundleConfig();
        config.FromAgent(agent);
        return config;
    }

    static void AssertAnswers(AssetBundleConfig config)
    {
        // The stale entry shows that each lookup clears the list first, even when the lookup
        // fails.
        List<string> bundles = new List<string> { "left over" };
        Assert.True(config.GetResourceAssetBundleList("hero", bundles));
        Assert.Equal(new[] { "hero.unity3d", "common.unity3d" }, bundles);
        Assert.True(config.GetSceneAssetBundleList("town", bundles));
        Assert.Equal(new[] { "town.unity3d" }, bundles);
        // Resource and scene names are looked up in separate maps, so 'town' is not a resource.
        Assert.False(config.GetResourceAssetBundleList("town", bundles));
        Assert.Empty(bundles);
        Assert.False(config.GetSceneAssetBundleList("hero", bundles));
    }

    [Fact]
    public void FromAgentAnswersInOrderAndToAgentRoundTrips()
    {
        AssetBundleConfig config = Config();
        AssertAnswers(config);

        AssetBundleConfig copy = new AssetBundleConfig();
        copy.FromAgent(config.ToAgent());
        AssertAnswers(copy);
    }
}
