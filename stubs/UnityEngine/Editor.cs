// Stands in for the Unity editor (UnityEditor, 4.x API), which is not rebuilt here: the bundle
// build, animation mode, the selection and [InitializeOnLoad]. EditorLoader.Load is the stand-in's
// own, for a host that plays the editor.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEditor
{
    public class InitializeOnLoadAttribute : Attribute { }

    public static class EditorLoader
    {
        /// <summary>The editor's load step: runs the static constructors of [InitializeOnLoad] classes.</summary>
        public static void Load()
        {
            foreach (Type t in Assembly.Load("Assembly-CSharp").GetTypes())
                if (t.IsDefined(typeof(InitializeOnLoadAttribute), false)) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }
    }

    public static class AnimationMode
    {
        static bool on;
        public static void StartAnimationMode() { on = true; }
        public static void StopAnimationMode() { on = false; }
        public static bool InAnimationMode() { return on; }
    }

    public static class Selection
    {
        public static GameObject activeGameObject { get; set; }
    }

    public static class BuildPipeline
    {
        public static void BuildAssetBundle(UnityEngine.Object mainAsset, UnityEngine.Object[] assets, string pathName)
        {
            AssetBundle.Write(pathName, mainAsset, assets, new string[0]);
        }

        public static void BuildStreamedSceneAssetBundle(string[] levels, string locationPath)
        {
            AssetBundle.Write(locationPath, null, null, levels);
        }
    }
}
