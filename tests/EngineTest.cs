using System;
using System.IO;
using UnityEngine;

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
