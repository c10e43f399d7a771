/*
 * Exercises AssetBundleLoader against real bundles built into a temporary streaming folder: an
 * index that maps resource and scene names to bundle files, three data bundles, a shader bundle
 * and a scene bundle. Each test gets a fresh fixture and calls Initialize to read the index. It
 * then loads objects or scenes by name and checks the log and which bundle files can still be
 * opened. Opens probes whether the loader is holding a bundle, because a bundle that is already
 * loaded cannot be created again from the same file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using Xunit;

public class HeroData : ScriptableObject
{
    public int power;
}

public class AssetBundleLoaderTests : EngineTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary folder and
    /// its own bundles.
    /// </summary>
    readonly string streaming = Directory.CreateTempSubdirectory().FullName;
    readonly AssetBundleLoader loader;

    public AssetBundleLoaderTests()
    {
        // The persistent folder starts empty, so a second index exists only in tests that write
        // one there.
        Application.streamingAssetsPath = streaming;
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        WriteConfig(streaming, "hero");
        Build("hero.unity3d", new HeroData { name = "Hero", power = 7 });
        Build("common.unity3d", new HeroData { name = "Common" });
        Build("villain.unity3d", new HeroData { name = "Villain", power = 3 });
        // The shader bundle's main asset is a component holding one shader, which gives Initialize
        // a bundle to open and keep open.
        ShaderList shaders = (ShaderList)new GameObject("Shaders").AddComponent(typeof(ShaderList));
        shaders.list.Add(new Shader { name = "Diffuse" });
        Build("baseshader.unity3d", shaders);
        // cave.unity3d is listed in the index but never built, and the scene test relies on that.
        BuildPipeline.BuildStreamedSceneAssetBundle(new[] { "town" }, Path.Combine(streaming, "town.unity3d"));

        GameObject host = new GameObject("Loader");
        // The host is kept across level loads, so the scene test can check that the loader
        // survives loading town.
        Object.DontDestroyOnLoad(host);
        loader = (AssetBundleLoader)host.AddComponent(typeof(AssetBundleLoader));
    }

    void Build(string file, Object mainAsset) { BuildPipeline.BuildAssetBundle(mainAsset, new Object[0], Path.Combine(streaming, file)); }

    /// <summary>
    /// Maps firstResource to bundles 0 and 1 (hero, common) and villain to 2 and 1, so both
    /// resources share common.unity3d. Passing a different name lets a second copy be told apart
    /// from the first.
    /// </summary>
    static void WriteConfig(string folder, string firstResource)
    {
        AssetBundleConfig config = new AssetBundleConfig
        {
            m_lstAssetBundle = new List<string> { "hero.unity3d", "common.unity3d", "villain.unity3d", "town.unity3d", "cave.unity3d" },
            m_mapResource = new Dictionary<string, List<int>> { { firstResource, new List<int> { 0, 1 } }, { "villain", new List<int> { 2, 1 } } },
            m_mapScene = new Dictionary<string, List<int>> { { "town", new List<int> { 3 } }, { "cave", new List<int> { 4 } } },
        };
        // The index is stored as its ToAgent serialize agent, built as the main asset of its own
        // bundle.
        BuildPipeline.BuildAssetBundle(config.ToAgent(), new Object[0], Path.Combine(folder, "AssetBundleConfig.unity3d"));
    }

    static bool Opens(string path)
    {
        AssetBundle bundle = AssetBundle.CreateFromFile(path);
        if (bundle == null) return false;
        // Unload(false) drops the probe's hold without destroying objects already loaded, so the
        // file is free again afterwards.
        bundle.Unload(false);
        return true;
    }

    [Fact]
    public void InitializeReadsTheIndexAndOpensTheShaders()
    {
        Assert.True(loader.Initialize());
        Assert.Contains("AssetBundle Config File Load Success", log.ToString());
        // False means the loader still holds the shader bundle after Initialize.
        Assert.False(Opens(Path.Combine(streaming, "baseshader.unity3d")));
        // The index key is 'hero', but asking for 'Hero' still finds it.
        Assert.Equal("Hero", loader.LoadObjFromAssetBundle("Hero", typeof(HeroData)).name);
    }

    [Fact]
    public void APersistentCopyOfTheIndexWins()
    {
        // The persistent index names the resource 'champion'. Initialize must read it in
        // preference to the streaming one, so 'Hero' stops resolving.
        WriteConfig(Application.persistentDataPath, "champion");
        Assert.True(loader.Initialize());
        Assert.Equal("Hero", loader.LoadObjFromAssetBundle("Champion", typeof(HeroData)).name);
        Assert.Null(loader.LoadObjFromAssetBundle("Hero", typeof(HeroData)));
    }

    [Fact]
    public void InitializeFailsWithoutAReadableIndex()
    {
        File.Delete(Path.Combine(streaming, "AssetBundleConfig.unity3d"));
        Assert.False(loader.Initialize());
        // An unreadable file under the right name fails just like a missing one.
        File.WriteAllText(Path.Combine(streaming, "AssetBundleConfig.unity3d"), "no bundle");
        Assert.False(loader.Initialize());
        // The failure message names the persistent data path.
        Assert.Contains("AssetBundle Config File Load Fail, name = " + Application.persistentDataPath, log.ToString());
        Assert.Null(loader.LoadObjFromAssetBundle("Hero", typeof(HeroData)));
    }

    [Fact]
    public void LoadObjOpensEachBundleOnceAndAnswersTheMainAsset()
    {
        loader.Initialize();
        HeroData hero = (HeroData)loader.LoadObjFromAssetBundle("Hero", typeof(HeroData));
        Assert.Equal(7, hero.power);
        // A repeat request in another case returns the very same object.
        Assert.Same(hero, loader.LoadObjFromAssetBundle("hero", typeof(HeroData)));
        // Villain also needs common.unity3d, already opened for hero. A log without 'Error' shows
        // it is reused and not opened twice.
        Assert.Equal(3, ((HeroData)loader.LoadObjFromAssetBundle("Villain", typeof(HeroData))).power);
        Assert.DoesNotContain("Error", log.ToString());

        Assert.Null(loader.LoadObjFromAssetBundle("Nobody", typeof(HeroData)));
        Assert.Contains("Can't find resource in AB.[Nobody]", log.ToString());
    }

    [Fact]
    public void LoadSceneLoadsTheLevelAndUnloadsItsBundle()
    {
        loader.Initialize();
        loader.LoadObjFromAssetBundle("Hero", typeof(HeroData));
        GameObject old = new GameObject("Old");
        loader.LoadSceneFromAssetBundle("town");
        // A few frames let the level load complete.
        Frames(3);
        Assert.Equal("town", Application.loadedLevelName);
        // The level load destroys the old scene's objects but not the loader's host.
        Assert.True(old == null);
        Assert.True(loader != null);
        // Both the scene bundle and the earlier hero bundle open again, so the loader let go of
        // them around the scene load.
        Assert.True(Opens(Path.Combine(streaming, "town.unity3d")));
        Assert.True(Opens(Path.Combine(streaming, "hero.unity3d")));

        // The cave bundle was never built, so both the bundle and the level fail to load, and town
        // stays loaded.
        loader.LoadSceneFromAssetBundle("cave");
        Frames(3);
        Assert.Contains("Load Scene from ab fail, name = cave.unity3d", log.ToString());
        Assert.Contains("Level 'cave' couldn't be loaded", log.ToString());
        Assert.Equal("town", Application.loadedLevelName);
    }

    [Fact]
    public void ReleaseUnloadsEveryBundleAndDropsTheIndex()
    {
        loader.Initialize();
        loader.LoadObjFromAssetBundle("Hero", typeof(HeroData));
        loader.Release();
        // Release also frees the shader bundle that Initialize opened.
        foreach (string file in new[] { "hero.unity3d", "common.unity3d", "baseshader.unity3d" })
            Assert.True(Opens(Path.Combine(streaming, file)));
        Assert.Null(loader.LoadObjFromAssetBundle("Hero", typeof(HeroData)));
    }
}
