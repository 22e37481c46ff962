/// <summary>
/// Everything a save file holds: one record per tile (row-major, i * columns + j), the fence and
/// tree values per tile, and the fixed slots of buildings, bridges and inclines.
/// </summary>
[System.Serializable]
public class SaveData
{
    private static SaveData _current;
    public static SaveData current
    {
        get
        {
            if (_current == null)
            {
                _current = new SaveData();
            }
            return _current;
        }
        set
        {
            _current = value;
        }
    }

    public CubeData[] cubedata = new CubeData[128 * 128];
    public int[] fence = new int[128 * 128];
    public int[] tree = new int[128 * 128];
    public BuildingData[] buildingdata = new BuildingData[23];
    public BridgeData[] bridgedata = new BridgeData[10];
    public InclineData[] inclinedata = new InclineData[10];
}

[System.Serializable]
public class CubeData
{
    public int height;
    public int water;
    public bool watercorner;
    public bool cliffcorner;
    public int pathstate;
    public int pathtype;
    public int pathcorner;
    public bool sand;
}

[System.Serializable]
public class BuildingData
{
    public int x, y, z;
}

[System.Serializable]
public class BridgeData
{
    public int x, y, z;
    public int rotation;
    public int type;
    public int length;
}

[System.Serializable]
public class InclineData
{
    public int x, y, z;
    public int rotation;
    public int type;
}
