// The start: plays the engine's part for the game's scripts, as the editor's build step, then as
// the player (or, with --editor, as the editor previewing an effect).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NodeCollection;
using UnityEditor;
using UnityEngine;

/// <summary>
/// Its public field travels through the bundle text: the build writes public fields by name and the
/// load sets them back by name, so the power printed after loading is the one built.
/// </summary>
public class ItemData : ScriptableObject
{
    public int power;
}

static class Program
{
    static T Add<T>(GameObject go) where T : Component { return (T)go.AddComponent(typeof(T)); }

    /// <summary>
    /// The parent setter keeps world position, and PlayEffect builds each chain before moving any
    /// link, so each new child there starts at local zero.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    static int Main(string[] args)
    {
        // The word after --quality is the quality, so "--quality low Axe" gives "low" and leaves
        // "Axe" as the only name; a trailing --quality with nothing after it keeps "high".
        int option = Array.IndexOf(args, "--quality");
        string quality = option >= 0 && option + 1 < args.Length ? args[option + 1] : "high";
        // Drops every --flag and the word that follows --quality; when option is -1, only the
        // flags are dropped.
        List<string> names = args.Where((a, i) => !a.StartsWith("--") && (option < 0 || i != option + 1)).ToList();
        if (names.Count == 0) names = new List<string> { "Sword", "Shield" };

        Application.streamingAssetsPath = BuildBundles();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        // Removes what the build step left behind, such as the ShaderList object, and resets time,
        // the open bundles and the application flags to playing.
        Engine.NewScene();
        if (args.Contains("--editor"))
        {
            // Must run before the quality line below reads NodeCollectionManager.instance, since
            // NodeCollectionEditorManager's static constructor sets the type that instance is made
            // from.
            EditorLoader.Load();
            // Set after NewScene, which turns both flags back; with isPlaying false, PlayEffect
            // scrubs instead of playing and only [ExecuteInEditMode] behaviours get messages.
            Application.isEditor = true;
            Application.isPlaying = false;
        }
        else if (!LoadBundles(names))
        {
            return 1;
        }
        // Any word but "low" or "medium" gives EQ_High.
        NodeCollectionManager.instance.GlobalEffectQuality =
            quality == "low" ? NodeCollectionManager.EffectQuality.EQ_Low :
            quality == "medium" ? NodeCollectionManager.EffectQuality.EQ_Medium : NodeCollectionManager.EffectQuality.EQ_High;
        PlayEffect();
        return 0;
    }

    /// <summary>The editor's build step: the index, the shaders, two items sharing a bundle, a scene.</summary>
    static string BuildBundles()
    {
        string folder = Directory.CreateTempSubdirectory("bundles").FullName;
        // Sword and shield list positions in m_lstAssetBundle, and both include 2 (metal.unity3d),
        // so they share that bundle; the arena scene lists 3.
        AssetBundleConfig config = new AssetBundleConfig
        {
            m_lstAssetBundle = new List<string> { "sword.unity3d", "shield.unity3d", "metal.unity3d", "arena.unity3d" },
            m_mapResource = new Dictionary<string, List<int>> { { "sword", new List<int> { 0, 2 } }, { "shield", new List<int> { 1, 2 } } },
            m_mapScene = new Dictionary<string, List<int>> { { "arena", new List<int> { 3 } } },
        };
        BuildPipeline.BuildAssetBundle(config.ToAgent(), new UnityEngine.Object[0], Path.Combine(folder, "AssetBundleConfig.unity3d"));
        ShaderList shaders = Add<ShaderList>(new GameObject("ShaderList"));
        shaders.list.Add(new Shader { name = "Diffuse" });
        BuildPipeline.BuildAssetBundle(shaders, shaders.list.ToArray(), Path.Combine(folder, "baseshader.unity3d"));
        foreach (ItemData item in new[] { new ItemData { name = "Sword", power = 7 }, new ItemData { name = "Shield", power = 4 }, new ItemData { name = "Metal" } })
            BuildPipeline.BuildAssetBundle(item, new UnityEngine.Object[0], Path.Combine(folder, item.name.ToLower() + ".unity3d"));
        // Holds only a level name; Application.LoadLevel refuses a level that no open bundle
        // lists.
        BuildPipeline.BuildStreamedSceneAssetBundle(new[] { "arena" }, Path.Combine(folder, "arena.unity3d"));
        return folder;
    }

