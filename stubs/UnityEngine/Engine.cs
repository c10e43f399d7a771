// Stands in for the Unity engine (4.x API), which is not rebuilt here: its frame loop, time,
// coroutines, log and application state. Engine.Step and Engine.NewScene are the stand-in's own,
// for a host that plays the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;

        /// <summary>
        /// One frame: Start on the behaviours that have not started, Update on all, then the
        /// coroutines, then the objects destroyed during the frame go.
        /// </summary>
        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.Running && !b.started)
                {
                    b.started = true;
                    b.Call("Start", null);
                }
            }
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.Running) b.Call("Update", null);
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && c.owner && c.lastFrame != frame && Time.time >= c.resumeAt) c.Step();
                if (c.done || !c.owner) coroutines.Remove(c);
            }
            foreach (Object o in pendingDestroy.ToList()) o.Destroy();
            pendingDestroy.Clear();
        }

        /// <summary>A fresh, empty scene: every object gone, time at 0, no bundle open.</summary>
        public static void NewScene()
        {
            foreach (GameObject g in objects.ToList()) g.Destroy();
            pendingDestroy.Clear();
            coroutines.Clear();
            AssetBundle.open.Clear();
            Time.time = 0f;
            Application.isEditor = false;
            Application.isPlaying = true;
            Application.loadedLevelName = "";
        }

        static List<MonoBehaviour> Behaviours() { return objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList(); }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal float resumeAt;
        internal int lastFrame;
        internal bool done;

        /// <summary>Runs to the next yield: null or a number waits a frame, WaitForSeconds that long.</summary>
        internal void Step()
        {
            lastFrame = Engine.frame;
            if (!routine.MoveNext())
            {
                done = true;
                return;
            }
            WaitForSeconds wait = routine.Current as WaitForSeconds;
            resumeAt = wait == null ? 0f : Time.time + wait.seconds;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Resources
    {
        public static void UnloadUnusedAssets() { }
    }

    public static class Application
    {
        /// <summary>Folders that the host sets.</summary>
        public static string persistentDataPath { get; set; } = "";
        public static string streamingAssetsPath { get; set; } = "";
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;
        public static string loadedLevelName { get; internal set; } = "";

        /// <summary>
        /// The level must be held by an open scene bundle; the root objects not kept by
        /// DontDestroyOnLoad go at the end of the frame.
        /// </summary>
        public static void LoadLevel(string name)
        {
            if (!AssetBundle.open.Any(b => b.levels.Contains(name)))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded: no open scene bundle holds it");
                return;
            }
            loadedLevelName = name;
            foreach (GameObject g in Engine.objects)
                if (g.transform.parent == null && !g.keptOnLoad) Object.DestroyObject(g);
        }
    }
}
