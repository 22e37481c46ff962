/*
 * Tests of terrain editing by strokes. Water uses the start tool 1, cliffs tool 2, paths tool 3
 * and sand sub-tool 4 of tool 8. Each test paints with Stroke or Block and then checks tile state,
 * position, mesh, material, minimap pixel and the path texture. The last two tests check the
 * eyedropper and how a stroke records each changed tile once.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TerrainTests : SceneTest
{
    [Fact]
    public void WaterStrokePlacesWaterAndPressOnWaterRemovesIt()
    {
        // Tool 1 is active from the start. Three water tiles in a row give the ends Water1 and the
        // middle Water2Straight.
        string output = Run(Stroke(0, (56, 50), (57, 50), (58, 50)));

        Assert.DoesNotContain("Exception", output);
        foreach (int x in new[] { 56, 57, 58 })
        {
            Assert.Equal(1, Info(x, 50).GetState());
            AssertColor(MapColor(0), Minimap(x, 50));
        }
        Assert.Equal("Water2Straight", Tile(57, 50).GetComponent<MeshFilter>().sharedMesh.name);
        Assert.Equal("Water1", Tile(56, 50).GetComponent<MeshFilter>().sharedMesh.name);
        Assert.Equal(new[] { "Ground", "WaterLevel0" }, Tile(56, 50).GetComponent<Renderer>().sharedMaterials.Select(m => m.name));

        // A stroke that starts on water removes it, and the neighbour at 57 becomes an end piece.
        Run(Stroke(0, (58, 50)));
        Assert.Equal(0, Info(58, 50).GetState());
        AssertColor(MapColor(1), Minimap(58, 50));
        Assert.Equal("Water1", Tile(57, 50).GetComponent<MeshFilter>().sharedMesh.name);
    }

    [Fact]
    public void SecondPressOnCornerWaterRoundsItAndThirdRemovesIt()
    {
        // An L shape makes (57, 50) a corner. Pressing it again sets the corner flag and the
        // rounded mesh, and a third press removes the water.
        Run(Stroke(0, (56, 50), (57, 50), (57, 51)));
        Assert.Equal("Water2Corner", Tile(57, 50).GetComponent<MeshFilter>().sharedMesh.name);

        Run(Stroke(0, (57, 50)));
        Assert.True(Info(57, 50).GetCorner());
        Assert.Equal("WaterRounded", Tile(57, 50).GetComponent<MeshFilter>().sharedMesh.name);

        Run(Stroke(0, (57, 50)));
        Assert.Equal(0, Info(57, 50).GetState());
    }

    [Fact]
    public void CliffsRaiseOneLevelAtATimeAndLowerUnderTheMirroredRule()
    {
        Run("key Alpha2");
        // Raises the 5 x 5 block 60..64 by 50..54 to height 1, at y 0.75.
        Run(Block(0, 60, 50, 64, 54));
        Assert.Equal(1, Info(62, 52).GetHeight());
        Assert.Equal(0.75f, Tile(62, 52).transform.position.y);
        AssertColor(MapColor(2), Minimap(62, 52));

        // A tile rises to 2 only when all eight neighbours are at least 1: not at the block's edge.
        Run(Stroke(0, (62, 52)));
        // (60, 52) lies on the block's edge, so it stays at 1.
        Run(Stroke(0, (60, 52)));
        Assert.Equal(2, Info(62, 52).GetHeight());
        Assert.Equal(2.25f, Tile(62, 52).transform.position.y);
        AssertColor(MapColor(3), Minimap(62, 52));
        Assert.Equal(1, Info(60, 52).GetHeight());

        // Lowering 1 to 0 is refused next to a 2; the 2 lowers with Delete, then the 1 with the right button.
        Run(Stroke(1, (61, 52)));
        Assert.Equal(1, Info(61, 52).GetHeight());
        // Holding and releasing Delete over (62, 52) lowers it from 2 to 1, which then lets (61,
        // 52) go down to 0.
        Run("mouse 62 52", "hold Delete", "release Delete");
        Assert.Equal(1, Info(62, 52).GetHeight());
        Run(Stroke(1, (61, 52)));
        Assert.Equal(0, Info(61, 52).GetHeight());
        Assert.Equal(-0.75f, Tile(61, 52).transform.position.y);
        AssertColor(MapColor(1), Minimap(61, 52));
    }

    [Fact]
    public void PressOnCliffCornerRoundsIt()
    {
        Run("key Alpha2");
        Run(Block(0, 60, 50, 64, 54));
        // Pressing the block's corner tile rounds the cliff and leaves its height at 1.
        Run(Stroke(0, (60, 50)));

        Assert.True(Info(60, 50).GetCliffCorner());
        Assert.Equal(1, Info(60, 50).GetHeight());
        Assert.Equal("CliffRounded", Tile(60, 50).GetComponent<MeshFilter>().sharedMesh.name);
    }

    [Fact]
    public void WaterOnAHigherLevelGetsItsWaterfallAndIsRefusedWhereItCannotFall()
    {
        Run("key Alpha2");
        Run(Block(0, 60, 50, 64, 54));
        Run("key Alpha1");
        // Water at the middle of the block's edge gets waterfall state 1 and a waterfall child.
        // The block's corner tile refuses the water.
        Run(Stroke(0, (60, 52)));
        Run(Stroke(0, (60, 50)));

        Assert.Equal(1, Info(60, 52).GetState());
        Assert.Equal(1, Field<int>(Info(60, 52), "waterfallstate"));
        Assert.NotNull(Tile(60, 52).transform.Find("waterfall"));
        Assert.Equal(0, Info(60, 50).GetState());
        Assert.Null(Tile(60, 50).transform.Find("waterfall"));

        // Water without a waterfall that a lowered neighbour makes illegal turns to ground and
        // no longer counts as a waterfall feeding the tile beside it.
        Run("key Alpha2");
        Run(Block(0, 50, 60, 60, 66));
        Run("key Alpha1");
        Run(Stroke(0, (55, 63)));
        Run("key Alpha2");
        Run(Stroke(1, (54, 64)));
        Run(Stroke(1, (56, 63)));
        Run(Stroke(1, (53, 63)));
        // Raising (54, 64) again after the lowerings leaves (55, 63) without a legal place for its
        // water.
        Run(Stroke(0, (54, 64)));
        Assert.Equal(0, Info(55, 63).GetState());
        Run("key Alpha1");
        Run(Stroke(0, (54, 63)));
        Assert.Equal(1, Field<int>(Info(54, 63), "waterfallstate"));
    }

    [Fact]
    public void PathsPaintWithTypeCornerAndTextureAndRemove()
    {
        Run("key Alpha3", "button Path2");
        // Paints an L with path type 2, so (57, 50) is a corner.
        Run(Stroke(0, (56, 50), (57, 50), (57, 51)));
        Assert.Equal(2, MakeGrid.current.GetPathType(57, 50));
        AssertColor(MapColor(5), Minimap(57, 50));

        // The corner tile, pressed again, takes corner code 1 (left and up).
        Run(Stroke(0, (57, 50)));
        Assert.Equal(1, Info(57, 50).GetPathCorner());
        // The path texture channels are read back as bytes by scaling by 255 and rounding. Red
        // holds twice the tile's path state.
        Color pixel = InfoHolder.GetTexture().GetPixel(57, 50);
        Assert.Equal(56, Mathf.FloorToInt(pixel.b * 255 + 0.5f));
        Assert.Equal(4, Mathf.FloorToInt(pixel.g * 255 + 0.5f));
        Assert.Equal(MakeGrid.current.GetPathState(57, 50) * 2, Mathf.FloorToInt(pixel.r * 255 + 0.5f));

        // The Path0 sub-tool erases: state 0, the minimap pixel back to ground and a black texture
        // pixel.
        Run("button Path0");
        Run(Stroke(0, (56, 50)));
        Assert.Equal(0, Info(56, 50).GetPathState());
        Assert.Equal(0, MakeGrid.current.GetPathState(56, 50));
        AssertColor(MapColor(1), Minimap(56, 50));
        Assert.Equal(Color.black, InfoHolder.GetTexture().GetPixel(56, 50));
    }

    [Fact]
    public void PathCornerCodesFollowTheJoinedSides()
    {
        Run("key Alpha3", "button Path1");
        // Up and right of (60, 50): code 2; left and down of (66, 52): code 3; right and down of (70, 50): code 4.
        Run(Stroke(0, (60, 51), (60, 50), (61, 50)));
        Run(Stroke(0, (65, 52), (66, 52), (66, 51)));
        Run(Stroke(0, (71, 50), (70, 50), (70, 49)));
        Run(Stroke(0, (60, 50)));
        Run(Stroke(0, (66, 52)));
        Run(Stroke(0, (70, 50)));

        Assert.Equal(2, Info(60, 50).GetPathCorner());
        Assert.Equal(3, Info(66, 52).GetPathCorner());
        Assert.Equal(4, Info(70, 50).GetPathCorner());
    }

    [Fact]
    public void SandPaintsAndAStrokeStartingOnSandRemovesIt()
    {
        Run("key Alpha8", "button Nature4");
        // Sand drops the tile to y -1 and gives it the Sand material.
        Run(Stroke(0, (50, 50), (51, 50)));
        Assert.True(MakeGrid.current.GetSand(51, 50));
        Assert.Equal(-1f, Tile(51, 50).transform.position.y);
        Assert.Equal("Sand", Tile(51, 50).GetComponent<Renderer>().sharedMaterial.name);
        AssertColor(MapColor(8), Minimap(51, 50));

        // A stroke that starts on sand erases along its whole path. (50, 50) loses its sand and
        // (52, 50) gains none.
        Run(Stroke(0, (51, 50), (50, 50), (52, 50)));
        Assert.False(MakeGrid.current.GetSand(50, 50));
        Assert.False(MakeGrid.current.GetSand(52, 50));
        Assert.Equal(-0.75f, Tile(50, 50).transform.position.y);
        Assert.Equal("Ground", Tile(50, 50).GetComponent<Renderer>().sharedMaterial.name);
        AssertColor(MapColor(1), Minimap(50, 50));
    }

    [Fact]
    public void EyedropperPicksTheToolOfTheTile()
    {
        // Puts water at (50, 50), a type 4 path at (52, 50) and sand at (54, 50).
        Run(Stroke(0, (50, 50)));
        Run("key Alpha3", "button Path4");
        Run(Stroke(0, (52, 50)));
        Run("key Alpha8", "button Nature4");
        Run(Stroke(0, (54, 50)));

        Run("mouse 50 50", "key I");
        Assert.Equal(1, InfoHolder.GetState());
        Run("mouse 52 50", "down 2", "up 2");
        Assert.Equal((3, 4), (InfoHolder.GetState(), InfoHolder.GetStateState()));
        Run("key Alpha2", "mouse 54 50", "key I");
        Assert.Equal((8, 4), (InfoHolder.GetState(), InfoHolder.GetStateState()));
    }

    [Fact]
    public void StrokeActsOnceOnEachTileAndTicksThemOnRelease()
    {
        Run("key Alpha2");
        // The stroke passes 56, then 57, then back to 56. The changed list holds each tile once,
        // and each changed collider's centre is moved to Vector3.back while the button is held.
        Run("mouse 56 50", "down 0", "frames 1", "mouse 57 50", "mouse 56 50", "frames 3");
        var changed = Field<System.Collections.Generic.List<CubeInfoHolder>>(MakeGrid.current, "changedcubes");
        Assert.Equal(new[] { Info(56, 50), Info(57, 50) }, changed);
        Assert.Equal(Vector3.back, Tile(56, 50).GetComponent<BoxCollider>().center);

        // Releasing the button empties the list, restores the collider centre and clears each
        // tile's changed flag.
        Run("up 0");
        Assert.Empty(changed);
        Assert.Equal(Vector3.zero, Tile(56, 50).GetComponent<BoxCollider>().center);
        Assert.False(Field<bool>(Info(56, 50), "changed"));
    }
}