    /// <summary>The player: items and a scene through the loader, as a game keeps it.</summary>
    static bool LoadBundles(List<string> names)
    {
        GameObject host = new GameObject("AssetBundleLoader");
        // Loading the arena level destroys root objects that are not kept this way, so this step
        // lets the loader survive it.
        UnityEngine.Object.DontDestroyOnLoad(host);
        AssetBundleLoader loader = Add<AssetBundleLoader>(host);
        if (!loader.Initialize()) return false;
        foreach (string name in names)
        {
            // The as cast gives null both for a missing object and for one of another type.
            ItemData item = loader.LoadObjFromAssetBundle(name, typeof(ItemData)) as ItemData;
            Console.WriteLine(name + ": " + (item == null ? "not found" : item.name + ", power " + item.power));
        }
        loader.LoadSceneFromAssetBundle("arena");
        for (int i = 0; i < 3; ++i) Engine.Step(0.1f);
        Console.WriteLine("Level loaded: " + Application.loadedLevelName);
        loader.Release();
        return true;
    }

    /// <summary>A character, a main camera and an effect on the hand with an effect camera.</summary>
    static void PlayEffect()
    {
        GameObject character = new GameObject("Hero");
        // Hero/Bip01/Hand: with Bip01 at local (0, 1, 0) and Hand at (0.5, 0.5, 0), the hand sits
        // at world (0.5, 1.5, 0).
        GameObject hand = Child(Child(character, "Bip01"), "Hand");
        hand.transform.parent.localPosition = new Vector3(0f, 1f, 0f);
        hand.transform.localPosition = new Vector3(0.5f, 0.5f, 0f);
        GameObject main = new GameObject("Main Camera");
        main.tag = "MainCamera";
        Camera mainCamera = Add<Camera>(main);

        GameObject fx = new GameObject("Fx");
        // The object stays inactive while it is built, so Awake and OnEnable of the collection and
        // its nodes wait for SetActive(true); by then Node, Type and TargetNodeName are set.
        fx.SetActive(false);
        AnimNodeCollection collection = Add<AnimNodeCollection>(fx);
        EffectAnimNode spark = Add<EffectAnimNode>(Child(fx, "Spark"));
        spark.Node = spark.gameObject;
        spark.Type = EffectAnimNode.BindingType.BT_BoneSocket;
        spark.TargetNodeName = "Hand";
        CameraAnimNode cameraNode = Add<CameraAnimNode>(Child(fx, "Camera"));
        cameraNode.Node = cameraNode.gameObject;
        Add<Camera>(Child(cameraNode.gameObject, "EffectCamera"));
        fx.SetActive(true);
        collection.BeginAnim(character, new Dictionary<string, Transform> { { "Hand", hand.transform } }, null);

        if (!Application.isPlaying)
        {
            collection.AnimClip = new AnimationClip();
            // Hand's local x runs in a straight line from 0.5 at time 0 to 1.5 at time 1, so time
            // 0.5 gives 1.0.
            collection.AnimClip.SetCurve("Bip01/Hand", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(1f, 1.5f)));
            // Animation mode and the Fx selection are what NodeCollectionEditorManager reports
            // through InAnimationMode and SelectObject.
            AnimationMode.StartAnimationMode();
            Selection.activeGameObject = fx;
            for (float time = 0f; time <= 1f; time += 0.5f)
            {
                collection.CurrentPlayTime = spark.CurrentPlayTime = time;
                Engine.Step(0.1f);
                Console.WriteLine("Scrubbed to " + time + ": effect at local " + spark.transform.localPosition);
            }
            return;
        }
        // Each frame moves the hand 0.1 along x, to world x 0.6, 0.7, 0.8 and 0.9 in turn, and the
        // camera node is triggered from frame 3 on.
        for (int frame = 1; frame <= 4; ++frame)
        {
            hand.transform.localPosition += new Vector3(0.1f, 0f, 0f);
            spark.CurrentPlayTime = cameraNode.CurrentPlayTime = frame * 0.1f;
            cameraNode.Triggered = frame > 2;
            Engine.Step(0.1f);
            Console.WriteLine("Frame " + frame + ": effect " + (spark.gameObject.activeInHierarchy ? "at " + spark.transform.position : "off")
                + ", camera " + (mainCamera.enabled ? "main" : "effect"));
        }
    }
}
