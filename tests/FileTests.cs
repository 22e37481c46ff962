/*
 * Checks that Save, LoadLast, SaveFile, SaveAs, Export, Load and upload carry an island's heights,
 * water, paths, fences and placed objects through a file and back. They also check that an image,
 * a file that is no save, a cancelled dialog, a save whose load throws or a folder that cannot be
 * made leaves the program running and reporting what happened. Each test drives the scene with Run
 * commands, then compares the printed output, the files written or a snapshot of tile and object
 * state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class FileTests : SceneTest
{
    /// <summary>
    /// The file the Save button writes, as the first test asserts after pressing it.
    /// </summary>
    string SavePath => Path.Combine(folder, "data", "saves", "islandmanager.island");

    /// <summary>One of each kind of thing a save holds.</summary>
    void BuildIsland()
    {
        Run("key Alpha2");
        Run(Block(0, 60, 50, 64, 54));
        Run(Stroke(0, (62, 52)));
        Run(Stroke(0, (60, 50)));
        Run("key Alpha1");
        Run(Stroke(0, (60, 52)));
        Run(Stroke(0, (50, 60), (51, 60), (51, 61)));
        Run(Stroke(0, (51, 60)));
        Run("key Alpha3", "button Path3");
        Run(Stroke(0, (54, 66), (55, 66), (55, 67)));
        Run(Stroke(0, (55, 66)));
        Run("key Alpha8", "button Nature4");
        Run(Stroke(0, (66, 66), (67, 66)));
        Run("key Alpha6");
        Run(Stroke(0, (48, 56), (49, 56), (49, 57)));
        Run("key Alpha8", "button Nature1");
        Run(Clicks((70, 70)));
        Run("button Nature2");
        Run(Clicks((68, 70)));
        Run("key Alpha4", "button Building0");
        Run(Clicks((50, 50)));
        Run("key Alpha5", "button BridgeIncline0", "key E");
        Run(Clicks((58, 64)));
        Run("button BridgeIncline2", "key E");
        Run(Clicks((64, 62)));
    }

    /// <summary>What the tiles, the placed objects and the minimap show.</summary>
    static List<string> Snapshot()
    {
        var lines = new List<string>();
        // Tiles 47 to 71 on both axes hold every tile BuildIsland touches (48 to 70) plus one tile
        // of margin, so changes that spill onto neighbours are compared too.
        for (int x = 47; x < 72; x++)
        {
            for (int z = 47; z < 72; z++)
            {
                var info = Info(x, z);
                var mg = MakeGrid.current;
                // One line per tile joins its terrain, path, sand and fence state with its mesh,
                // position, waterfall child, minimap colour and the InfoHolder texture pixel, so
                // anything lost on the way through a file shows up as a differing line.
                lines.Add($"{x} {z} h{info.GetHeight()} w{info.GetState()} c{info.GetCorner()} cc{info.GetCliffCorner()} p{mg.GetPathState(x, z)} t{mg.GetPathTypeActual(x, z)} pc{info.GetPathCorner()} "
                    + $"s{mg.GetSand(x, z)} f{mg.GetFenceType(x, z)} {Tile(x, z).GetComponent<MeshFilter>().sharedMesh.name} {Tile(x, z).transform.position} {Tile(x, z).transform.Find("waterfall") != null} {Minimap(x, z)} {InfoHolder.GetTexture().GetPixel(x, z)}");
            }
        }
        // Only root objects named with "(Clone)" are listed, and they are sorted so the comparison
        // does not depend on the order objects are created or loaded in.
        lines.AddRange(Engine.Objects.Where(o => o.transform.parent == null && o.name.EndsWith("(Clone)"))
            .Select(o => $"{o.name} {o.transform.position} {o.transform.rotation.eulerAngles} {o.GetComponent<MeshFilter>().sharedMesh.name}").OrderBy(s => s));
        return lines;
    }

    [Fact]
    public void SaveThenLoadLastRestoresEverythingSaved()
    {
        BuildIsland();
        var before = Snapshot();
        // The count of eight proves BuildIsland really placed objects, so the equality at the end
        // cannot pass on two empty snapshots.
        Assert.Equal(8, before.Count(l => l.Contains("(Clone)")));

        string output = Run("button Menu", "button Save", "button Clear");
        Assert.Contains("message: file saved to " + Path.Combine(folder, "data") + "/saves/islandmanager.island", output);
        Assert.True(File.Exists(SavePath));
        // Clear must remove every clone here, or objects seen after the load could be leftovers
        // rather than loaded ones.
        Assert.DoesNotContain(Snapshot(), l => l.Contains("(Clone)"));

        // Tool 3 is chosen first, so the check below shows that the load switches the tool state
        // to 1 instead of leaving it as it was.
        output = Run("key Alpha3", "button LoadLast");
        Assert.DoesNotContain("Exception", output);
        Assert.Equal(1, InfoHolder.GetState());
        Assert.Equal(before, Snapshot());
    }

    [Fact]
    public void LoadedPathIsPickedByTheEyedropper()
    {
        Run("key Alpha3", "button Path3");
        Run(Stroke(0, (54, 66)));
        Run("button Menu", "button Save", "button Clear", "button LoadLast");
        // The eyedropper over the loaded path tile must report tool 3 and path type 3, the ones
        // used to draw it, which shows the path type came back from the file.
        Run("mouse 54 66", "key I");
        Assert.Equal((3, 3), (InfoHolder.GetState(), InfoHolder.GetStateState()));
    }

    [Fact]
    public void SaveFileAsksOnceAndSaveAsAlways()
    {
        // The first SaveFile asks for a name and gets "mine"; the second, after another edit, must
        // write to the same file without asking again.
        string output = Run("key Alpha2", "mouse 56 56", "click 0", "button Menu", "button SaveFile", "mine", "key Alpha2", "mouse 57 56", "click 0", "button SaveFile");
        string mine = Path.Combine(folder, "data", "saves", "mine.island");
        Assert.Single(output.Split('\n'), l => l.StartsWith("save dialog"));
        var saved = (SaveData)SerializationManager.Load(mine);
        // Cell 57 * 96 + 56 = 5528 is the tile under "mouse 57 56", edited only before the second
        // SaveFile, so its height of 1 in the file proves that save was written.
        Assert.Equal(1, saved.cubedata[57 * 96 + 56].height);

        // SaveAs asks again even though a file is already chosen; the SaveFile after it must not,
        // so the whole run holds a single dialog line.
        output = Run("button SaveAs", Path.Combine(folder, "other"), "button SaveFile");
        Assert.Single(output.Split('\n'), l => l.StartsWith("save dialog"));
        Assert.True(File.Exists(Path.Combine(folder, "other.island")));
        // The answer had no extension; the file and the stored platform path both end in
        // ".island".
        Assert.Equal(Path.Combine(folder, "other.island"), InfoHolder.GetPlatformPath());
    }

    [Fact]
    public void ExportWritesThroughTheDialogAndSaysSo()
    {
        // The first Export gets a path and reports success; the second gets an empty answer and
        // must report the export error instead.
        string output = Run("button Menu", "button Export", Path.Combine(folder, "export"), "button Export", "");
        Assert.Contains("message: dave data exported!", output);
        Assert.Contains("message: error exporting save data!", output);
        // The exported file reads back as a save, with ".island" added to the name given.
        Assert.NotNull(SerializationManager.Load(Path.Combine(folder, "export.island")));
    }

    [Fact]
    public void LoadThroughTheDialogAndUploadRestoreTheSave()
    {
        Run("key Alpha2");
        Run(Stroke(0, (56, 56)));
        Run("key Alpha1");
        Run(Stroke(0, (60, 50), (61, 50), (62, 50)));
        Run("key Alpha8", "button Nature2");
        Run(Clicks((66, 60)));
        Run("button Menu", "button Save", "button Clear", "button MenuPanel/Close");
        // The straight water loads back along x where a line along z stood before, and the tree
        // where a fence stood.
        Run("key Alpha1");
        Run(Stroke(0, (61, 49), (61, 50), (61, 51)));
        Run("key Alpha6");
        Run(Clicks((66, 60)));
        Run("button Menu", "button Load", SavePath);
        Assert.Equal(1, Info(56, 56).GetHeight());
        Assert.Equal("(270.00, 180.00, 0.00)", Tile(61, 50).transform.rotation.eulerAngles.ToString());
        Assert.Single(Placed("RoundTree"));

        // The upload gets two frames to finish before the checks; the closed upload panel shows it
        // ran to the end.
        Run("button Clear", "upload UploadSave " + SavePath, "frames 2");
        Assert.Equal(1, Info(56, 56).GetHeight());
        Assert.False(Engine.Find("UploadPanel").activeSelf);
    }

    [Fact]
    public void FileThatIsNoSaveOrCancelledDialogLeavesTheIslandAsItWas()
    {
        // The export is made before any edit, so any step below that loaded it would lose the
        // height, houses and bridge the checks at the end look for.
        Run("button Menu", "button Export", Path.Combine(folder, "before.island"), "button MenuPanel/Close", "key Alpha2");
        Run(Stroke(0, (56, 56)));
        Run("key Alpha4", "button Building0");
        Run(Clicks((50, 50), (50, 60)));
        Run("key Alpha5", "button BridgeIncline1");
        Run(Clicks((62, 66)));
        Run("key Alpha1");
        string junk = Path.Combine(folder, "junk.island");
        File.WriteAllText(junk, "no save");
        string image = Path.Combine(folder, "map.png");
        // A PNG from the minimap, a text file that is no save, an empty dialog answer, an upload
        // of the same text file and LoadLast each try to replace the island; "look" then prints
        // the grid.
        string output = Run("minimap " + image, "button Menu", "button Load", image, "button Load", junk, "button Load", "", "upload UploadSave " + junk, "frames 2", "button LoadLast", "look");

        Assert.DoesNotContain("Exception", output);
        // The printed grid size shows the scene still answers after all the failed loads.
        Assert.Contains("grid 112 x 96 tiles", output);
        Assert.Equal(1, Info(56, 56).GetHeight());
        Assert.Equal(2, Placed("House").Length);
        Assert.Single(Placed("ShortBridge"));
        // The text file is refused by the loader itself, not only ignored by the menu.
        Assert.Null(SerializationManager.Load(junk));
    }

    [Fact]
    public void LoadThatThrowsIsPrintedAndTheProgramGoesOn()
    {
        string broken = Path.Combine(folder, "broken.island");
        // A file whose cubedata is null makes the load throw; the test needs that exception in the
        // output and the grid still printed by the look that follows.
        File.WriteAllText(broken, "{\"cubedata\":null}");
        string output = Run("button Menu", "button Load", broken, "look");
        Assert.Contains("System.NullReferenceException", output);
        Assert.Contains("grid 112 x 96 tiles", output);
    }

    [Fact]
    public void SaveToAFolderThatCannotBeMadeSaysSo()
    {
        // A plain file named data stands where the save folder would go, so the saves folder
        // cannot be made and Save must say so.
        File.WriteAllText(Path.Combine(folder, "data"), "a file where the folder should be");
        Assert.Contains("message: could not save file to " + Path.Combine(folder, "data") + "/saves/islandmanager.island", Run("button Menu", "button Save"));
    }
}
