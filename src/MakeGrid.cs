/*
 * Builds and runs a rows-by-columns tile board. Start creates one cube per cell, groups the cubes
 * under holder objects that are chunksize cells on a side, links each cube's CubeInfoHolder to its
 * four neighbours, paints a minimap texture, and then shows only the 3x3 block of holders around
 * the camera centre. Per-cell flags for sand, fake water, path codes, fences and trees live in
 * parallel arrays here, while height, water state and corners live on each CubeInfoHolder.
 * ResetWorld, CreateFromMap, AddWaterToMap and OnLoadEvent rewrite these values and then run a
 * second pass of CalculateMesh and CalculatePath, so every cell sees its neighbours' final values.
 * Update hands queued cubes to ChangeTick, LateUpdate grows, shrinks or shifts the visible block
 * with zoom and camera position, and save and load go through SaveData.current as flat arrays
 * indexed i*columns+j.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake stores the instance in the static current field, and other code reaches the board through
/// it.
/// </summary>
public class MakeGrid : MonoBehaviour {

    /// <summary>
    /// Prefab instantiated once per cell in Start. It must carry a BoxCollider, a MeshRenderer and
    /// a CubeInfoHolder, because this class calls GetComponent for each of them without a null
    /// check.
    /// </summary>
    [SerializeField] private GameObject cube;
    /// <summary>
    /// Only handed out by GetNullCube; this class never places it in the grid.
    /// </summary>
    [SerializeField] private CubeInfoHolder nullcube;
    /// <summary>
    /// rows is the x extent and the first array index, columns is the z extent and the second
    /// index. Cube (i,j) sits at world x=i, z=j.
    /// </summary>
    [SerializeField] private int rows; //Number of rows and columns
    [SerializeField] private int columns;
    [SerializeField] private GameObject centerobject; //Center point of the board
    /// <summary>
    /// The holder grid is ceil(rows/chunksize) by ceil(columns/chunksize). For example, 100 rows at
    /// 8 gives 13 holders, and the last of them spans only 4 rows.
    /// </summary>
    [SerializeField] private int chunksize = 8;

    private Transform centerTransform; //Its transform
    private Vector2 offset; // Offset between cubes
    /// <summary>
    /// currentPosx/y are the holder indices that contain the centre this frame, and savePosx/y are
    /// the indices the visible square was last built around. cubeholdsizex/y are the dimensions of
    /// the holder array.
    /// </summary>
    private int currentPosx, currentPosy, cubeholdsizex, cubeholdsizey, savePosx, savePosy; //Track current setpoint
    /// <summary>
    /// LateUpdate compares its magnitude with 0.1 as one trigger for shifting the visible square.
    /// </summary>
    private Vector3 dragmove;
    private Vector3 dragpos;
    private Vector3 dragOrigin;
    [SerializeField] private float dragSpeed = 0.4f;
    /// <summary>
    /// Indexed [i, j] with i in 0..rows-1 and j in 0..columns-1. Each entry's CubeInfoHolder holds
    /// that cell's height, water state and corner flags.
    /// </summary>
    private GameObject[,] cubeArray; //Main cube array
    /// <summary>
    /// Each holder parents up to chunksize x chunksize cubes, so one SetActive call shows or hides
    /// a whole chunk.
    /// </summary>
    private GameObject[,] cubeHolderArray;
    /// <summary>
    /// Fences and trees share this one slot per cell. PlaceTree refuses a cell whose slot is set,
    /// and RemoveFence and RemoveTree destroy whatever object sits there.
    /// </summary>
    private GameObject[,] fenceArray;
    private int[,] pathstate, pathtype; //0 is nopath, 1 is straight, 2 is corner, 3 is endpoint, 4 is cornerallowed
    /// <summary>
    /// True for cells drawn with the sand material and lowered by 0.25. The flag is also written
    /// into the save data.
    /// </summary>
    private bool[,] sand;
    /// <summary>
    /// Marks cells drawn with the fake-water material. AddWaterToMap turns each marked cell into
    /// real water (state 1) and clears the flag.
    /// </summary>
    private bool[,] fakewater;
    [SerializeField] private Mesh[] cubes; //All possible meshes for ground
    [SerializeField] private Mesh[] waterfall;
    /// <summary>
    /// groundMat also receives the _ZoomValue shader float in SetZoom.
    /// </summary>
    [SerializeField] private Material groundMat, sandMat, fakewaterMat, waterfallMat;
    /// <summary>
    /// Handed out by index through GetStencilMat, with no bounds check.
    /// </summary>
    [SerializeField] private Material[] stencilMat;
    /// <summary>
    /// Only the horizontal chunk movement in LateUpdate shows or hides this object.
    /// </summary>
    [SerializeField] private GameObject bob;
    //Shape of the fences
    [SerializeField] private Mesh[] fencemesh;
    /// <summary>
    /// Instantiated whenever a fence is needed on a cell whose slot is empty, at height * 1.5 and
    /// rotated -90 about x.
    /// </summary>
    [SerializeField] private GameObject fencePrefab;
    [SerializeField] private GameObject[] treePrefab; //notree, pine tree
    /// <summary>
    /// Fence code per cell: 0 means none, and 1..11 pick a mesh and rotation. Codes above 30 (32,
    /// 37, 39 from CalculateFenceShape) draw like code minus 30 but mark the alternate layout.
    /// </summary>
    private int[,] fence; //value of the fence here
    /// <summary>
    /// Tree code per cell: 0 means none. A non-zero value v instantiates treePrefab[v-1], and value
    /// 1 gets the stricter placement rules in PlaceTree.
    /// </summary>
    private int[,] tree;
    //Holders for the mappainting code
    [SerializeField] private Color[] mapColors;
    /// <summary>
    /// Every writer places cell (i,j) at pixel (72+i, 87+j). SetPixel changes only show after an
    /// Apply, through PaintMapApply or at the end of the bulk methods.
    /// </summary>
    [SerializeField] private Texture2D mapTex;
    /// <summary>
    /// CreateFromMap copies a 128x128 block of this render texture into mapTexToReadFrom and reads
    /// cell (i,j) from pixel (i,j), so only cells with both indices below 128 fall inside the
    /// copied block.
    /// </summary>
    [SerializeField] private RenderTexture mapRendTex;
    [SerializeField] private Texture2D mapTexToReadFrom;


    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one stored here.
    /// </summary>
    public static MakeGrid current;

    /// <summary>
    /// Written by SetZoom. LateUpdate compares it with 3.25, 30 and 50 to choose zoomstage.
    /// </summary>
    public float zoom;
    /// <summary>
    /// Runs from 0 to 3. The visible holder square is 2*zoomstage+3 holders on a side, so 3x3 at
    /// stage 0 and 9x9 at stage 3.
    /// </summary>
    private int zoomstage;

    //Used to find what things have changed. Only done at the end of a frame, since it is a list of values and not the getters so it is only calculated once per frame.
    private List<CubeInfoHolder> changedcubes;
    //Dictionary for the waterfall directions for shader switching
    //Setup Dictionary - Falls off bottom so 0 is fine.
    private Dictionary<int, int> directdict = new Dictionary<int, int> {
        {2, 1},
        {8, 2},
        {10, 3},
        {11, 4},
        {16, 5},
        {18, 6},
        {22, 7},
        {24, 8},
        {26, 9},
        {27, 10},
        {30, 11},
        {31, 12},
        {64, 13},
        {66, 14},
        {72, 15},
        {74, 16},
        {75, 17},
        {80, 18},
        {82, 19},
        {86, 20},
        {88, 21},
        {90, 22},
        {91, 23},
        {94, 24},
        {95, 25},
        {104, 26},
        {106, 27},
        {107, 28},
        {120, 29},
        {122, 30},
        {123, 31},
        {126, 32},
        {127, 33},
        {208, 34},
        {210, 35},
        {214, 36},
        {216, 37},
        {218, 38},
        {219, 39},
        {222, 40},
        {223, 41},
        {248, 42},
        {250, 43},
        {251, 44},
        {254, 45},
        {255, 46},
        {0, 47},
    };

    /// <summary>
    /// Bit flags for the four orthogonal neighbours in CalculateFenceShape. Left is i-1, up is j+1,
    /// right is i+1 and down is j-1, the same order in which Start passes neighbours to SetValues.
    /// </summary>
    private enum Sides {
        left = 1,
        up = 2,
        right = 4,
        down = 8,
    }

    /// <summary>
    /// Builds the board once. Arrays are allocated before the cell loop and holders are created
    /// inside it. Neighbour links are set only after every cube exists, and all holders are hidden
    /// before the 3x3 around the centre is shown again.
    /// </summary>
    private void Start() {
        centerTransform = centerobject.transform;

        cubeArray = new GameObject[rows, columns]; //Cube array
        // Rounded up so a partial last chunk still gets its own holder: 20 rows at 8 gives 3.
        cubeholdsizex = Mathf.CeilToInt((float)rows / chunksize); //Cube holder array size
        cubeholdsizey = Mathf.CeilToInt((float)columns / chunksize);

        pathstate = new int[rows, columns];
        pathtype = new int[rows, columns];
        sand = new bool[rows, columns];
        fakewater = new bool[rows, columns];
        fence = new int[rows, columns];
        tree = new int[rows, columns];
        fenceArray = new GameObject[rows, columns];

        // ControlManager.current must already be set when Start runs. These handlers are never
        // unsubscribed here.
        ControlManager.current.onLoadEvent += OnLoadEvent;
        ControlManager.current.onSaveEvent += OnSaveEvent;

        cubeHolderArray = new GameObject[cubeholdsizex, cubeholdsizey];

        for (int i = 0; i < rows; i++) {
            for(int j = 0; j < columns; j++) {
                // Each cell first paints the default colour. Later checks in this loop overwrite
                // it for the hidden last column and for the sand band.
                mapTex.SetPixel(72 + i, 87 + j, mapColors[1]); //Map Display
                pathstate[i, j] = 0;
                pathtype[i, j] = 0;
                fenceArray[i, j] = null;
                fence[i, j] = 0;
                tree[i, j] = 0;
                // Chunk index of the cell: i=17 with chunksize 8 gives 2.
                int o = Mathf.FloorToInt((float)i / chunksize); //Preemptive division
                int p = Mathf.FloorToInt((float)j / chunksize);
                // In this i-then-j order, (o*chunksize, p*chunksize) is the first cell visited in
                // its chunk, so the holder exists before any cube of that chunk is parented to it
                // below. Holders alternate their y between 0 and 0.25 according to whether o+p is
                // even or odd.
                if (i % chunksize == 0 && j % chunksize == 0) { //Checkerboard, esque pattern, honestly just housekeeping to make sure debug is completely harmless
                    cubeHolderArray[o, p] = new GameObject(o + "," + p);
                    cubeHolderArray[o, p].transform.position = new Vector3(o * chunksize, ((o + p) % 2) / 4.0f, p * chunksize); //Perfect x4 scaling
                }
                // Cubes start at y=-0.75, rotated -90 about x and 180 about z. The rest of the
                // class places cubes at y = -0.75 + 1.5 * height.
                cubeArray[i, j] = Instantiate(cube, new Vector3(i, -0.75f, j), Quaternion.Euler(new Vector3(-90, 0, 180))); //Prepare the default grounds
                cubeArray[i, j].transform.parent = cubeHolderArray[o, p].transform;
                // The first and last columns (j=0 and j=columns-1) lose their colliders. The last
                // column is also not rendered and is painted with colour 0 on the map.
                if(j == 0 || j == columns - 1) { //Outer bound check, makes sure where it is clickable is minimized
                    cubeArray[i, j].GetComponent<BoxCollider>().enabled = false;
                    if (j == columns - 1) { //Map Stuff
                        cubeArray[i, j].GetComponent<MeshRenderer>().enabled = false;
                        mapTex.SetPixel(72 + i, 87 + j, mapColors[0]);
                    }

                }
                // Sand band: 10 cells in from each x edge plus the first 7 values of j. These
                // cubes get the sand material and sit 0.25 lower, at -1.0. ResetWorld with
                // truereset and OnLoadEvent for non-zero versions reuse this same band.
                if(i < 10 || i > rows - 11 || j < 7) { //Sand Setup
                    sand[i, j] = true;
                    cubeArray[i, j].GetComponent<Renderer>().sharedMaterial = sandMat;
                    cubeArray[i, j].transform.position += Vector3.down * 0.25f;
                    mapTex.SetPixel(72 + i, 87 + j, mapColors[8]);
                }
                // The first and last x rows (i=0 and i=rows-1) lose their colliders too, so only
                // interior cells take clicks.
                if (i < 1 || i > rows - 2) { //Left and right colliders are removed at the end to reduce total active colliders.
                    cubeArray[i, j].GetComponent<BoxCollider>().enabled = false;
                }
            }
        }
        // Uploads all the SetPixel calls from the loop in one go.
        mapTex.Apply();
        // Both x and z come from rows, using integer division, so rows=100 starts the centre at
        // (50, 0, 50).
        centerTransform.position = new Vector3(Mathf.FloorToInt(rows / 2), 0, Mathf.FloorToInt(rows / 2)); //Setup Camera to be center of grid.
        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                // Neighbours are passed in the order i-1, j+1, i+1, j-1, with null past the board
                // edge. This is a separate loop because every cube must exist before it can be
                // linked.
                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetValues(((i > 0) ? cubeArray[i - 1, j] : null), ((j < columns - 1) ? cubeArray[i, j + 1] : null), ((i < rows - 1) ? cubeArray[i + 1, j] : null), ((j > 0) ? cubeArray[i, j - 1] : null), 0, this);
            }
        }
        // Every holder is hidden so that only the square activated next is visible.
        for (int i = 0; i < cubeholdsizex; i++) {
            for (int j = 0; j < cubeholdsizey; j++) {
                cubeHolderArray[i, j].SetActive(false);
            }
        }
        // Holder index of the centre. ceil(v - 0.95) behaves like floor(v + 0.05): x=50 gives
        // ceil(6.25-0.95)=6, and x=47.7 already gives 6 even though 47.7/8 is 5.96.
        currentPosx = Mathf.CeilToInt((centerTransform.position.x) / chunksize - 0.95f);
        currentPosy = Mathf.CeilToInt((centerTransform.position.z) / chunksize - 0.95f);
        savePosx = currentPosx;
        savePosy = currentPosy;
        // These nine lookups are not clamped. Both currentPosx and currentPosy must lie between 1
        // and the holder count minus 2, or they index outside cubeHolderArray.
        cubeHolderArray[currentPosx, currentPosy].SetActive(true);
        cubeHolderArray[currentPosx + 1, currentPosy + 1].SetActive(true);
        cubeHolderArray[currentPosx - 1, currentPosy + 1].SetActive(true);
        cubeHolderArray[currentPosx + 1, currentPosy - 1].SetActive(true);
        cubeHolderArray[currentPosx - 1, currentPosy - 1].SetActive(true);
        cubeHolderArray[currentPosx + 1, currentPosy].SetActive(true);
        cubeHolderArray[currentPosx - 1, currentPosy].SetActive(true);
        cubeHolderArray[currentPosx, currentPosy + 1].SetActive(true);
        cubeHolderArray[currentPosx, currentPosy - 1].SetActive(true);
    }

    /// <summary>
    /// Unity runs Awake before Start, so current and the change list exist before the first
    /// AddCubeToChange call that comes from any Start.
    /// </summary>
    private void Awake() {
        current = this; //Setup the singleton functionality
        changedcubes = new List<CubeInfoHolder>();
    }
    //Get information on if it is sand.
    public bool GetSand(int x, int y) {
        // No bounds check: x is the row index in 0..rows-1 and y the column index in 0..columns-1.
        // The same holds for the other per-cell accessors.
        return sand[x, y];
    }
    //Set that it is sand.
    public void SetSand(int x, int y, bool b) {
        sand[x, y] = b;
    }
    //Get information on if it is fakewater.
    public bool GetFakeWater(int x, int y) {
        return fakewater[x, y];
    }
    //Add a cube to the list to change ticks. (Allows lowered flicker rate and reduced calculation)
    public void AddCubeToChange(CubeInfoHolder cubeinfo) {
        // Entries are not de-duplicated, so a cube added twice gets ChangeTick twice when Update
        // flushes the list.
        changedcubes.Add(cubeinfo);
    }
    //Clears the list
    public void ClearCubes() {
        // Drops every queued cube without calling ChangeTick on it.
        changedcubes.Clear();
    }
    //Returns a nullcube object (A terrain piece that is off)
    public CubeInfoHolder GetNullCube() {
        // Handed out as is. The field is set in the inspector and not changed in this class.
        return nullcube;
    }
    //Makes the map default
    public void ResetWorld(bool truereset) {
        ControlManager.current.PreLoadEvent();
        ControlManager.current.ResetEvent();
        // The first pass restores every per-cell value and map pixel without rebuilding meshes, so
        // that the second pass below sees a fully reset neighbourhood.
        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                //Reset Pathing
                pathstate[i, j] = 0;
                pathtype[i, j] = 0;

                //Reset Fenceing
                if (fence[i, j] != 0 || tree[i, j] != 0) {
                    // Fences and trees share the fenceArray slot, so a non-zero code in either
                    // array means there is an object to destroy.
                    Destroy(fenceArray[i, j]);
                }
                fence[i, j] = 0;
                tree[i, j] = 0;

                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetWaterfallState(0);
                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetPathState(0);

                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetCorner(false);
                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetPathCorner(0);

                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetState(0);
                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetHeight(0);

                fakewater[i, j] = false;
                sand[i, j] = false;

                // Paints the default colour. For sand cells, the branch below overwrites it
                // directly with colour 8.
                PaintMap(i, j, 1);


                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetCliffCorner(false);

                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetPathState(0);
                cubeArray[i, j].GetComponent<CubeInfoHolder>().SetPathCorner(0);

                SetPathType(i, j, 0);
                SetPathState(i, j, 0);
                //Sand
                cubeArray[i, j].transform.position = new Vector3(cubeArray[i, j].transform.position.x, -0.75f, cubeArray[i, j].transform.position.z);
                // With truereset false the board is left with no sand at all. CreateFromMap calls
                // this with false and then decides sand per cell itself.
                if(truereset) {
                    if (i < 10 || i > rows - 11 || j < 7) {
                        sand[i, j] = true;
                        cubeArray[i, j].GetComponent<Renderer>().sharedMaterial = sandMat;
                        cubeArray[i, j].transform.position += Vector3.down * 0.25f;
                        mapTex.SetPixel(72 + i, 87 + j, mapColors[8]);
                    }
                }
            }
        }

        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                // Every cell's mesh is rebuilt, but paths only for interior cells, the same border
                // rule that Start uses for colliders.
                cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculateMesh(5);
                if (i != 0 && i != rows - 1 && j != 0 && j != columns - 1) {
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculatePath(true);
                }
            }
        }
        // Both textures are uploaded once after all cells have changed, rather than after each
        // pixel.
        InfoHolder.GetTexture().Apply();
        PaintMapApply();
    }
    //Intended to be added after some editing to make the final outfit of the map.
    public void AddWaterToMap() { 
        // CreateFromMap drops a fake-water cell by 0.25 only once, even when it is also sand.
        // Non-sand cells are raised back to their base height here, while sand cells keep the sand
        // drop.
        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                if (fakewater[i, j] )
                {
                    if(!sand[i,j])
                        cubeArray[i, j].transform.position += Vector3.up * 0.25f;
                    PaintMap(i, j, 0);
                    fakewater[i, j] = false;
                    // State 1 marks real water, the value that CheckAdjacentWater and PlaceTree
                    // test for. The corner flag is set on every converted cell.
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetState(1);
                    cubeArray[i, j].GetComponent<Renderer>().sharedMaterial = groundMat;
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetCorner(true);
                }
            }
        }

        // Meshes are rebuilt in a second pass, after all conversions, so each one sees the water
        // around it.
        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculateMesh(5);
                if (i != 0 && i != rows - 1 && j != 0 && j != columns - 1) {
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculatePath(true);
                }
            }
        }
        InfoHolder.GetTexture().Apply();
        PaintMapApply();
    }

    /// <summary>
    /// Rebuilds the board from the painted minimap in order: reset without sand, read the render
    /// texture, classify each cell's pixel, smooth the heights, apply terrain per class, then
    /// recompute interior meshes and paths.
    /// </summary>
    public void CreateFromMap() {
        ResetWorld(false);
        Rect rectReadPicture;
        // ReadPixels copies from the active render target, so mapRendTex is made active only for
        // the read and the target is set back to null afterwards.
        RenderTexture.active=mapRendTex;
        rectReadPicture = new Rect(0, 0, 128, 128);
        //ReadPixels method is used to read the rendered texture pixels
        mapTexToReadFrom.ReadPixels(rectReadPicture, 0, 0);
        mapTexToReadFrom.Apply();
        RenderTexture.active = null;
        int[,] find = new int[rows, columns];
        int[,] hei = new int[rows, columns];
        for (int i=0; i<rows; i++) {
            for (int j = 0; j < columns; j++) {
                // A pixel with no match defaults to class 1, default ground. The first colour
                // within 0.1 wins, so earlier mapColors entries take priority when two colours are
                // close.
                int currentGet = 1;
                for(int k=0; k<mapColors.Length; k++) {
                    if(DistanceBetweenColors(mapTexToReadFrom.GetPixel(i,j), mapColors[k], 0.1f)) {
                        currentGet = k;
                        break;
                    }
                }
                // Only classes 1..3 carry height (1 flat, 2 and 3 raised). Every other class
                // starts at 0 and can only be lifted by the smoothing below.
                if(currentGet == 1 || currentGet == 2 || currentGet == 3) {
                    hei[i, j] = currentGet;
                } else {
                    hei[i, j] = 0;
                }
                find[i, j] = currentGet;
            }
        }
        // Smoothing: for each interior cell, any of its 8 neighbours more than one below it is
        // raised by one, repeated until a full sweep changes nothing. Values only rise and never
        // pass the largest starting value, so the loop ends. Example: a 3 beside a 0 turns the 0
        // into a 1 in one sweep and a 2 in the next, leaving steps of at most one.
        int changeCheck = 1; 
        while (changeCheck != 0) {
            changeCheck = 0;
            for (int i = 1; i < rows - 1; i++) {
                for (int j = 1; j < columns - 1; j++) {
                    if (hei[i - 1, j] + 1 < hei[i, j]) {
                        hei[i - 1, j]++;
                        changeCheck++;
                    }
                    if (hei[i - 1, j + 1] + 1 < hei[i, j]) {
                        hei[i - 1, j + 1]++;
                        changeCheck++;
                    }
                    if (hei[i, j + 1] + 1 < hei[i, j]) {
                        hei[i, j + 1]++;
                        changeCheck++;
                    }
                    if (hei[i + 1, j + 1] + 1 < hei[i, j]) {
                        hei[i + 1, j + 1]++;
                        changeCheck++;
                    }
                    if (hei[i + 1, j] + 1 < hei[i, j]) {
                        hei[i + 1, j]++;
                        changeCheck++;
                    }
                    if (hei[i + 1, j - 1] + 1 < hei[i, j]) {
                        hei[i + 1, j - 1]++;
                        changeCheck++;
                    }
                    if (hei[i, j - 1] + 1 < hei[i, j]) {
                        hei[i, j - 1]++;
                        changeCheck++;
                    }
                    if (hei[i - 1, j - 1] + 1 < hei[i, j]) {
                        hei[i - 1, j - 1]++;
                        changeCheck++;
                    }
                }
            }
        }

        // Smoothed values map to cube heights: 2 gives height 1 and 3 gives height 2, while 0 or 1
        // keep the height 0 set by the reset. The height colour is painted first so the class
        // branches below can overwrite it.
        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                int fin = find[i, j];
                int heit = hei[i, j];
                if (heit == 2) {
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetHeight(1);
                    PaintMap(i, j, 2);
                }
                else if (heit == 3) {
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetHeight(2);
                    PaintMap(i, j, 3);
                }
                // Class 0 is fake water. Its pixel gets colour 0 even if smoothing raised it, and
                // it counts as sand inside the 10/10/7 band used in Start.
                if (fin == 0) {
                    PaintMap(i, j, 0);
                    cubeArray[i, j].GetComponent<Renderer>().sharedMaterial = fakewaterMat;
                    fakewater[i, j] = true;
                    if (i < 10 || i > rows - 11 || j < 7) {
                        sand[i, j] = true;
                    }
                } else if (fin == 1) { //Default
                    sand[i, j] = false;
                    PaintMap(i, j, 1);
                } else if (fin == 5) { //Pathing
                    // Path and sand classes use a wider band than Start's sand: 14 cells in from
                    // the low x edge, 14 from the high one (i > rows-15), and j below 11. Inside
                    // that band the cell becomes sand; outside it becomes a path.
                    if(i < 14 || i > rows - 15 || j < 11) {
                        sand[i, j] = true;
                        mapTex.SetPixel(72 + i, 87 + j, mapColors[8]);
                        cubeArray[i, j].GetComponent<Renderer>().sharedMaterial = sandMat;
                    } else {
                        // Path state is 1 plus 16 for each step of smoothed height above 1: heit 1
                        // gives 1, 2 gives 17 and 3 gives 33.
                        SetPathState(i, j, 1 + ((heit - 1) * 16));
                        cubeArray[i, j].GetComponent<CubeInfoHolder>().SetPathState(1);
                        SetPathType(i, j, 1);
                        PaintMap(i, j, 5);
                        sand[i, j] = false;
                    }
                } else if (fin == 8) { //Sand
                    if (i < 14 || i > rows - 15 || j < 11) {
                        sand[i, j] = true;
                        mapTex.SetPixel(72 + i, 87 + j, mapColors[8]);
                        cubeArray[i, j].GetComponent<Renderer>().sharedMaterial = sandMat;
                    }
                }
                else if (fin == 9) {
                    // Class 9 only recolours the map pixel, and only inside the sand band. The
                    // cube itself is untouched.
                    if (i < 10 || i > rows - 11 || j < 7) {
                        mapTex.SetPixel(72 + i, 87 + j, mapColors[9]);
                    }
                }
                // y = -0.75 + 1.5 * height, then minus 0.25 once for fake water or sand: height 2
                // with sand ends at 2.0.
                cubeArray[i, j].transform.position = new Vector3(cubeArray[i, j].transform.position.x, -0.75f + 1.5f * cubeArray[i, j].GetComponent<CubeInfoHolder>().GetHeight(), cubeArray[i, j].transform.position.z);
                if (fakewater[i, j]) {
                    cubeArray[i, j].transform.position += Vector3.down * 0.25f;
                }
                else if (sand[i, j]) {
                    cubeArray[i, j].transform.position += Vector3.down * 0.25f;
                }
            }
        }
        // Only interior cells are recomputed here, while ResetWorld rebuilds every mesh.
        for (int i = 1; i < rows - 1; i++) {
            for (int j = 1; j < columns - 1; j++) {
                cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculateMesh(5);
                cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculatePath(true);
            }
        }
        InfoHolder.GetTexture().Apply();
        PaintMapApply();
    }

    /// <summary>
    /// Euclidean distance between the two colours, with r, g and b as vector components, tested
    /// against x. Alpha is ignored, and the negated r axis does not change the distance. Example:
    /// (1,0,0) against (0.95,0.05,0) is about 0.071, which is under 0.1.
    /// </summary>
    private bool DistanceBetweenColors(Color a, Color b, float x) {
        return Vector3.Distance(Vector3.left * a.r + Vector3.up * a.g + Vector3.forward * a.b, Vector3.left * b.r + Vector3.up * b.g + Vector3.forward * b.b) < x;
    }

    public void PaintMap(int i, int j, int val) {
        // val indexes mapColors. The change is only visible after PaintMapApply or another
        // mapTex.Apply.
        mapTex.SetPixel(72 + i, 87 + j, mapColors[val]); //accounts for towntile 72 80 134 127   + 80 - + 7,   +87 - +12
    }

    public void PaintMapApply() {
        mapTex.Apply();
    }

    public void SetZoom(float z) {
        zoom = z;
        // The shader value is z/80*0.04, so z=40 gives 0.02. LateUpdate picks up the stored zoom
        // on its next run.
        groundMat.SetFloat("_ZoomValue", ((z / 80.0f) * 0.04f));
    }

    public void RemoveFence(int i, int j) {
        // Sets the fence code to 0 before reshaping, so the four orthogonal neighbours no longer
        // count this cell. The x neighbours pass turned 3 and 4, the j neighbours 5 and 6. Because
        // turned is 2 or more, neighbours without a fence are skipped. CalculateFenceShape reads
        // one cell beyond each neighbour, so (i,j) must be at least two cells from every edge.
        Destroy(fenceArray[i, j]);
        fence[i, j] = 0;
        CalculateFenceShape(i + 1, j, 3);
        CalculateFenceShape(i - 1, j, 4);
        CalculateFenceShape(i, j + 1, 5);
        CalculateFenceShape(i, j - 1, 6);
    }

    public void RemoveTree(int i, int j) {
        // The slot is set back to null so PlaceTree, which requires an empty slot, can fill it
        // again.
        Destroy(fenceArray[i, j]);
        fenceArray[i, j] = null;
        tree[i, j] = 0;
    }

    public int GetFenceType(int i, int j) {
        return fence[i, j];
    }

    /// <summary>
    /// True if any in-bounds orthogonal neighbour holds value, or any of the 8 neighbours when
    /// corners is set. Cells off the board are skipped rather than counted.
    /// </summary>
    private bool CheckAdjacent(int x, int y, int[,] array, int value, bool corners) {
        if (x > 0) {
            if (array[x - 1, y] == value)
                return true;
            if (corners && y > 0 && array[x - 1, y - 1] == value)
                return true;
            if (corners && y < columns - 1 && array[x - 1, y + 1] == value)
                return true;
        }
        if (x < rows - 1) {
            if (array[x + 1, y] == value)
                return true;
            if (corners && y > 0 && array[x + 1, y - 1] == value)
                return true;
            if (corners && y < columns - 1 && array[x + 1, y + 1] == value)
                return true;
        }
        if (y > 0 && array[x, y - 1] == value)
            return true;
        if (y < columns - 1 && array[x, y + 1] == value)
            return true;

        return false;
    }

    /// <summary>
    /// True only when every in-bounds neighbour (4, or 8 with corners) has height value. A cell
    /// with no in-bounds neighbours therefore passes.
    /// </summary>
    private bool CheckAdjacentHeight(int x, int y, int value, bool corners) {
        if (x > 0) {
            if (cubeArray[x - 1, y].GetComponent<CubeInfoHolder>().GetHeight() != value)
                return false;
            if (corners && y > 0 && cubeArray[x - 1, y - 1].GetComponent<CubeInfoHolder>().GetHeight() != value)
                return false;
            if (corners && y < columns - 1 && cubeArray[x - 1, y + 1].GetComponent<CubeInfoHolder>().GetHeight() != value)
                return false;
        }
        if (x < rows - 1) {
            if (cubeArray[x + 1, y].GetComponent<CubeInfoHolder>().GetHeight() != value)
                return false;
            if (corners && y > 0 && cubeArray[x + 1, y - 1].GetComponent<CubeInfoHolder>().GetHeight() != value)
                return false;
            if (corners && y < columns - 1 && cubeArray[x + 1, y + 1].GetComponent<CubeInfoHolder>().GetHeight() != value)
                return false;
        }
        if (y > 0 && cubeArray[x, y - 1].GetComponent<CubeInfoHolder>().GetHeight() != value)
            return false;
        if (y < columns - 1 && cubeArray[x, y + 1].GetComponent<CubeInfoHolder>().GetHeight() != value)
            return false;

        return true;
    }

    /// <summary>
    /// True if any orthogonal neighbour is water (state 1). Diagonals count only with corners. With
    /// rounded set, a diagonal water cell is ignored when its corner flag is set.
    /// </summary>
    private bool CheckAdjacentWater(int x, int y, bool corners, bool rounded) {
        if (x > 0) {
            if (cubeArray[x - 1, y].GetComponent<CubeInfoHolder>().GetState() == 1)
                return true;
            if (corners && y > 0 && cubeArray[x - 1, y - 1].GetComponent<CubeInfoHolder>().GetState() == 1 && (!rounded || !cubeArray[x - 1, y - 1].GetComponent<CubeInfoHolder>().GetCorner()))
                return true;
            if (corners && y < columns - 1 && cubeArray[x - 1, y + 1].GetComponent<CubeInfoHolder>().GetState() == 1 && (!rounded || !cubeArray[x - 1, y + 1].GetComponent<CubeInfoHolder>().GetCorner()))
                return true;
        }
        if (x < rows - 1) {
            if (cubeArray[x + 1, y].GetComponent<CubeInfoHolder>().GetState() == 1)
                return true;
            if (corners && y > 0 && cubeArray[x + 1, y - 1].GetComponent<CubeInfoHolder>().GetState() == 1 && (!rounded || !cubeArray[x + 1, y - 1].GetComponent<CubeInfoHolder>().GetCorner()))
                return true;
            if (corners && y < columns - 1 && cubeArray[x + 1, y + 1].GetComponent<CubeInfoHolder>().GetState() == 1 && (!rounded || !cubeArray[x + 1, y + 1].GetComponent<CubeInfoHolder>().GetCorner()))
                return true;
        }
        if (y > 0 && cubeArray[x, y - 1].GetComponent<CubeInfoHolder>().GetState() == 1)
            return true;
        if (y < columns - 1 && cubeArray[x, y + 1].GetComponent<CubeInfoHolder>().GetState() == 1)
            return true;

        return false;
    }

    public void PlaceTree(int i, int j, int val) {
        // Does nothing for val 0 or an occupied slot. Value 1 needs: no tree of value 1 among the
        // 8 neighbours, all 8 neighbours at this cell's height, no water neighbour under the
        // rounded rule, and an empty tree code here. Any other value needs no tree, no fence and a
        // non-water cell.
        if (val == 0 || fenceArray[i, j] != null) {
            return;
        }
        if (val == 1) { //Pine Tree
            if (!CheckAdjacent(i, j, tree, 1, true) && CheckAdjacentHeight(i, j, cubeArray[i, j].GetComponent<CubeInfoHolder>().GetHeight(), true) && !CheckAdjacentWater(i, j, true, true) && tree[i, j] == 0) {
                // Placed at the cell's x and z with y = height * 1.5 and no rotation. The prefab
                // index is val-1, so val 1 uses treePrefab[0].
                fenceArray[i, j] = Instantiate(treePrefab[val - 1], (Vector3.right * i) + (Vector3.forward * j) + (Vector3.up * cubeArray[i, j].GetComponent<CubeInfoHolder>().GetHeight() * 1.5f), Quaternion.Euler(Vector3.left * 0));
                tree[i, j] = val;
            }
        }
        else {
            if (tree[i, j] == 0 && fence[i, j] == 0 && cubeArray[i, j].GetComponent<CubeInfoHolder>().GetState() != 1) {
                fenceArray[i, j] = Instantiate(treePrefab[val - 1], (Vector3.right * i) + (Vector3.forward * j) + (Vector3.up * cubeArray[i, j].GetComponent<CubeInfoHolder>().GetHeight() * 1.5f), Quaternion.Euler(Vector3.left * 0));
                tree[i, j] = val;
            }
        }
    }

    public void PlaceFence(int i, int j, int val) {
        // Sets the code, mesh and rotation straight from val without looking at the neighbours.
        // The mesh and rotation follow val % 30, so 37 draws like 7 but keeps 37 in the fence
        // array. For remainders outside 1..11 the object is only created if missing, and the code
        // is not written.
        if (val == 0) {
            return;
        }
        if (fenceArray[i, j] == null) {
            fenceArray[i, j] = Instantiate(fencePrefab, (Vector3.right * i) + (Vector3.forward * j) + (Vector3.up * cubeArray[i, j].GetComponent<CubeInfoHolder>().GetHeight() * 1.5f), Quaternion.Euler(Vector3.left * 90));
        }
        // fencemesh[0] serves codes 1 and 2, [1] codes 3..6, [2] codes 7..10 and [3] code 11.
        // Within the corner groups the extra z rotation steps through 180, 270, 0 and 90; codes 1
        // and 2 use 0 and 90.
        switch (val % 30) {
            case 1:
                fence[i, j] = val;
                //Single
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                break;
            case 2:
                fence[i, j] = val;
                //Dual
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                break;
            case 3:
                fence[i, j] = val;
                //Corner
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 180);
                break;
            case 4:
                fence[i, j] = val;
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 270);
                break;
            case 5:
                fence[i, j] = val;
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                break;
            case 6:
                fence[i, j] = val;
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                break;
            case 7:
                fence[i, j] = val;
                //Corner
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 180);
                break;
            case 8:
                fence[i, j] = val;
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 270);
                break;
            case 9:
                fence[i, j] = val;
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                break;
            case 10:
                fence[i, j] = val;
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                break;
            case 11:
                fence[i, j] = val;
                //cross
                fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[3];
                fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                break;
        }
    }

    /// <summary>
    /// Derives a cell's fence code from its four orthogonal neighbours. A neighbour counts only if
    /// it has a fence and the same height, which builds the bit set s and the count target. turned
    /// then chooses between two code tables, and the result sets fence[i,j] along with the mesh and
    /// rotation. i±1 and j±1 are read without bounds checks.
    /// </summary>
    public void CalculateFenceShape(int i, int j, int turned) {
        // Runs when the cell already has a fence, or when turned is 0 or 1, which also puts a
        // fence on an empty cell. Removals pass 3..6, so empty neighbours are left alone.
        if (fence[i, j] != 0 || (turned < 2 && (fence[i, j] == 0 || turned >= 2))) {
            if (fenceArray[i, j] == null) {
                fenceArray[i, j] = Instantiate(fencePrefab, (Vector3.right * i) + (Vector3.forward * j) + (Vector3.up * cubeArray[i, j].GetComponent<CubeInfoHolder>().GetHeight() * 1.5f), Quaternion.Euler(Vector3.left * 90));
            }
            int h = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetHeight();
            int hleft = cubeArray[i - 1, j].GetComponent<CubeInfoHolder>().GetHeight();
            int hup = cubeArray[i, j + 1].GetComponent<CubeInfoHolder>().GetHeight();
            int hright = cubeArray[i + 1, j].GetComponent<CubeInfoHolder>().GetHeight();
            int hdown = cubeArray[i, j - 1].GetComponent<CubeInfoHolder>().GetHeight();
            int target = 0;
            Sides s = 0; //This part of the code notes what cube should be, since a value of 0 is impossible, use it as the base for skipping


            // Example: fenced neighbours at i-1 and j+1, both at this height, give s = left|up and
            // target 2. That yields code 3, the corner mesh turned 180.
            if (fence[i - 1, j] != 0 && h == hleft) {
                s |= Sides.left;
                target++;
            }
            if (fence[i, j + 1] != 0 && h == hup) {
                s |= Sides.up;
                target++;
            }
            if (fence[i + 1, j] != 0 && h == hright) {
                s |= Sides.right;
                target++;
            }
            if (fence[i, j - 1] != 0 && h == hdown) {
                s |= Sides.down;
                target++;
            }

            //Deal with weird width cases
            bool part = false;
            // turned 1 always uses the part table. For 3 and 4 the test evaluates as (target is 1
            // and up is set) or down is set; otherwise turned becomes 2. For 5 and 6 part stays
            // false either way, and turned becomes 2 unless the matching test passes.
            if (turned == 1) {
                part = true;
            } else if (turned == 3 || turned == 4) {
                if (target == 1 && (s & Sides.up) != 0 || (s & Sides.down) != 0) { 
                    part = true;
                } else {
                    turned = 2;
                }
            } else if (turned == 5 || turned == 6) {
                if (target == 1 && (s & Sides.left) != 0 || (s & Sides.right) != 0) {
                    part = false;
                } else {
                    turned = 2;
                }
            }

            // With turned 2, a cell already holding a code above 30 keeps the part table, so a
            // reshape keeps that marker.
            if (turned == 2 && fence[i, j] > 30) {
                part = true;
            }

            if (!part) {
                // Non-part table: no links gives 1; a single link gives 1 on the x axis, 8 for up
                // and 10 for down. Two links give corners 3..6, 32 for up+down or 1 for
                // left+right. Three links give 37, 8, 39 or 10 depending on the missing side, and
                // four links give 11.
                if (target == 0) {
                    fence[i, j] = 1;
                    fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                    fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                } else if (target == 1) {
                    //1 fence
                    if ((s & Sides.left) != 0 || (s & Sides.right) != 0) {
                        fence[i, j] = 1;
                        //Line
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                    } else if ((s & Sides.up) != 0) {
                        fence[i, j] = 8;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 270);
                    } else if ((s & Sides.down) != 0) {
                        fence[i, j] = 10;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                    }
                }
                else if (target == 2) {
                    //2 fence
                    if ((s & Sides.left) != 0 && (s & Sides.up) != 0) {
                        fence[i, j] = 3;
                        //Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 180);
                    } else if ((s & Sides.up) != 0 && (s & Sides.right) != 0) {
                        fence[i, j] = 4;
                        //Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 270);
                    } else if ((s & Sides.right) != 0 && (s & Sides.down) != 0) {
                        fence[i, j] = 5;
                        //Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                    } else if ((s & Sides.down) != 0 && (s & Sides.left) != 0) {
                        fence[i, j] = 6;
                        //Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                    } else if ((s & Sides.up) != 0 && (s & Sides.down) != 0) {
                        fence[i, j] = 32;
                        //Line Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                    } else if ((s & Sides.left) != 0 && (s & Sides.right) != 0) {
                        fence[i, j] = 1;
                        //Line Straight
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                    }
                }
                else if (target == 3) {
                    //3 fence
                    if ((s & Sides.right) == 0) {
                        fence[i, j] = 37;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 180);
                    } else if ((s & Sides.down) == 0) {
                        fence[i, j] = 8;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 270);
                    } else if ((s & Sides.left) == 0) {
                        fence[i, j] = 39;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                    } else if ((s & Sides.up) == 0) {
                        fence[i, j] = 10;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                    }
                }
                else {
                    fence[i, j] = 11;
                    //4 fence
                    fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[3];
                    fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                }
            } else {
                // Part table: the same as above, except that no links or a single up or down link
                // give 32, and a single left or right link gives 37 or 39.
                if (target == 0) {
                    fence[i, j] = 32;
                    //Line Corner
                    fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                    fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                } else if (target == 1) {
                    //1 fence
                    if ((s & Sides.up) != 0 || (s & Sides.down) != 0) {
                        fence[i, j] = 32;
                        //Line Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                    } else if ((s & Sides.left) != 0) {
                        fence[i, j] = 37;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 180);
                    } else if ((s & Sides.right) != 0) {
                        fence[i, j] = 39;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                    }
                } else if (target == 2) {
                    //2 fence
                    if ((s & Sides.left) != 0 && (s & Sides.up) != 0) {
                        fence[i, j] = 3;
                        //Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 180);
                    } else if ((s & Sides.up) != 0 && (s & Sides.right) != 0) {
                        fence[i, j] = 4;
                        //Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 270);
                    } else if ((s & Sides.right) != 0 && (s & Sides.down) != 0) {
                        fence[i, j] = 5;
                        //Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                    } else if ((s & Sides.down) != 0 && (s & Sides.left) != 0) {
                        fence[i, j] = 6;
                        //Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[1];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                    } else if ((s & Sides.up) != 0 && (s & Sides.down) != 0) {
                        fence[i, j] = 32;
                        //Line Corner
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                    } else if ((s & Sides.left) != 0 && (s & Sides.right) != 0) {
                        fence[i, j] = 1;
                        //Line Straight
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[0];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                    }
                } else if (target == 3) {
                    //3 fence
                    if ((s & Sides.right) == 0) {
                        fence[i, j] = 37;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 180);
                    } else if ((s & Sides.down) == 0) {
                        fence[i, j] = 8;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 270);
                    } else if ((s & Sides.left) == 0) {
                        fence[i, j] = 39;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                    } else if ((s & Sides.up) == 0) {
                        fence[i, j] = 10;
                        //Cross
                        fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[2];
                        fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.forward * 90);
                    }
                }
                else {
                    fence[i, j] = 11;
                    //4 fence
                    fenceArray[i, j].GetComponent<MeshFilter>().mesh = fencemesh[3];
                    fenceArray[i, j].transform.rotation = Quaternion.Euler(Vector3.left * 90);
                }
            }
        }
    }

    private void OnLoadEvent() {
        // Handler for ControlManager's load event. It restores each cell whose saved CubeData at
        // i*columns+j is non-null, so i=3, j=5 with 100 columns reads entry 305; cells with null
        // data keep their current state. The first pass writes values and map pixels, and the
        // second rebuilds meshes and re-places fences and trees, so neighbour checks see every
        // restored height and water state.
        InfoHolder.SetClick(false);
        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                if (SaveData.current.cubedata[i * columns + j] != null) {
                    // The pixel is reset to the default colour first. Height, path, water and sand
                    // paints below overwrite it in that order, so water wins over path and height.
                    PaintMap(i, j, 1);
                    fakewater[i, j] = false;

                    pathstate[i, j] = SaveData.current.cubedata[i * columns + j].pathstate;
                    pathtype[i, j] = SaveData.current.cubedata[i * columns + j].pathtype;

                    // A fence object is kept when the save also has a fence here, so PlaceFence
                    // later reuses it. It is destroyed when the save has none.
                    if (fence[i, j] != 0 && SaveData.current.fence[i * columns + j] == 0) {
                        Destroy(fenceArray[i, j]);
                        fenceArray[i, j] = null;
                    }

                    // Any tree object is removed here. Trees are recreated from the save in the
                    // second pass.
                    if (tree[i, j] != 0) {
                        Destroy(fenceArray[i, j]);
                        fenceArray[i, j] = null;
                    }

                    if (SaveData.current.fence != null) {
                        fence[i, j] = SaveData.current.fence[i * columns + j];
                    } else {
                        fence[i, j] = 0;
                    }

                    tree[i, j] = 0;


                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetWaterfallState(0);
                    // The cube's path flag becomes 1 whenever the saved path type is non-zero.
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetPathState(SaveData.current.cubedata[i * columns + j].pathtype != 0 ? 1 : 0);

                    sand[i, j] = SaveData.current.cubedata[i * columns + j].sand;

                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetCorner(SaveData.current.cubedata[i * columns + j].watercorner);
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetPathCorner(SaveData.current.cubedata[i * columns + j].pathcorner);

                    int waterinfo = SaveData.current.cubedata[i * columns + j].water;
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetState(waterinfo);
                    int heightinfo = SaveData.current.cubedata[i * columns + j].height;
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetHeight(heightinfo);
                    // Height colours 2 and 3 are heightinfo+1, and they are skipped for water
                    // cells.
                    if (heightinfo != 0 && waterinfo==0) { //Set the map display
                        PaintMap(i, j, heightinfo + 1);
                    }
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetCliffCorner(SaveData.current.cubedata[i * columns + j].cliffcorner);

                    int pathinfo = SaveData.current.cubedata[i * columns + j].pathtype;
                    SetPathType(i, j, pathinfo);
                    if (pathinfo != 0) {
                        PaintMap(i, j, 5);   
                    }

                    if (waterinfo != 0) {
                        PaintMap(i, j, 0);
                    }

                    cubeArray[i, j].transform.position = new Vector3(cubeArray[i, j].transform.position.x, -0.75f + 1.5f * SaveData.current.cubedata[i * columns + j].height, cubeArray[i, j].transform.position.z);
                    // Version 0 uses the saved sand flag and paints sand only over non-water
                    // cells. Any other version recomputes sand from the 10/10/7 band, overriding
                    // the saved flag and painting colour 8 even over water. After the loop the
                    // version is set back to 0.
                    if(InfoHolder.VersionGet() == 0) {
                        if (sand[i, j]) {
                            cubeArray[i, j].transform.position += Vector3.down * 0.25f;
                            if (waterinfo == 0) {
                                PaintMap(i, j, 8);
                            }
                        }
                    } else {
                        if (i < 10 || i > rows - 11 || j < 7) {
                            sand[i, j] = true;
                            cubeArray[i, j].transform.position += Vector3.down * 0.25f;
                            PaintMap(i, j, 8);
                        }
                    }
                }
            }
        }
        InfoHolder.VersionSet(0);
        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                if (SaveData.current.cubedata[i * columns + j] != null) {
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculateMesh(5);
                    if (i != 0 && i != rows - 1 && j != 0 && j != columns - 1) {
                        cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculatePath(true);
                    }
                    // PlaceFence applies the restored code's mesh without checking neighbours.
                    // PlaceTree runs after it, so a cell with both a saved fence and a saved tree
                    // keeps only the fence. A value-1 tree also only sees trees already placed
                    // earlier in this i-then-j order.
                    PlaceFence(i, j, fence[i, j]);
                    PlaceTree(i, j, SaveData.current.tree[i * columns + j]);
                }
            }
        }
        mapTex.Apply();
        InfoHolder.GetTexture().Apply();
    }

    private void OnSaveEvent() {
        // Handler for ControlManager's save event. It writes every cell into SaveData.current at
        // i*columns+j and creates CubeData where an entry is missing. The fence and tree arrays
        // are written without being allocated here, so they must already hold rows*columns
        // entries.
        InfoHolder.SetClick(false);
        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                if (SaveData.current.cubedata[i * columns + j] == null) {
                    SaveData.current.cubedata[i * columns + j] = new CubeData();
                }

                SaveData.current.cubedata[i * columns + j].pathstate = pathstate[i, j];
                SaveData.current.cubedata[i * columns + j].pathtype = pathtype[i, j];

                SaveData.current.cubedata[i * columns + j].sand = sand[i, j];

                SaveData.current.cubedata[i * columns + j].water = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetState();
                SaveData.current.cubedata[i * columns + j].watercorner = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetCorner();
                SaveData.current.cubedata[i * columns + j].pathcorner = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetPathCorner();
                SaveData.current.cubedata[i * columns + j].height = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetHeight();
                SaveData.current.cubedata[i * columns + j].cliffcorner = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetCliffCorner();
                
                SaveData.current.fence[i * columns + j] = fence[i, j];
                SaveData.current.tree[i * columns + j] = tree[i, j];
            }
        }
    }

    public int GetWidth() {
        // rows is the x extent. LateUpdate uses it to clamp the centre.
        return rows;
    }
    public int GetHeight() {
        // Returns columns, the z extent of the board, not the height of any cell.
        return columns;
    }

    public Mesh GetCube(int i) {
        // Index into the ground meshes, with no bounds check.
        return cubes[i];
    }

    public Mesh GetWaterfall(int i) {
        return waterfall[i];
    }

    public Material GetGroundMat() {
        return groundMat;
    }

    public Material GetGroundMat(bool issand) {
        // Returns the sand material for sand cells and the ground material otherwise.
        if (issand)
            return sandMat;
        else
            return groundMat;
    }

    public Material GetSandMat() {
        return sandMat;
    }

    public Material GetFakeWaterMat() {
        return fakewaterMat;
    }

    public Material GetWaterfallMat() {
        return waterfallMat;
    }

    public Material GetStencilMat(int i) {
        return stencilMat[i];
    }

    private void Update() {
        // Flushes queued cubes only when a mouse button or the Delete key is released, so all
        // changes queued during a drag are handled together, with one ChangeTick per queued entry.
        // An inactive cube is switched on for its ChangeTick and off again afterwards, so its own
        // active state is unchanged.
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Delete)) {
            foreach (CubeInfoHolder cube in changedcubes) {
                bool b = cube.gameObject.activeSelf;
                if (!b) {
                    cube.gameObject.SetActive(true);
                }
                cube.ChangeTick();
                if (!b) {
                    cube.gameObject.SetActive(false);
                }
            }
            // Cleared after the loop. ChangeTick must not add to this list while it is being
            // enumerated, or the foreach throws.
            changedcubes.Clear();
        }
    }
    //Set the Path State and Type
    public void SetPathState(int i, int j, int val) {
        pathstate[i, j] = val;
    }

    public void SetPathType(int i, int j, int val) {
        pathtype[i, j] = val;
    }

    public int GetDict(int i) {
        // A key missing from directdict gives 0, because TryGetValue leaves its out value at the
        // default. Key 0 itself maps to 47.
        int retvalue = 0;
        directdict.TryGetValue(i, out retvalue);
        return retvalue;
    }
    //Get the Path State and Type
    public int GetPathState(int i, int j) {
        // Raw stored value, which includes the 16-per-height-step part written by CreateFromMap.
        return pathstate[i, j];
    }

    public int GetPathType(int i, int j) {
        // Returns pathtype modulo 16, so 17 gives 1. GetPathTypeActual returns the raw value.
        return pathtype[i, j] % 16;
    }

    public int GetPathTypeActual(int i, int j) {
        return pathtype[i, j];
    }
    //Functions to bound the cubeholder to values.
    private int clampLeft(int i) {
        return Mathf.Max(0, i);
    }
    private int clampRight(int i) {
        return Mathf.Min(cubeholdsizex-1, i);
    }
    private int clampDown(int i) {
        return Mathf.Max(0, i);
    }
    private int clampUp(int i) {
        return Mathf.Min(cubeholdsizey-1, i);
    }
    //Get the GameObject of the parent holder
    private GameObject GetClampedCHA(int x, int y) {
        // x is clamped into 0..cubeholdsizex-1 and y into 0..cubeholdsizey-1, so ring positions
        // off the grid hit the edge holder instead of throwing: x=-2 gives 0.
        return cubeHolderArray[clampLeft(clampRight(x)), clampDown(clampUp(y))];
    }
    //The part of the code that setups the zoomstages based on their current zoom, and then sets the visibility of the CubeHolders to avoid overdraw.
    private void LateUpdate() {
        // The keyboard axes move the centre at up to 10 units per second along its local axes,
        // since Translate defaults to self space. The position is then held within x 2..width-2
        // and z -1..height+1.
        float translationX = Input.GetAxis("Horizontal");
        float translationY = Input.GetAxis("Vertical");
        centerTransform.Translate(new Vector3(translationX * 10f* Time.deltaTime, 0, translationY * 10f * Time.deltaTime));
        if(centerTransform.transform.position.x < 2) {
            centerTransform.transform.position = new Vector3(2, centerTransform.transform.position.y, centerTransform.transform.position.z);
        }
        if (centerTransform.transform.position.x > GetWidth() - 2) {
            centerTransform.transform.position = new Vector3(GetWidth() - 2, centerTransform.transform.position.y, centerTransform.transform.position.z);
        }
        if (centerTransform.transform.position.z < -1) {
            centerTransform.transform.position = new Vector3(centerTransform.transform.position.x, centerTransform.transform.position.y, -1);
        }
        if (centerTransform.transform.position.z > GetHeight() + 1) {
            centerTransform.transform.position = new Vector3(centerTransform.transform.position.x, centerTransform.transform.position.y, GetHeight() + 1);
        }

        // Zoom stages: above 3.25 adds the ring two holders out (5x5), above 30 the ring three out
        // (7x7), and above 50 the ring four out (9x9). Upward checks can chain within one frame,
        // because each check sees the stage the previous one set. On the way down, the 2-to-1
        // check runs before the 3-to-2 one, so dropping from stage 3 to 1 takes two frames. At
        // exactly a threshold nothing changes.
        if (zoom > 3.25 && zoomstage == 0) {
            zoomstage = 1;
            GetClampedCHA(currentPosx - 2, currentPosy + 1).SetActive(true);
            GetClampedCHA(currentPosx - 2, currentPosy    ).SetActive(true);
            GetClampedCHA(currentPosx - 2, currentPosy - 1).SetActive(true);
            GetClampedCHA(currentPosx + 2, currentPosy + 1).SetActive(true);
            GetClampedCHA(currentPosx + 2, currentPosy    ).SetActive(true);
            GetClampedCHA(currentPosx + 2, currentPosy - 1).SetActive(true);

            GetClampedCHA(currentPosx - 2, currentPosy + 2).SetActive(true);
            GetClampedCHA(currentPosx - 1, currentPosy + 2).SetActive(true);
            GetClampedCHA(currentPosx    , currentPosy + 2).SetActive(true);
            GetClampedCHA(currentPosx + 2, currentPosy + 2).SetActive(true);
            GetClampedCHA(currentPosx + 1, currentPosy + 2).SetActive(true);

            GetClampedCHA(currentPosx - 2, currentPosy - 2).SetActive(true);
            GetClampedCHA(currentPosx - 1, currentPosy - 2).SetActive(true);
            GetClampedCHA(currentPosx    , currentPosy - 2).SetActive(true);
            GetClampedCHA(currentPosx + 2, currentPosy - 2).SetActive(true);
            GetClampedCHA(currentPosx + 1, currentPosy - 2).SetActive(true);
        }

        if (zoom > 30 && zoomstage == 1) {
            zoomstage = 2;

            GetClampedCHA(currentPosx - 3, currentPosy + 2).SetActive(true);
            GetClampedCHA(currentPosx - 3, currentPosy + 1).SetActive(true);
            GetClampedCHA(currentPosx - 3, currentPosy    ).SetActive(true);
            GetClampedCHA(currentPosx - 3, currentPosy - 1).SetActive(true);
            GetClampedCHA(currentPosx - 3, currentPosy - 2).SetActive(true);

            GetClampedCHA(currentPosx + 3, currentPosy + 2).SetActive(true);
            GetClampedCHA(currentPosx + 3, currentPosy + 1).SetActive(true);
            GetClampedCHA(currentPosx + 3, currentPosy    ).SetActive(true);
            GetClampedCHA(currentPosx + 3, currentPosy - 1).SetActive(true);
            GetClampedCHA(currentPosx + 3, currentPosy - 2).SetActive(true);

            GetClampedCHA(currentPosx - 2, currentPosy + 3).SetActive(true);
            GetClampedCHA(currentPosx - 1, currentPosy + 3).SetActive(true);
            GetClampedCHA(currentPosx    , currentPosy + 3).SetActive(true);
            GetClampedCHA(currentPosx + 2, currentPosy + 3).SetActive(true);
            GetClampedCHA(currentPosx + 1, currentPosy + 3).SetActive(true);

            GetClampedCHA(currentPosx - 2, currentPosy - 3).SetActive(true);
            GetClampedCHA(currentPosx - 1, currentPosy - 3).SetActive(true);
            GetClampedCHA(currentPosx    , currentPosy - 3).SetActive(true);
            GetClampedCHA(currentPosx + 2, currentPosy - 3).SetActive(true);
            GetClampedCHA(currentPosx + 1, currentPosy - 3).SetActive(true);

            GetClampedCHA(currentPosx - 3, currentPosy - 3).SetActive(true); 
            GetClampedCHA(currentPosx - 3, currentPosy + 3).SetActive(true);
            GetClampedCHA(currentPosx + 3, currentPosy - 3).SetActive(true);
            GetClampedCHA(currentPosx + 3, currentPosy + 3).SetActive(true);
        }

        // Hiding uses the same ring but skips any side whose clamped index would fall inside the
        // remaining 5x5. With currentPosx=2, x-3 would clamp to 0, which is still visible, so that
        // side stays on.
        if (zoom < 30 && zoomstage == 2) {
            for (int j = -2; j < 2+1; j++) {
                if (currentPosx > 2) {
                    GetClampedCHA(currentPosx - 3, currentPosy + j).SetActive(false);
                }
                if (currentPosx < cubeholdsizex - 3) {
                    GetClampedCHA(currentPosx + 3, currentPosy + j).SetActive(false);
                }
                if (currentPosy > 2) {
                    GetClampedCHA(currentPosx + j, currentPosy - 3).SetActive(false);
                }
                if (currentPosy < cubeholdsizey - 3) {
                    GetClampedCHA(currentPosx + j, currentPosy + 3).SetActive(false);
                }
            }
            if (currentPosx > 2 && currentPosy > 2) GetClampedCHA(currentPosx - 3, currentPosy - 3).SetActive(false);
            if (currentPosx > 2 && currentPosy < cubeholdsizey - 3) GetClampedCHA(currentPosx - 3, currentPosy + 3).SetActive(false);
            if (currentPosx < cubeholdsizex - 3 && currentPosy > 2) GetClampedCHA(currentPosx + 3, currentPosy - 3).SetActive(false);
            if (currentPosx < cubeholdsizex - 3 && currentPosy < cubeholdsizey - 3) GetClampedCHA(currentPosx + 3, currentPosy + 3).SetActive(false);
            zoomstage = 1;
        }
        // Stage 3 adds the full ring four holders out, including its four corners.
        if (zoom > 50 && zoomstage == 2) {
            GetClampedCHA(currentPosx - 4, currentPosy + 2).SetActive(true);
            GetClampedCHA(currentPosx - 4, currentPosy + 1).SetActive(true);
            GetClampedCHA(currentPosx - 4, currentPosy).SetActive(true);
            GetClampedCHA(currentPosx - 4, currentPosy - 1).SetActive(true);
            GetClampedCHA(currentPosx - 4, currentPosy - 2).SetActive(true);
            GetClampedCHA(currentPosx - 4, currentPosy - 3).SetActive(true);
            GetClampedCHA(currentPosx - 4, currentPosy + 3).SetActive(true);
            //Right
            GetClampedCHA(currentPosx + 4, currentPosy + 2).SetActive(true);
            GetClampedCHA(currentPosx + 4, currentPosy + 1).SetActive(true);
            GetClampedCHA(currentPosx + 4, currentPosy).SetActive(true);
            GetClampedCHA(currentPosx + 4, currentPosy - 1).SetActive(true);
            GetClampedCHA(currentPosx + 4, currentPosy - 2).SetActive(true);
            GetClampedCHA(currentPosx + 4, currentPosy - 3).SetActive(true);
            GetClampedCHA(currentPosx + 4, currentPosy + 3).SetActive(true);
            //Top
            GetClampedCHA(currentPosx - 2, currentPosy + 4).SetActive(true);
            GetClampedCHA(currentPosx - 1, currentPosy + 4).SetActive(true);
            GetClampedCHA(currentPosx, currentPosy + 4).SetActive(true);
            GetClampedCHA(currentPosx + 2, currentPosy + 4).SetActive(true);
            GetClampedCHA(currentPosx + 1, currentPosy + 4).SetActive(true);
            GetClampedCHA(currentPosx + 3, currentPosy + 4).SetActive(true);
            GetClampedCHA(currentPosx - 3, currentPosy + 4).SetActive(true);
            //Bottom
            GetClampedCHA(currentPosx - 2, currentPosy - 4).SetActive(true);
            GetClampedCHA(currentPosx - 1, currentPosy - 4).SetActive(true);
            GetClampedCHA(currentPosx, currentPosy - 4).SetActive(true);
            GetClampedCHA(currentPosx + 2, currentPosy - 4).SetActive(true);
            GetClampedCHA(currentPosx + 1, currentPosy - 4).SetActive(true);
            GetClampedCHA(currentPosx + 3, currentPosy - 4).SetActive(true);
            GetClampedCHA(currentPosx - 3, currentPosy - 4).SetActive(true);
            GetClampedCHA(currentPosx - 4, currentPosy - 4).SetActive(true);
            GetClampedCHA(currentPosx - 4, currentPosy + 4).SetActive(true);
            GetClampedCHA(currentPosx + 4, currentPosy - 4).SetActive(true);
            GetClampedCHA(currentPosx + 4, currentPosy + 4).SetActive(true);
            zoomstage = 3;
        }
        // Uses the same guard one ring further out: a side is hidden only when currentPos is more
        // than 3 holders from that edge.
        if(zoom < 50 && zoomstage == 3) {
            for (int j = -3; j < 3 + 1; j++) {
                if (currentPosx > 3) {
                    GetClampedCHA(currentPosx - 4, currentPosy + j).SetActive(false);
                }
                if (currentPosx < cubeholdsizex - 4) {
                    GetClampedCHA(currentPosx + 4, currentPosy + j).SetActive(false);
                }
                if (currentPosy > 3) {
                    GetClampedCHA(currentPosx + j, currentPosy - 4).SetActive(false);
                }
                if (currentPosy < cubeholdsizey - 4) {
                    GetClampedCHA(currentPosx + j, currentPosy + 4).SetActive(false);

                }
            }
            if (currentPosx > 3 && currentPosy > 3) GetClampedCHA(currentPosx - 4, currentPosy - 4).SetActive(false);
            if (currentPosx > 3 && currentPosy < cubeholdsizey - 4) GetClampedCHA(currentPosx - 4, currentPosy + 4).SetActive(false);
            if (currentPosx < cubeholdsizex - 4 && currentPosy > 3) GetClampedCHA(currentPosx + 4, currentPosy - 4).SetActive(false);
            if (currentPosx < cubeholdsizex - 4 && currentPosy < cubeholdsizey - 4) GetClampedCHA(currentPosx + 4, currentPosy + 4).SetActive(false);
            zoomstage = 2;
        }
        // Stage 1 to 0 hides the ring two holders out, with guards of 1. With currentPosx=1,
        // column 0 stays on because it belongs to the 3x3.
        if(zoom < 3.25 && zoomstage == 1) {
            for (int j = -1; j < 1+1; j++) {
                if (currentPosx > 1) {
                    GetClampedCHA(currentPosx - 2, currentPosy + j).SetActive(false);
                }
                if (currentPosx < cubeholdsizex - 2) {
                    GetClampedCHA(currentPosx + 2, currentPosy + j).SetActive(false);
                }
                if (currentPosy > 1) {
                    GetClampedCHA(currentPosx + j, currentPosy - 2).SetActive(false);
                }
                if (currentPosy < cubeholdsizey - 2) {
                    GetClampedCHA(currentPosx + j, currentPosy + 2).SetActive(false);

                }
            }
            if (currentPosx > 1 && currentPosy < cubeholdsizey - 2) GetClampedCHA(currentPosx - 2, currentPosy + 2).SetActive(false);
            if (currentPosx < cubeholdsizex - 2 && currentPosy < cubeholdsizey - 2) GetClampedCHA(currentPosx + 2, currentPosy + 2).SetActive(false);
            if (currentPosx > 1 && currentPosy > 1) GetClampedCHA(currentPosx - 2, currentPosy - 2).SetActive(false);
            if (currentPosx < cubeholdsizex - 2 && currentPosy > 1) GetClampedCHA(currentPosx + 2, currentPosy - 2).SetActive(false);
            zoomstage = 0;
        }
        // Stage after this frame's zoom handling. The downward row index below uses it, and it
        // equals zoomstage there.
        int zoomcache = zoomstage;
        //Move the visible ring of cube holders along with the camera.
        if (translationX != 0 || translationY != 0 || Input.GetMouseButtonDown(1) || dragmove.magnitude > 0.1f) {
            // Clamped to the last holder, since the centre may overhang the grid in z.
            currentPosx = Mathf.Clamp(Mathf.CeilToInt((centerTransform.position.x) / chunksize - 0.95f), 0, cubeholdsizex - 1);
            // The centre can overhang past the last holder in z, so both indices are clamped into
            // the holder grid.
            currentPosy = Mathf.Clamp(Mathf.CeilToInt((centerTransform.position.z) / chunksize - 0.95f), 0, cubeholdsizey - 1);
            // Only one column is swapped when the centre's holder index changes, so the square
            // stays exact only while the centre crosses at most one chunk boundary between runs.
            // Example: moving left from 6 to 5 at stage 1 shows column 3 (5-1-1) over rows
            // currentPosy-2..+2 and hides column 8 (5+2+1), turning columns 4..8 into 3..7.
            if (currentPosx < savePosx) {
                //Moving left
                int leftcol = Mathf.Max(0, currentPosx - 1 - zoomstage);
                for (int k = 0; k < zoomstage + 1; k++) {
                    cubeHolderArray[leftcol, Mathf.Min(cubeholdsizey - 1, currentPosy + 1 + k)].SetActive(true);
                }
                cubeHolderArray[leftcol, currentPosy].SetActive(true);
                for (int k = 0; k < zoomstage + 1; k++) {
                    cubeHolderArray[leftcol, Mathf.Max(0, currentPosy - 1 - k)].SetActive(true);
                }
                // The trailing column is hidden only while it lies inside the board. Near the
                // right edge it would clamp onto a column that must stay visible.
                if (currentPosx < cubeholdsizex - 2 - zoomstage) {
                    int rightcol = Mathf.Min(cubeholdsizex - 1, currentPosx + 2 + zoomstage);
                    for (int k = 0; k < zoomstage + 1; k++) {
                        cubeHolderArray[rightcol, Mathf.Min(cubeholdsizey - 1, currentPosy + 1 + k)].SetActive(false);
                    }
                    cubeHolderArray[rightcol, currentPosy].SetActive(false);
                    for (int k = 0; k < zoomstage + 1; k++) {
                        cubeHolderArray[rightcol, Mathf.Max(0, currentPosy - 1 - k)].SetActive(false);
                    }
                }
                savePosx = currentPosx;
                // bob is hidden whenever the centre moves left into holder column 9.
                if (currentPosx == 9) {
                    bob.SetActive(false);
                }
            } else if (currentPosx > savePosx) {
                //Moving right
                if (currentPosx > 1 + zoomstage) {
                    // The trailing left column is hidden only when it is on the board. Otherwise
                    // it would clamp to column 0, which is still inside the square.
                    int leftcol = Mathf.Max(0, currentPosx - 2 - zoomstage);
                    for (int k = 0; k < zoomstage + 1; k++) {
                        cubeHolderArray[leftcol, Mathf.Min(cubeholdsizey - 1, currentPosy + 1 + k)].SetActive(false);
                    }
                    cubeHolderArray[leftcol, currentPosy].SetActive(false);
                    for (int k = 0; k < zoomstage + 1; k++) {
                        cubeHolderArray[leftcol, Mathf.Max(0, currentPosy - 1 - k)].SetActive(false);
                    }
                    // Integer Random.Range excludes its maximum, so it returns 0..999, giving a
                    // 2-in-1000 chance to show bob each time the centre moves right into column
                    // 10.
                    if (currentPosx == 10 && Random.Range(0, 1000) < 2) {
                        bob.SetActive(true);
                    }
                }
                // The leading column, 1+zoomstage to the right, is clamped to the last holder
                // column and shown across the square's height.
                int rightcol = Mathf.Min(cubeholdsizex - 1, currentPosx + 1 + zoomstage);
                for (int k = 0; k < zoomstage + 1; k++) {
                    cubeHolderArray[rightcol, Mathf.Min(cubeholdsizey - 1, currentPosy + 1 + k)].SetActive(true);
                }
                cubeHolderArray[rightcol, currentPosy].SetActive(true);
                for (int k = 0; k < zoomstage + 1; k++) {
                    cubeHolderArray[rightcol, Mathf.Max(0, currentPosy - 1 - k)].SetActive(true);
                }
                savePosx = currentPosx;
            }
            // Vertical shifts mirror the horizontal ones, swapping rows instead of columns. Both
            // axes can shift in the same run.
            if (currentPosy < savePosy) {
                //Moving down
                int downrow = Mathf.Max(0, currentPosy - 1 - zoomcache);
                for (int k = 0; k < zoomstage + 1; k++) {
                    cubeHolderArray[Mathf.Min(cubeholdsizex - 1, currentPosx + 1 + k), downrow].SetActive(true);
                }
                cubeHolderArray[currentPosx, downrow].SetActive(true);
                for (int k = 0; k < zoomstage + 1; k++) {
                    cubeHolderArray[Mathf.Max(0, currentPosx - 1 - k), downrow].SetActive(true);
                }
                // The trailing upper row is hidden only while it is inside the board, for the same
                // reason as on the x axis.
                if (currentPosy < cubeholdsizey - 2 - zoomstage) {
                    int uprow = Mathf.Min(cubeholdsizey - 1, currentPosy + 2 + zoomstage);
                    for (int k = 0; k < zoomstage + 1; k++) {
                        cubeHolderArray[Mathf.Min(cubeholdsizex - 1, currentPosx + 1 + k), uprow].SetActive(false);
                    }
                    cubeHolderArray[currentPosx, uprow].SetActive(false);
                    for (int k = 0; k < zoomstage + 1; k++) {
                        cubeHolderArray[Mathf.Max(0, currentPosx - 1 - k), uprow].SetActive(false);
                    }
                }
                savePosy = currentPosy;
            } else if (currentPosy > savePosy) {
                //Moving up
                if (currentPosy > 1 + zoomstage) {
                    // Trailing lower row, two plus zoomstage below the centre, hidden only when
                    // the guard above keeps it off row 0.
                    int downrow = Mathf.Max(0, currentPosy - 2 - zoomstage);
                    for (int k = 0; k < zoomstage + 1; k++) {
                        cubeHolderArray[Mathf.Min(cubeholdsizex - 1, currentPosx + 1 + k), downrow].SetActive(false);
                    }
                    cubeHolderArray[currentPosx, downrow].SetActive(false);
                    for (int k = 0; k < zoomstage + 1; k++) {
                        cubeHolderArray[Mathf.Max(0, currentPosx - 1 - k), downrow].SetActive(false);
                    }
                }
                // The leading row, 1+zoomstage above the centre, is clamped to the last holder
                // row.
                int uprow = Mathf.Min(cubeholdsizey - 1, currentPosy + 1 + zoomstage);
                for (int k = 0; k < zoomstage + 1; k++) {
                    cubeHolderArray[Mathf.Min(cubeholdsizex - 1, currentPosx + 1 + k), uprow].SetActive(true);
                }
                cubeHolderArray[currentPosx, uprow].SetActive(true);
                for (int k = 0; k < zoomstage + 1; k++) {
                    cubeHolderArray[Mathf.Max(0, currentPosx - 1 - k), uprow].SetActive(true);
                }
                savePosy = currentPosy;
            }
        }
    }
}
