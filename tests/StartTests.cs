/*
 * Checks the start state by printing tool, grid and tile details with typed commands, sampling
 * tiles and reading back the minimap written to a PNG.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : SceneTest
{
    [Fact]
    public void StartBuildsGridWithSandBorderChunksAndMinimap()
    {
        string png = Path.Combine(folder, "start.png");
        string output = Run("look", "tile 56 50", "tile 3 50", "minimap " + png, "quit");

        Assert.DoesNotContain("Exception", output);
        Assert.Contains("tool 1, sub-tool 0", output);
        Assert.Contains("grid 112 x 96 tiles, chunks active 9 of 168", output);
        Assert.Matches(@"tile 56 50: height 0, water 0.*sand False.*position \(56\.00, -0\.75, 50\.00\)", output);
        Assert.Matches(@"tile 3 50: .*sand True.*position \(3\.00, -1\.00, 50\.00\)", output);
        // Samples columns 0, 37, 74 and 111 and rows 0, 19, 38, 57, 76 and 95. Border tiles must
        // be sand at y -1; inner tiles plain ground at y -0.75.
        for (int i = 0; i < 112; i += 37)
        {
            for (int j = 0; j < 96; j += 19)
            {
                bool border = i < 10 || i > 101 || j < 7;
                Assert.Equal(border, MakeGrid.current.GetSand(i, j));
                Assert.Equal(border ? -1f : -0.75f, Tile(i, j).transform.position.y);
            }
        }
        // The 3 x 3 chunks around the camera centre (56, 0, 56), tiles 48 to 71, are the ones shown.
        Assert.True(Tile(48, 71).activeInHierarchy);
        Assert.False(Tile(47, 56).activeInHierarchy);
        Assert.False(Tile(56, 72).activeInHierarchy);

        // The 2 x 2 size is replaced once LoadImage decodes the written minimap.
        var minimap = new Texture2D(2, 2);
        Assert.True(minimap.LoadImage(File.ReadAllBytes(png)));
        AssertColor(MapColor(1), minimap.GetPixel(72 + 56, 87 + 50));
        AssertColor(MapColor(8), minimap.GetPixel(72 + 3, 87 + 50));
        AssertColor(MapColor(8), minimap.GetPixel(72 + 56, 87 + 2));
    }
}
