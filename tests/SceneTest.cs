using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program afresh for each test, as a new launch would, in a temporary data folder,
/// and drives it with the start's typed commands.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string folder = Directory.CreateTempSubdirectory("planner").FullName;
    readonly TextWriter console = Console.Out;
    readonly TextReader input = Console.In;

    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(folder, "data"));
        Engine.Unload();
        InfoHolder.SetState(1);
        InfoHolder.SetPlatformPath(null);
        SaveData.current = null;
        Console.SetOut(TextWriter.Null);
        Program.Start();
    }

    /// <summary>Runs the lines as typed and returns what the program printed.</summary>
    protected string Run(params string[] lines)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        Program.Run();
        Console.SetOut(TextWriter.Null);
        return output.ToString();
    }

    protected static GameObject Tile(int x, int z)
    {
        var tiles = (GameObject[,])typeof(MakeGrid).GetField("cubeArray", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(MakeGrid.current);
        return tiles[x, z];
    }

    protected static CubeInfoHolder Info(int x, int z) => Tile(x, z).GetComponent<CubeInfoHolder>();

    public void Dispose()
    {
        Console.SetOut(console);
        Console.SetIn(input);
        Directory.Delete(folder, true);
    }
}
