/*
 * Tests for the placing tools: buildings with tool 4, inclines and bridges with tool 5, fences
 * with tool 6 and trees with tool 8. The tests place objects with clicks or strokes and count the
 * resulting clones with Placed. They check per-kind limits, refusals near other objects, turning,
 * removal, and that structures survive a save and load.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlacingTests : SceneTest
{
    /// <summary>
    /// Reads a private int counter by reflection: from BuildingPlacer on the Buildings object,
    /// otherwise from SlopeInclinePlacer on the named object.
    /// </summary>
    static int Count(string placer, string field) => Field<int>(placer == "Buildings" ? Engine.Find(placer).GetComponent<BuildingPlacer>() : Engine.Find(placer).GetComponent<SlopeInclinePlacer>(), field);

    [Fact]
    public void BuildingPlacesAtCursorAndIsRemovedBySubToolRightButtonOrDelete()
    {
        // Sub-tool 0 of tool 4 places a House per click. A house clicked on tile (50, 50) stands
        // at (49.5, -0.25, 49.5).
        string output = Run(new[] { "key Alpha4", "button Building0" }.Concat(Clicks((50, 50), (60, 50), (50, 60))).ToArray());
        Assert.DoesNotContain("Exception", output);
        var houses = Placed("House");
        Assert.Equal(3, houses.Length);
        Assert.Equal("(49.50, -0.25, 49.50)", houses[0].transform.position.ToString());

        // Three removal routes: a click with the Building7 sub-tool, a right click and Delete
        // under the cursor. The placer's house counter returns to 0.
        Run(new[] { "button Building7" }.Concat(Clicks((50, 50))).ToArray());
        Run("mouse 61 51", "click 1");
        Run("mouse 51 61", "key Delete");
        Assert.Empty(Placed("House"));
        Assert.Equal(0, Count("Buildings", "houses"));
    }

    [Fact]
    public void HouseAndPlayerHouseLimitsGiveTheirMessages()
    {
        Run("key Alpha4", "button Building0");
        // Eleven sites, five per row 5 apart in x, rows 4 apart in z. The last is (49, 68); it is
        // refused and ten houses remain.
        var houses = Enumerable.Range(0, 11).Select(i => (49 + (i % 5) * 5, 60 + (i / 5) * 4)).ToArray();
        string output = Run(Clicks(houses));
        Assert.Contains("message: you can only have 10 houses!", output);
        Assert.Equal(10, Placed("House").Length);

        Run("button Building1");
        // Nine sites, four per row 6 apart, against a limit of eight player houses.
        var playerHouses = Enumerable.Range(0, 9).Select(i => (49 + (i % 4) * 6, 49 + (i / 4) * 5)).ToArray();
        output = Run(Clicks(playerHouses));
        Assert.Contains("message: you can only have 8 player houses!", output);
        Assert.Equal(8, Placed("PlayerHouse").Length);
    }

    [Fact]
    public void RefusedBuildingIsGoneWithItsCountLowered()
    {
        // Raises a cliff at (61, 61) and puts water at (51, 67), so the later clicks near them
        // meet each refusal in turn.
        Run("key Alpha2");
        Run(Stroke(0, (61, 61)));
        Run("key Alpha1");
        Run(Stroke(0, (51, 67)));
        Run("key Alpha4", "button Building0");
        Run(Clicks((50, 50)));

        Assert.Contains("message: too close to another structure!", Run(Clicks((51, 51))));
        Assert.Contains("message: too close to a cliff!", Run(Clicks((60, 60))));
        Assert.Contains("message: too close to water!", Run(Clicks((50, 66))));
        // An incline at (56, 56) then blocks a house on the same tile.
        Run("key Alpha5", "button BridgeIncline0");
        Run(Clicks((56, 56)));
        Run("key Alpha4", "button Building0");
        Assert.Contains("message: too close to another structure!", Run(Clicks((56, 56))));
        // Only the first house remains and the counter stays 1, so each refused house also gave
        // its count back.
        Assert.Single(Placed("House"));
        Assert.Equal(1, Count("Buildings", "houses"));
    }

    [Fact]
    public void PlacingAnExistingLandmarkMovesIt()
    {
        Run("key Alpha4", "button Building2");
        Run(Clicks((52, 52)));
        // The second click moves the one landmark instead of adding another.
        Run(Clicks((60, 62)));
        Run("frames 2");

        var landmark = Assert.Single(Placed("Landmark2"));
        Assert.Equal("(57.50, -0.25, 61.50)", landmark.transform.position.ToString());
    }

    [Fact]
    public void InclinesAndBridgesTakeThePreviewsTurnAndAreRemoved()
    {
        // E turns the preview before the click, and the placed incline copies the preview's
        // rotation.
        Run("key Alpha5", "button BridgeIncline0", "key E");
        Run(Clicks((56, 56)));
        var incline = Assert.Single(Placed("Incline"));
        Assert.Equal(Engine.Find("Structures").transform.rotation.eulerAngles, incline.transform.rotation.eulerAngles);
        // Turned a quarter about the vertical: its x axis now lies along z.
        Vector3 axis = incline.transform.rotation * Vector3.right;
        Assert.True(System.Math.Abs(axis.x) < 1e-4 && System.Math.Abs(axis.y) < 1e-4, axis.ToString());

        // A bridge turns by 45 degrees, taking the diagonal offset and scale.
        Run("button BridgeIncline3", "key Q");
        Run(Clicks((62, 56)));
        var bridge = Assert.Single(Placed("LongBridge"));
        var preview = Engine.Find("Structures").transform;
        Assert.Equal(preview.rotation.eulerAngles, bridge.transform.rotation.eulerAngles);
        // After Q the preview sits at this diagonal offset, and the long bridge takes the 0.9 x 1
        // x 2/3 scale.
        Assert.Equal(new Vector3(0.25f, 0.25f, -0.5f), preview.localPosition);
        Assert.Equal(new Vector3(0.9f, 1, 2 / 3f).ToString(), bridge.transform.localScale.ToString());

        // The BridgeIncline4 sub-tool removes with a left click. The incline's tile comes from its
        // position with z shifted by 0.5, and the bridge goes with a right click on its tile. Both
        // counters end at 0.
        Run("button BridgeIncline4");
        Run(Clicks(((int)incline.transform.position.x, (int)(incline.transform.position.z + 0.5f))));
        Run($"mouse {(int)bridge.transform.position.x} {(int)bridge.transform.position.z}", "click 1");
        Assert.Empty(Placed("Incline"));
        Assert.Empty(Placed("LongBridge"));
        Assert.Equal((0, 0), (Count("Structures", "inclines"), Count("Structures", "bridges")));
    }

    [Fact]
    public void StructuresStandUprightAndLoadBackWithTheirScale()
    {
        // Places a default incline, a short bridge and a long bridge turned with E.
        Run("key Alpha5");
        Run(Clicks((56, 56)));
        Run("button BridgeIncline1");
        Run(Clicks((62, 62)));
        Run("button BridgeIncline3", "key E");
        Run(Clicks((70, 62)));
        Assert.Equal("(270.00, 180.00, 0.00)", Assert.Single(Placed("Incline")).transform.rotation.eulerAngles.ToString());
        Assert.Equal("(0.90, 1.00, 0.67)", Assert.Single(Placed("LongBridge")).transform.localScale.ToString());

        // Save followed by LoadLast rebuilds the structures. The rotation and both bridge scales
        // must come back unchanged.
        Run("button Menu", "button Save", "button LoadLast", "frames 2");
        Assert.Equal("(270.00, 180.00, 0.00)", Assert.Single(Placed("Incline")).transform.rotation.eulerAngles.ToString());
        Assert.Equal("(0.87, 1.00, 0.67)", Assert.Single(Placed("ShortBridge")).transform.localScale.ToString());
        Assert.Equal("(0.90, 1.00, 0.67)", Assert.Single(Placed("LongBridge")).transform.localScale.ToString());
    }

    [Fact]
    public void EleventhInclineAndBridgeGiveTheirMessages()
    {
        Run("key Alpha5", "button BridgeIncline0");
        // Eleven sites, six per row 4 apart, rows 4 apart. The eleventh meets the limit of ten.
        var tiles = Enumerable.Range(0, 11).Select(i => (49 + (i % 6) * 4, 50 + (i / 6) * 4)).ToArray();
        Assert.Contains("message: you can only have 10 inclines!", Run(Clicks(tiles)));
        Assert.Equal(10, Placed("Incline").Length);

        Run("button BridgeIncline1");
        tiles = Enumerable.Range(0, 11).Select(i => (49 + (i % 6) * 4, 60 + (i / 6) * 5)).ToArray();
        Assert.Contains("message: you can only have 10 bridges!", Run(Clicks(tiles)));
        Assert.Equal(10, Placed("ShortBridge").Length);
    }

    [Fact]
    public void FencesJoinAsLineCornerTAndCross()
    {
        Run("key Alpha6");
        // Three fences in a row give the middle tile code 1. Adding (60, 59) makes it 10, a fence
        // at (61, 61) turns (61, 60) to code 3, and (60, 61) makes (60, 60) code 11, the cross.
        Run(Stroke(0, (59, 60), (60, 60), (61, 60)));
        Assert.Equal(1, MakeGrid.current.GetFenceType(60, 60));
        Run(Stroke(0, (60, 59)));
        Assert.Equal(10, MakeGrid.current.GetFenceType(60, 60));
        Run(Stroke(0, (61, 61)));
        Assert.Equal(3, MakeGrid.current.GetFenceType(61, 60));
        Run(Stroke(0, (60, 61)));

        Assert.Equal(11, MakeGrid.current.GetFenceType(60, 60));
        // Keys each fence mesh name by the tile taken from the fence's position.
        var meshes = Placed("Fence").ToDictionary(f => ((int)f.transform.position.x, (int)f.transform.position.z), f => f.GetComponent<MeshFilter>().sharedMesh.name);
        Assert.Equal("FenceCross", meshes[(60, 60)]);
        Assert.Equal("FenceCorner", meshes[(61, 60)]);
        Assert.Equal("FenceLine", meshes[(59, 60)]);
    }

    [Fact]
    public void FencesJoinOnlyAtTheSameHeightTurnWithQAndAreRemoved()
    {
        Run("key Alpha2");
        // (55, 67) is raised one level, so the pair at x 55 spans two heights while the pair at x
        // 57 is level. The two lower fences get different codes.
        Run(Stroke(0, (55, 67)));
        Run("key Alpha6");
        Run(Stroke(0, (55, 66), (55, 67), (57, 66), (57, 67)));
        Assert.Equal(1, MakeGrid.current.GetFenceType(55, 66));
        Assert.Equal(8, MakeGrid.current.GetFenceType(57, 66));

        // Q turns the next fence, which takes code 32.
        Run("key Q");
        Run(Stroke(0, (60, 50)));
        Assert.Equal(32, MakeGrid.current.GetFenceType(60, 50));

        // A right-button stroke removes (57, 67) and Delete removes (60, 50). (57, 66) falls back
        // to code 1, and three fences remain.
        Run(Stroke(1, (57, 67)));
        Run("mouse 60 50", "key Delete");
        Assert.Equal((0, 0), (MakeGrid.current.GetFenceType(57, 67), MakeGrid.current.GetFenceType(60, 50)));
        Assert.Equal(1, MakeGrid.current.GetFenceType(57, 66));
        Assert.Equal(3, Placed("Fence").Length);
    }

    [Fact]
    public void PineNeedsNoPineLevelGroundAndNoWaterAroundOtherTreesADryFreeTile()
    {
        // Puts a cliff at (66, 50), water at (66, 60) and a fence at (60, 66). Of the five pine
        // clicks only (50, 50) and (55, 55) are kept. (51, 51) is beside the first pine, (65, 51)
        // beside the cliff and (67, 61) beside the water.
        Run("key Alpha2");
        Run(Stroke(0, (66, 50)));
        Run("key Alpha1");
        Run(Stroke(0, (66, 60)));
        Run("key Alpha6");
        Run(Stroke(0, (60, 66)));
        Run("key Alpha8", "button Nature1");
        Run(Clicks((50, 50), (51, 51), (65, 51), (67, 61), (55, 55)));
        Assert.Equal(new[] { (50, 50), (55, 55) }, Placed("PineTree").Select(t => ((int)t.transform.position.x, (int)t.transform.position.z)));

        Run("button Nature2");
        // A round tree is accepted beside a pine at (51, 51). The water tile, the fence tile and
        // the pine's tile are refused.
        Run(Clicks((51, 51), (66, 60), (60, 66), (55, 55)));
        Assert.Equal(new[] { (51, 51) }, Placed("RoundTree").Select(t => ((int)t.transform.position.x, (int)t.transform.position.z)));

        // A right click removes the round tree and Delete removes the pine at (50, 50), so one
        // pine is left.
        Run("mouse 51 51", "click 1", "mouse 50 50", "key Delete");
        Assert.Empty(Placed("RoundTree"));
        Assert.Single(Placed("PineTree"));
    }

    [Fact]
    public void PineNearTheFarEdgeSeesThePineToItsRight()
    {
        // Pans toward +x for 240 frames so that tiles near x 97 are shown. The pine at (96, 60) is
        // then refused because of the one at (97, 60).
        Run("axis 1 0", "frames 240", "axis 0 0", "key Alpha8", "button Nature1");
        Run(Clicks((97, 60), (96, 60)));
        Assert.Single(Placed("PineTree"));
    }
}
