/*
 * Builds synthetic island screenshots in memory, imports them through the menu dialog or an
 * upload, and checks the terrain that results. Paint fixes the tile codes of the test island.
 * Screenshot maps each pixel into a map rectangle and writes a PNG. AssertIsland checks one sample
 * tile for each code. The last test feeds bad files and checks the messages and that the terrain
 * stays as it was.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class MapImportTests : SceneTest
{
    /// <summary>
    /// The map rectangles are fractions of the image size. Area0 in a 1280 x 720 shot starts at
    /// (416, 144) and spans 448 x 384, which is 4 pixels per tile.
    /// </summary>
    static readonly Rect Area0 = new Rect(0.325f, 0.2f, 0.35f, 96 * 4 / 720f), Area1 = new Rect(0.3f, 0.15f, 0.4f, 0.6095f);

    /// <summary>The map colour of tile (i, j) on the test island.</summary>
    static int Paint(int i, int j)
    {
        // Order matters. The block 60..70 by 40..50 is tested before the wider band 58..72 by
        // 38..52 around it, so code 2 only reaches the outer ring. The border test comes after the
        // inner regions.
        if (i >= 40 && i <= 50 && j >= 40 && j <= 50) return 0;
        if (i >= 60 && i <= 70 && j >= 40 && j <= 50) return 3;
        if (i >= 58 && i <= 72 && j >= 38 && j <= 52) return 2;
        if (i >= 30 && i <= 80 && j == 60) return 5;
        if (i < 10 || i > 101 || j < 7) return 8;
        return 1;
    }

    /// <summary>A screenshot with the island map in the given area, in the style the background picks.</summary>
    string Screenshot(string name, int width, int height, Rect area, Color background)
    {
        var tex = new Texture2D(width, height);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Uses pixel centres, so the floor lands on the tile under the pixel. In Area0, x
                // 616 gives u 0.4816, and (0.4816 - 0.325) / 0.35 * 112 is about 50.1, so tile 50.
                float u = (x + 0.5f) / width, v = (y + 0.5f) / height;
                int i = Mathf.FloorToInt((u - area.x) / area.width * 112), j = Mathf.FloorToInt((v - area.y) / area.height * 96);
                tex.SetPixel(x, y, i >= 0 && i < 112 && j >= 0 && j < 96 ? MapColor(Paint(i, j)) : background);
            }
        }
        string path = Path.Combine(folder, name);
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    static void AssertIsland()
    {
        // Code 0 becomes fake water at y -1 and code 3 height 2 at y 2.25. The band around it has
        // height 1, the row at j 60 becomes a path of type 1, the border is sand, and the middle
        // stays plain height-0 ground.
        Assert.True(MakeGrid.current.GetFakeWater(45, 45));
        Assert.Equal("FakeWater", Tile(45, 45).GetComponent<Renderer>().sharedMaterial.name);
        Assert.Equal(-1f, Tile(45, 45).transform.position.y);
        AssertColor(MapColor(0), Minimap(45, 45));
        Assert.Equal((2, 2.25f), (Info(65, 45).GetHeight(), Tile(65, 45).transform.position.y));
        AssertColor(MapColor(3), Minimap(65, 45));
        Assert.Equal(1, Info(59, 45).GetHeight());
        Assert.Equal((1, 1), (MakeGrid.current.GetPathType(40, 60), Info(40, 60).GetPathState()));
        AssertColor(MapColor(5), Minimap(40, 60));
        Assert.True(MakeGrid.current.GetSand(3, 50));
        Assert.Equal((0, false), (Info(56, 56).GetHeight(), MakeGrid.current.GetSand(56, 56)));
    }

    [Fact]
    public void ScreenshotFromTheMenuBuildsTheTerrainAfterTheWait()
    {
        string shot = Screenshot("map.png", 1280, 720, Area0, new Color(0.1f, 0.1f, 0.1f));
        string output = Run("button Menu", "button ReadMap", shot, "frames 20");
        // After 20 frames the terrain is not built yet. The 12 more frames below finish it, and
        // the tool state is then 2.
        Assert.Equal(0, Info(59, 45).GetHeight());

        output += Run("frames 12");
        Assert.DoesNotContain("Exception", output);
        Assert.Equal(2, InfoHolder.GetState());
        AssertIsland();
    }

    [Fact]
    public void UploadedSmallScreenshotOfTheOtherStyleBuildsTheTerrain()
    {
        // A smaller 680 x 383 shot with a light background and the Area1 layout. After the upload
        // the panel is closed.
        string shot = Screenshot("small.png", 680, 383, Area1, new Color(0.9f, 0.9f, 0.9f));
        Run("upload UploadMap " + shot, "frames 32");
        AssertIsland();
        Assert.False(Engine.Find("UploadPanel2").activeSelf);
    }

    [Fact]
    public void WrongTypeSizeOrMissingFileSaysWhy()
    {
        string text = Path.Combine(folder, "map.txt");
        File.WriteAllText(text, "not a picture");
        string small = Screenshot("small.png", 100, 100, Area0, Color.black);
        string missing = Path.Combine(folder, "missing.png");
        string noImage = Path.Combine(folder, "shot.png");
        File.WriteAllText(noImage, "not a picture either");

        // The tries are, in order: a .png that is not an image, a .txt, a 100 x 100 picture, a
        // missing path, an empty answer and an upload of the small picture. The size message is
        // counted three times among them.
        string output = Run("button Menu", "button ReadMap", noImage, "button ReadMap", text, "button ReadMap", small, "button ReadMap", missing, "button ReadMap", "", "upload UploadMap " + small, "frames 32");
        Assert.Contains("message: File must be a jpg, jpeg, png, or jfif", output);
        Assert.Equal(3, output.Split("message: File must be 1280 x 720. Please make sure you are using a screenshot of your full map.").Length - 1);
        Assert.Contains("message: Could not find file at " + missing, output);
        Assert.DoesNotContain("Exception", output);
        // The terrain is still the start state: border sand and plain ground at (45, 45).
        Assert.True(MakeGrid.current.GetSand(3, 50));
        Assert.Equal(-0.75f, Tile(45, 45).transform.position.y);
    }
}
