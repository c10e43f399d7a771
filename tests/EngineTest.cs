using System;
using System.IO;
using NodeCollection;
using UnityEngine;
using Xunit;

/// <summary>Each test starts in a fresh, empty scene, with the log captured.</summary>
public abstract class EngineTest : IDisposable
{
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();

    protected EngineTest()
    {
        Engine.NewScene();
        Console.SetOut(log);
    }

    public void Dispose() { Console.SetOut(console); }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; ++i) Engine.Step(0.1f);
    }
}

/// <summary>Builds effect collections and characters as a game's prefabs hold them.</summary>
public abstract class EffectTest : EngineTest
{
    protected static T Add<T>(GameObject go) where T : Component { return (T)go.AddComponent(typeof(T)); }

    protected static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// A collection with one node of each type given, each the Node of itself, left inactive so
    /// that more can be added before it is activated, as the engine instantiates a prefab.
    /// </summary>
    protected static AnimNodeCollection Collection(params System.Type[] nodeTypes)
    {
        GameObject root = new GameObject("Fx");
        root.SetActive(false);
        AnimNodeCollection collection = Add<AnimNodeCollection>(root);
        foreach (System.Type t in nodeTypes)
        {
            GameObject node = Child(root, t.Name);
            ((GenericAnimNode)node.AddComponent(t)).Node = node;
        }
        return collection;
    }

    protected static T Node<T>(AnimNodeCollection collection) where T : Component { return collection.GetComponentsInChildren<T>(true)[0]; }

    /// <summary>"Hero" at (10, 0, 0), its root bone "Bip01" at (1, 1, 0) and "Hand" at (4, 2, 0).</summary>
    protected static GameObject Character(out Transform hand)
    {
        GameObject character = new GameObject("Hero");
        character.transform.position = new Vector3(10f, 0f, 0f);
        GameObject root = Child(character, "Bip01");
        root.transform.position = new Vector3(1f, 1f, 0f);
        hand = Child(root, "Hand").transform;
        hand.position = new Vector3(4f, 2f, 0f);
        return character;
    }

    protected static void AssertAt(float x, float y, float z, Vector3 v)
    {
        Assert.Equal(new Vector3(x, y, z).ToString(), v.ToString());
    }
}
