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
        SaveData.current = new SaveData();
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

    protected static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);

    /// <summary>The minimap pixel of tile (x, z).</summary>
    protected static Color Minimap(int x, int z) => Field<Texture2D>(MakeGrid.current, "mapTex").GetPixel(72 + x, 87 + z);

    /// <summary>Press the button on the first tile, drag across the others, release.</summary>
    protected static string[] Stroke(int button, params (int x, int z)[] tiles)
    {
        var lines = new System.Collections.Generic.List<string> { $"mouse {tiles[0].x} {tiles[0].z}", $"down {button}", "frames 1" };
        for (int i = 1; i < tiles.Length; i++)
        {
            lines.Add($"mouse {tiles[i].x} {tiles[i].z}");
        }
        lines.Add($"up {button}");
        return lines.ToArray();
    }

    /// <summary>A stroke over every tile of the block from (x0, z0) to (x1, z1).</summary>
    protected static string[] Block(int button, int x0, int z0, int x1, int z1)
    {
        var tiles = new System.Collections.Generic.List<(int, int)>();
        for (int x = x0; x <= x1; x++)
        {
            for (int z = z0; z <= z1; z++)
            {
                tiles.Add((x, z));
            }
        }
        return Stroke(button, tiles.ToArray());
    }

    protected static void AssertColor(Color expected, Color actual)
    {
        Assert.True(Vector3.Distance(new Vector3(expected.r, expected.g, expected.b), new Vector3(actual.r, actual.g, actual.b)) < 0.01f, $"expected {expected}, got {actual}");
    }

    protected static GameObject[] Placed(string name) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(Engine.Objects, o => o.name == name + "(Clone)"));

    /// <summary>A left click on each tile in turn.</summary>
    protected static string[] Clicks(params (int x, int z)[] tiles) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.SelectMany(tiles, t => new[] { $"mouse {t.x} {t.z}", "click 0" }));

    protected static Color MapColor(int i) => Host.SceneBuilder.MapColors[i];

    public void Dispose()
    {
        Console.SetOut(console);
        Console.SetIn(input);
        Directory.Delete(folder, true);
    }
}
