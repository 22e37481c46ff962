/*
 * Tests that drive the user interface through typed commands and check what it shows and changes.
 * Each test starts from the fresh program that SceneTest's constructor launches. Commands go
 * through Run, and the tests read state in three ways: from InfoHolder, from scene objects found
 * by name, and from private fields read by reflection through Field. The tests cover tool keys and
 * buttons, panels, hover effects, zoom and the chunk ring, camera views, panning, display toggles,
 * the minimap, Clear and Reset, AddWater and the file dialog samples.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InterfaceTests : SceneTest
{
    /// <summary>
    /// Shorthand for Engine.Find, so the asserts below stay on one line.
    /// </summary>
    static GameObject Find(string name) => Engine.Find(name);
    /// <summary>
    /// Flattens MakeGrid's private two-dimensional chunk array with Cast and counts the active
    /// chunks. The zoom and pan tests use this count to tell the size of the shown ring: 9 is 3 x
    /// 3, 25 is 5 x 5, 49 is 7 x 7 and 81 is 9 x 9.
    /// </summary>
    static int ActiveChunks() => Field<GameObject[,]>(MakeGrid.current, "cubeHolderArray").Cast<GameObject>().Count(c => c.activeSelf);
    /// <summary>
    /// Element i of ControlManager's private ground material array. The tests read shader values
    /// from its values dictionary.
    /// </summary>
    static Material Ground(int i) => Field<Material[]>(ControlManager.current, "ground")[i];

    [Fact]
    public void ToolKeysShowTheirWindowAndPreview()
    {
        // Only four of the eight tools have a preview object, so only these names are checked.
        string[] previews = { "Buildings", "Structures", "Fences", "Tree" };
        for (int tool = 1; tool <= 8; tool++)
        {
            Run("key Alpha" + tool);
            Assert.Equal(tool, InfoHolder.GetState());
            // Filters Window1 to Window8 down to the active ones and compares the result with a
            // one-element array, so exactly the tool's own window may be open.
            Assert.Equal(new[] { tool }, Enumerable.Range(1, 8).Where(w => Find("Window" + w).activeSelf));
            // Tools 4, 5, 6 and 8 map to their preview. Tools 1, 2, 3 and 7 map to null, and then
            // no preview may be shown.
            string shown = tool == 4 ? "Buildings" : tool == 5 ? "Structures" : tool == 6 ? "Fences" : tool == 8 ? "Tree" : null;
            // With shown null, the expected side is empty, so the assert needs every preview
            // hidden. Otherwise it needs only the named one active.
            Assert.Equal(previews.Where(p => p == shown), previews.Where(p => Find(p).activeSelf));
        }
    }

    [Fact]
    public void ToolAndSubButtonsSetToolSubToolHighlightAndName()
    {
        // The second entry of ControlManager's private sound array. Its plays counter lets the
        // test check that button clicks make a sound.
        var click = Field<AudioSource[]>(ControlManager.current, "sounds")[1];
        Run("button Nature");
        Assert.Equal((8, 1), (InfoHolder.GetState(), InfoHolder.GetStateState()));
        Assert.True(Find("Window8").activeSelf);
        Assert.False(Find("Window1").activeSelf);

        // The 20 frames run before the label and the HoverButton highlight are read.
        Run("button Building", "button Building3", "frames 20");
        Assert.Equal((4, 3), (InfoHolder.GetState(), InfoHolder.GetStateState()));
        Assert.Equal("landmark 3", Find("Window4").transform.Find("Label").GetComponent<Text>().text);
        Assert.Equal(Find("Building3").transform.localPosition, Find("Window4").transform.Find("HoverButton").localPosition);
        // Three buttons were clicked since the sound was captured, so at least three plays are
        // expected; >= allows other plays on the same source.
        Assert.True(click.plays >= 3);

        Run("button Menu");
        Assert.True(Find("MenuPanel").activeSelf);
        Run("button MenuPanel/Close");
        Assert.False(Find("MenuPanel").activeSelf);
    }

    [Fact]
    public void UiUnderAnOffCanvasOrClosedPanelTakesNoClicksOrUploads()
    {
        var minimap = Find("Minimap").transform;
        // The save lands under data/saves inside the temporary folder, because the base
        // constructor points PERSISTENT_DATA_PATH at folder/data.
        string save = Path.Combine(folder, "data", "saves", "islandmanager.island");
        Run("key Alpha2");
        Run(Stroke(0, (56, 56)));
        // Saves the raised tile and then clears it, so an accepted upload of this save would bring
        // height 1 back at (56, 56).
        Run("button Menu", "button Save", "button Clear", "button MenuPanel/Close");

        // M hides the minimap canvas and the two H presses leave the whole canvas disabled. The
        // minimap click, the panel close, the upload and the Path4 click are therefore all aimed
        // at UI that is not shown.
        string output = Run("key M", "button Minimap", "button UploadPanel/Frame/Close", "upload UploadSave " + save, "frames 2", "key Alpha3", "key H", "key H", "button Path4");
        // Splitting on the message gives one more piece than it has occurrences, so subtracting
        // one counts the refusals.
        Assert.Equal(3, output.Split("is not shown").Length - 1);
        // The minimap keeps its small scale, so the refused click did not toggle it.
        Assert.Equal(0.875f, minimap.localScale.x, 3);
        Assert.Equal(0, InfoHolder.GetStateState());
        // Height 0 shows the uploaded save was not applied.
        Assert.Equal(0, Info(56, 56).GetHeight());
    }

    [Fact]
    public void HoverGrowsAButtonAndShowsItsName()
    {
        var fence = Find("Controls").transform.Find("Fence").GetComponent<RectTransform>();
        Run("hover Fence", "frames 10");
        // Comparing the two-decimal ToString text avoids float tolerance. The button has grown
        // from 100 to 104 after 10 frames of hover.
        Assert.Equal("(104.00, 104.00)", fence.sizeDelta.ToString());
        Assert.Equal("fence", Find("ToolName").GetComponent<Text>().text);
        Run("leave Fence", "frames 10");
        Assert.Equal("(100.00, 100.00)", fence.sizeDelta.ToString());
    }

    [Fact]
    public void ZoomMovesTheCameraBackPushesTheFogAndShowsWiderRings()
    {
        var camera = Find("Main Camera").transform;
        Run("scroll -1");
        // One scroll step out sets zoom to 400 / 60, about 6.667. The camera moves back by that
        // much and both fog distances grow by it.
        float zoom = 400 / 60f;
        Assert.Equal(zoom, MakeGrid.current.zoom, 3);
        Assert.Equal(-zoom, camera.localPosition.z, 3);
        Assert.Equal(16.7f + zoom, RenderSettings.fogStartDistance, 3);
        Assert.Equal(66.34f + zoom, RenderSettings.fogEndDistance, 3);
        // The shader zoom value scales with zoom over its cap of 80: 6.667 / 80 * 0.04 is about
        // 0.00333.
        Assert.Equal(zoom / 80 * 0.04f, (float)Ground(0).values["_ZoomValue"], 5);
        // At zoom 6.667 the ring is 5 x 5 chunks, against 3 x 3 at start.
        Assert.Equal(25, ActiveChunks());

        // Holding Minus keeps zooming out. The ring widens to 7 x 7 and then 9 x 9, and zoom stops
        // at 80.
        Run("hold Minus", "frames 80");
        Assert.Equal(49, ActiveChunks());
        Run("frames 80");
        Assert.Equal(81, ActiveChunks());
        Run("frames 200", "release Minus");
        Assert.Equal(80, MakeGrid.current.zoom);

        // Five steps in shrink the ring to 7 x 7. Holding Equals then brings it down to 5 x 5, and
        // at zoom 0 back to the starting 3 x 3.
        Run("scroll 1", "scroll 1", "scroll 1", "scroll 1", "scroll 1");
        Assert.Equal(49, ActiveChunks());
        Run("hold Equals", "frames 100");
        Assert.Equal(25, ActiveChunks());
        Run("frames 100", "release Equals");
        Assert.Equal(0, MakeGrid.current.zoom);
        Assert.Equal(9, ActiveChunks());
    }

    [Fact]
    public void RAndFMoveBetweenTheThreeViews()
    {
        var rig = Find("CameraRig").transform;
        // Each view change is given 70 frames. The first R lifts the rig to y 24 with a 70 degree
        // pitch and the second to y 34. Two F presses step back to y 14, z -12 and a 50 degree
        // pitch.
        Run("key R", "frames 70");
        Assert.Equal("(0.00, 24.00, -8.00)", rig.localPosition.ToString());
        Assert.Equal("(70.00, 0.00, 0.00)", rig.localEulerAngles.ToString());
        Run("key R", "frames 70");
        Assert.Equal("(0.00, 34.00, -8.00)", rig.localPosition.ToString());
        Run("key F", "frames 70", "key F", "frames 70");
        Assert.Equal("(0.00, 14.00, -12.00)", rig.localPosition.ToString());
        Assert.Equal("(50.00, 0.00, 0.00)", rig.localEulerAngles.ToString());
    }

    [Fact]
    public void PanKeepsTheCentreInsideTheGridAndTheChunksFollow()
    {
        var center = Find("CameraCenter").transform;
        // Sixty frames of rightward input move the centre so that tile 79 is shown and tile 55 is
        // not. The ring stays at nine chunks.
        Run("axis 1 0", "frames 60", "axis 0 0");
        Assert.True(Tile(79, 56).activeInHierarchy);
        Assert.False(Tile(55, 56).activeInHierarchy);
        Assert.Equal(9, ActiveChunks());

        // Six hundred frames toward -x, +z drive the centre into the grid's corner, where it stops
        // at (2, 0, 97) without an exception. Only the 2 x 2 chunks that lie inside the grid stay
        // active.
        string output = Run("axis -1 1", "frames 600", "axis 0 0");
        Assert.DoesNotContain("Exception", output);
        Assert.Equal("(2.00, 0.00, 97.00)", center.position.ToString());
        Assert.Equal(4, ActiveChunks());
        Assert.True(Tile(2, 95).activeInHierarchy);
    }

    [Fact]
    public void ZoomingOutAndInNearACornerKeepsTheRingAroundTheCamera()
    {
        var chunks = Field<GameObject[,]>(MakeGrid.current, "cubeHolderArray");
        // Moves toward the -x, -z corner, then zooms out one step and back in, which rebuilds the
        // ring.
        Run("axis -4 -4", "frames 60", "axis 0 0", "scroll -1", "scroll 1");
        // i / 3 and i % 3 walk chunk indices (0, 0) to (2, 2), and the message names whichever
        // chunk is inactive.
        Assert.All(Enumerable.Range(0, 9), i => Assert.True(chunks[i / 3, i % 3].activeSelf, $"chunk {i / 3}, {i % 3}"));
    }

    [Fact]
    public void KeysToggleGridGrassBobControlsAndMinimap()
    {
        // One press each of G, T, B and M. All six ground materials get an opaque grid colour, the
        // second grass colour is set, Bob shows and the minimap canvas turns off. A second press
        // of each reverts all four.
        Run("key G", "key T", "key B", "key M");
        Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(1f, ((Color)Ground(i).values["_GridColor"]).a));
        Assert.Equal(new Color(0.4f, 0.8f, 0.3f), (Color)Ground(0).values["_GrassColor2"]);
        Assert.True(Find("Bob").activeSelf);
        Assert.False(Find("MinimapCanvas").GetComponent<Canvas>().enabled);
        Run("key G", "key T", "key B", "key M");
        Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(0f, ((Color)Ground(i).values["_GridColor"]).a));
        Assert.Equal(0f, ((Color)Ground(0).values["_GrassColor2"]).a);
        Assert.False(Find("Bob").activeSelf);
        Assert.True(Find("MinimapCanvas").GetComponent<Canvas>().enabled);

        var canvas = Find("Canvas").GetComponent<Canvas>();
        // H cycles three states: controls hidden, then the whole canvas off too, then both back
        // on.
        Run("key H");
        Assert.Equal((false, true), (Find("Controls").activeSelf, canvas.enabled));
        Run("key H");
        Assert.Equal((false, false), (Find("Controls").activeSelf, canvas.enabled));
        Run("key H");
        Assert.Equal((true, true), (Find("Controls").activeSelf, canvas.enabled));
    }

    [Fact]
    public void MinimapClickSwitchesSizeAndHoverAddsALittle()
    {
        var minimap = Find("Minimap").transform;
        // A click switches the minimap between scale 0.875 and 1.875, and hover adds 0.02 on top
        // of either.
        Run("button Minimap");
        Assert.Equal(1.875f, minimap.localScale.x);
        Run("hover Minimap");
        Assert.Equal(1.895f, minimap.localScale.x);
        Run("button Minimap", "leave Minimap");
        Assert.Equal(0.875f, minimap.localScale.x);
        Run("hover Minimap");
        Assert.Equal(0.895f, minimap.localScale.x);
    }

    [Fact]
    public void ResetAndClearBringEveryTileBackToGround()
    {
        // Sets up one of each kind: a cliff at (56, 56), a path at (58, 56), a fence at (60, 56)
        // and a round tree at (62, 56).
        Run("key Alpha2");
        Run(Stroke(0, (56, 56)));
        Run("key Alpha3", "button Path1");
        Run(Stroke(0, (58, 56)));
        Run("key Alpha6");
        Run(Stroke(0, (60, 56)));
        Run("key Alpha8", "button Nature2");
        Run(Clicks((62, 56)));

        // Clear zeroes height, path state and fence type and removes placed trees and fences. It
        // also takes the border sand away, so (3, 50) drops to plain ground.
        Run("button Menu", "button Clear");
        Assert.Equal((0, 0, 0), (Info(56, 56).GetHeight(), MakeGrid.current.GetPathState(58, 56), MakeGrid.current.GetFenceType(60, 56)));
        Assert.Empty(Placed("RoundTree"));
        Assert.Empty(Placed("Fence"));
        Assert.Equal(-0.75f, Tile(56, 56).transform.position.y);
        Assert.False(MakeGrid.current.GetSand(3, 50));
        AssertColor(MapColor(1), Minimap(3, 50));

        // Reset restores the border sand at (3, 50), with its y of -1 and its minimap colour.
        Run("button Reset");
        Assert.True(MakeGrid.current.GetSand(3, 50));
        Assert.Equal(-1f, Tile(3, 50).transform.position.y);
        AssertColor(MapColor(8), Minimap(3, 50));
    }

    [Fact]
    public void AddWaterTurnsImportedFakeWaterIntoWater()
    {
        // Paints a full 1280 x 720 shot whose map area starts at pixel (416, 144) and spans 448 x
        // 384, which gives 4 pixels per tile over 112 x 96 tiles. Tiles 50 to 52 on both axes get
        // colour 0 and the rest of the area colour 1.
        var shot = new Texture2D(1280, 720);
        for (int x = 0; x < 1280; x++)
        {
            for (int y = 0; y < 720; y++)
            {
                bool water = x >= 416 + 4 * 50 && x < 416 + 4 * 53 && y >= 144 + 4 * 50 && y < 144 + 4 * 53;
                shot.SetPixel(x, y, water ? MapColor(0) : x >= 416 && x < 864 && y >= 144 && y < 528 ? MapColor(1) : Color.black);
            }
        }
        string path = Path.Combine(folder, "shot.png");
        File.WriteAllBytes(path, shot.EncodeToPNG());
        // The line after ReadMap answers the file dialog. The import needs 32 frames, so the
        // centre tile (51, 51) has arrived as fake water when it is read.
        Run("button Menu", "button ReadMap", path, "frames 32");
        Assert.True(MakeGrid.current.GetFakeWater(51, 51));

        // AddWater turns the fake water into real water: state 1, ground-level y and the Water4
        // mesh at the centre of the 3 x 3 square.
        Run("button AddWater");
        Assert.False(MakeGrid.current.GetFakeWater(51, 51));
        Assert.Equal(1, Info(51, 51).GetState());
        Assert.Equal(-0.75f, Tile(51, 51).transform.position.y);
        Assert.Equal("Water4", Tile(51, 51).GetComponent<MeshFilter>().sharedMesh.name);
        AssertColor(MapColor(0), Minimap(51, 51));
    }

    [Fact]
    public void FileDialogSamplesReadAndWriteTheChosenFiles()
    {
        string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
        File.WriteAllText(a, "hello ");
        File.WriteAllText(b, "world");
        var text = Find("OutputText").GetComponent<Text>();
        // Each dialog button reads the next input line as the chosen path. OpenTexts takes several
        // paths joined by ';' and shows their texts one after the other.
        Run("button OpenText", a, "frames 2");
        Assert.Equal("hello ", text.text);
        Run("button OpenTexts", a + ";" + b, "frames 3");
        Assert.Equal("hello world", text.text);

        // The save paths are given without an extension, and the files are read back as red.png
        // and sample.txt.
        Run("button SaveImage", Path.Combine(folder, "red"), "button SaveText", Path.Combine(folder, "sample"));
        // The 2 x 2 size is replaced by the decoded image's size when LoadImage succeeds.
        var red = new Texture2D(2, 2);
        Assert.True(red.LoadImage(File.ReadAllBytes(Path.Combine(folder, "red.png"))));
        Assert.Equal((100, 100, Color.red), (red.width, red.height, red.GetPixel(50, 50)));
        Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(Path.Combine(folder, "sample.txt")));

        Run("button OpenImage", Path.Combine(folder, "red.png"), "frames 2");
        Assert.Equal(100, Find("OutputImage").GetComponent<RawImage>().texture.width);
    }
}
