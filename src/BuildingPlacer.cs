/*
 * Places buildings at the cursor while a preview follows it, and keeps every placed building in a
 * fixed table of 23 slots that is written to and restored from SaveData. Slots 0–9 hold houses
 * from buildings[0], slots 10–17 hold player houses from buildings[1], and slots 18–22 hold single
 * landmarks from buildings[2] upward. StateStateChange picks the kind of building and the preview
 * size while the global state is 4, and Update places a building on a left click.
 * OnBuildingRemove, OnLoadEvent and OnResetEvent keep the house counts in step with the slots.
 * Positions are saved as whole quarter units.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class BuildingPlacer : MonoBehaviour
{
    [SerializeField]
    private Mesh[] meshes;
    [SerializeField]
    private GameObject[] buildings;

    int laststatestate;

    MeshFilter mesh;
    GameObject[] buildingholder;
    [SerializeField]
    GameObject selected;

    SpriteRenderer spr;

    [SerializeField]
    Vector2[] widthvalues;

    int state;
    /// <summary>
    /// Counts of occupied house and player-house slots. They cap placement at 10 and 8, and fall
    /// when BuildingRemove reports id 0 or 1.
    /// </summary>
    int houses;
    int yourhouses;

    /// <summary>
    /// Slot of a landmark waiting to be rebuilt. 0 means none, which works because landmark slots
    /// start at 18.
    /// </summary>
    int rebuildslot;
    /// <summary>
    /// False on the first frame of a rebuild, and true on the frame that checks whether the new
    /// landmark is still there.
    /// </summary>
    bool doublecheck;
    /// <summary>
    /// Position and kind of the replaced landmark, used to restore it if the new one is gone.
    /// </summary>
    Vector3 holdvect;
    int holdstate;

    private void Start()
    {
        ControlManager.current.onBuildingRemove += OnBuildingRemove;
        ControlManager.current.onSaveEvent += OnSaveEvent;
        ControlManager.current.onLoadEvent += OnLoadEvent;
        ControlManager.current.onResetEvent += OnResetEvent;
        // 23 is 10 houses plus 8 player houses plus 5 landmark slots. SaveData's buildingdata must
        // have at least this many entries.
        buildingholder = new GameObject[23];
        mesh = GetComponent<MeshFilter>();
        state = 0;
        ControlManager.current.onStateStateChange += StateStateChange;
        spr = selected.GetComponent<SpriteRenderer>();
        if (state < widthvalues.Length)
        {
            transform.localPosition = new Vector3(-0.5f - Mathf.Floor(widthvalues[state].x / 2), -0.5f, -0.5f);
        }
        // Hidden right after setup, which also runs OnDisable while every slot is still empty.
        gameObject.SetActive(false);   
    }

    private void OnBuildingRemove(int id)
    {
        if (id == 0)
        {
            houses--;
        }
        if (id == 1)
        {
            yourhouses--;
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < buildingholder.Length; i++)
        {
            if (buildingholder[i] != null)
            {
                // Unlike OnSaveEvent, this leaves empty slots alone, so any earlier saved entries
                // for them remain.
                if (SaveData.current.buildingdata[i] == null)
                {
                    SaveData.current.buildingdata[i] = new BuildingData();
                }
                // Coordinates are stored as int of position × 4, truncated toward zero. For
                // example, x = 3.6 becomes 14 and loads back as 3.5.
                SaveData.current.buildingdata[i].x = (int)(buildingholder[i].transform.position.x * 4);
                SaveData.current.buildingdata[i].y = (int)(buildingholder[i].transform.position.y * 4);
                SaveData.current.buildingdata[i].z = (int)(buildingholder[i].transform.position.z * 4);
            }
        }
        gameObject.SetActive(false);
    }

    private void OnSaveEvent()
    {
        for (int i = 0; i < buildingholder.Length; i++)
        {
            // Empty slots are cleared so that a later load does not restore buildings that were
            // removed.
            if (buildingholder[i] == null)
            {
                SaveData.current.buildingdata[i] = null;
            }
            if (buildingholder[i] != null)
            {
                if (SaveData.current.buildingdata[i] == null)
                {
                    SaveData.current.buildingdata[i] = new BuildingData();
                }
                SaveData.current.buildingdata[i].x = (int)(buildingholder[i].transform.position.x * 4);
                SaveData.current.buildingdata[i].y = (int)(buildingholder[i].transform.position.y * 4);
                SaveData.current.buildingdata[i].z = (int)(buildingholder[i].transform.position.z * 4);
            }
        }
    }

    private void OnResetEvent()
    {
        houses = 0;
        yourhouses = 0;
        for (int i = 0; i < 23; i++)
        {
            Destroy(buildingholder[i]);
        }
        gameObject.SetActive(false);
    }

    private void OnLoadEvent()
    {
        houses = 0;
        yourhouses = 0;
        for (int i = 0; i < 23; i++)
        {
            Destroy(buildingholder[i]);
        }

        for (int i = 0; i < 23; i++)
        {
            if (SaveData.current.buildingdata[i] != null)
            {
                // The slot index alone decides the prefab. Slot i ≥ 18 uses buildings[i − 16], so
                // slot 18 gets buildings[2], matching slot = 16 + state and buildings[state] in
                // Update.
                if (i < 10)
                {
                    buildingholder[i] = Instantiate(buildings[0], new Vector3(SaveData.current.buildingdata[i].x / 4f, SaveData.current.buildingdata[i].y / 4f, SaveData.current.buildingdata[i].z / 4f), ReturnRotation());
                    // The counts are rebuilt from the loaded slots rather than read from the save.
                    houses++;
                }
                else if (i < 18)
                {
                    buildingholder[i] = Instantiate(buildings[1], new Vector3(SaveData.current.buildingdata[i].x / 4f, SaveData.current.buildingdata[i].y / 4f, SaveData.current.buildingdata[i].z / 4f), ReturnRotation());
                    yourhouses++;
                }
                else
                {
                    buildingholder[i] = Instantiate(buildings[i - 16], new Vector3(SaveData.current.buildingdata[i].x / 4f, SaveData.current.buildingdata[i].y / 4f, SaveData.current.buildingdata[i].z / 4f), ReturnRotation());
                }
            }
        }
    }

    private Quaternion ReturnRotation()
    {
        // Every building, whether placed or loaded, gets this same fixed rotation.
        return Quaternion.Euler(new Vector3(-90, 0, 180));
    }

    private void StateStateChange()
    {
        // The preview changes only while the global state is 4. The chosen kind comes from
        // InfoHolder.GetStateState().
        if (InfoHolder.GetState() == 4)
        {
            state = InfoHolder.GetStateState();
            // A kind without an entry in widthvalues clears the preview, and Update then places
            // nothing for it.
            if (state < widthvalues.Length)
            {
                mesh.mesh = meshes[state];
                // Example: widthvalues (3, 2) gives a sprite size of (0.96, 0.64), a selection
                // position of x −1.5 and y 1, and a placer x of 0.5 − 1 = −0.5.
                spr.size = widthvalues[state] * 0.32f;
                selected.transform.localPosition = new Vector3(-(spr.size.x / 2 / 0.32f), -1 + (spr.size.y / 2) / 0.32f + 1, 0);
                transform.localPosition = new Vector3(0.5f - Mathf.Floor(widthvalues[state].x / 2), -0.5f, -0.5f);
            }
            else
            {
                mesh.mesh = null;
                spr.size = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// A landmark is replaced over two frames. The click destroys the old one and stores its slot
    /// in rebuildslot; the next frame builds the new one at the cursor.
    /// </summary>
    private void Update()
    {
        // Object.Destroy only takes effect after the current Update. So the replacement landmark
        // is built at the cursor on the frame after the click, not on the click frame.
        if (rebuildslot > 0)
        {
            if (!doublecheck)
            {
                buildingholder[rebuildslot] = Instantiate(buildings[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), ReturnRotation());
                doublecheck = true;
            }
            else
            {
                // One frame later, an empty slot means the new landmark was destroyed in the
                // meantime, so the old one is restored with holdstate at holdvect.
                if (buildingholder[rebuildslot] == null)
                {
                    buildingholder[rebuildslot] = Instantiate(buildings[holdstate], holdvect, ReturnRotation());
                }
                rebuildslot = 0;
                doublecheck = false;
            }
        }
        // Clicks over UI elements are ignored.
        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
        {
            int slot = 0;
            // The target slot: the next house index, 10 + player-house count, or the
            // landmark slot 16 + state.
            if (state == 0)
            {
                slot = houses;
            }
            else if (state == 1)
            {
                slot = 10 + yourhouses;
            }
            else
            {
                slot = 16 + state;
            }
            // Kinds past the end of widthvalues place nothing.
            if (state < widthvalues.Length)
            {
                if (state == 0 && houses < 10)
                {
                    // Houses take the first empty slot in 0–9 rather than slot, so gaps left by
                    // removed houses are reused.
                    for (int i = 0; i < 10; i++)
                    {
                        if (buildingholder[i] == null)
                        {
                            // Every building is placed 0.0625 below the placer's position.
                            buildingholder[i] = Instantiate(buildings[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), ReturnRotation());
                            break;
                        }
                    }
                    houses++;
                }
                else if (state == 0 && houses >= 10)
                {
                    ControlManager.current.SendPlayerMessage("you can only have 10 houses!");
                }
                if (state == 1 && yourhouses < 8)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if (buildingholder[10 + i] == null)
                        {
                            buildingholder[10 + i] = Instantiate(buildings[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), ReturnRotation());
                            break;
                        }
                    }
                    yourhouses++;
                }
                else if (state == 1 && yourhouses >= 8)
                {
                    ControlManager.current.SendPlayerMessage("you can only have 8 player houses!");
                }
                if (state > 1)
                {
                    // An occupied landmark slot is replaced in two steps: the old landmark is
                    // destroyed now and the new one is built next frame through rebuildslot.
                    if (buildingholder[slot] != null)
                    {
                        holdvect = buildingholder[slot].transform.position;
                        holdstate = state;
                        Destroy(buildingholder[slot]);
                        rebuildslot = slot;
                    }
                    else
                    {
                        buildingholder[slot] = Instantiate(buildings[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), ReturnRotation());
                    }
                }
            }
        }
    }
}
