/*
 * Places and tracks inclines and bridges from a preview that follows the state chosen through
 * InfoHolder. StateStateChange sets the preview's mesh, size and offset positions for the selected
 * kind. Update turns it with E and Q and, on a click, instantiates a copy into one of ten incline
 * or ten bridge slots. The slots, counts, turns and lengths are shared with the ControlManager
 * handlers, which write them to SaveData on save or disable, rebuild them from SaveData on load
 * and destroy them on reset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SlopeInclinePlacer : MonoBehaviour {

    [SerializeField] private Mesh[] meshes;
    [SerializeField] private GameObject[] structures;
    int laststatestate;
    MeshFilter mesh;

    /// <summary>
    /// Ten slots per kind; a slot counts as free when its entry is null, which Unity's == also
    /// reports for a destroyed object, so removed structures free their slot.
    /// </summary>
    private GameObject[] inclineholder;
    private GameObject[] bridgeholder;
    [SerializeField] private GameObject selected;
    SpriteRenderer spr;
    /// <summary>
    /// Footprint of each selectable kind, indexed by state; x decides the half-unit offset of the
    /// preview, and the whole vector times 0.32 sizes the selection sprite.
    /// </summary>
    [SerializeField] private Vector2[] widthvalues;
    /// <summary>
    /// Selected kind: 0 is an incline, 1 and up are bridges whose stored length is state - 1, and
    /// any value from widthvalues.Length up shows no preview.
    /// </summary>
    int state;
    int bridges;
    int inclines;
    int rotation;
    /// <summary>
    /// Saved turn per slot: entries 0–9 belong to bridges and 10–19 to inclines, so incline slot i
    /// lives at i + 10.
    /// </summary>
    int[] rotations;
    int[] lengths;

    /// <summary>
    /// Preview local positions: moveforward for axis-aligned turns 0 and 4, moveback for 2 and 6,
    /// and movediag1 to movediag4 for the odd turns 1, 3, 5 and 7.
    /// </summary>
    private Vector3 moveforward;
    private Vector3 moveback;
    private Vector3 movediag1;
    private Vector3 movediag2;
    private Vector3 movediag3;
    private Vector3 movediag4;
    private float diagscale;

    private bool load;

    void Start() {
        ControlManager.current.onBuildingRemove += OnBuildingRemove;
        ControlManager.current.onSaveEvent += OnSaveEvent;
        ControlManager.current.onLoadEvent += OnLoadEvent;
        ControlManager.current.onResetEvent += OnResetEvent;

        // The arrays are created before the SetActive(false) below because deactivating calls
        // OnDisable at once, and OnDisable reads the slot arrays.
        inclineholder = new GameObject[10];
        bridgeholder = new GameObject[10];
        rotations = new int[10 * 2];
        lengths = new int[10];
        mesh = GetComponent<MeshFilter>();
        state = 0;

        ControlManager.current.onStateStateChange += StateStateChange;
        spr = selected.GetComponent<SpriteRenderer>();
        if (state < widthvalues.Length) {
            // An odd footprint width gives an x offset of 0 and an even one 0.5: width 3 gives 0.5
            // - 1/2 = 0, width 2 gives 0.5 - 0/2 = 0.5.
            transform.localPosition = new Vector3(0.5f - (widthvalues[state].x % 2) / 2, 0.5f, -0.5f);
            selected.transform.localPosition = Vector3.zero;
        }

        rotation = 0;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Ids 2 and 3 are bridges and inclines; any other id leaves both counts alone.
    /// </summary>
    void OnBuildingRemove(int id) {
        if (id == 2) {
            bridges--;
        }

        if (id == 3) {
            inclines--;
        }
    }


    void OnDisable() {
        for (int i = 0; i < 10; i++) {
            if (bridgeholder[i] != null) {
                if (SaveData.current.bridgedata[i] == null) {
                    SaveData.current.bridgedata[i] = new BridgeData();
                }

                // Coordinates are kept as quarter units, truncated toward zero: x = 2.75 stores 11
                // and loads back as 11 / 4 = 2.75, while 2.6 stores 10 and loads as 2.5.
                SaveData.current.bridgedata[i].x = (int)(bridgeholder[i].transform.position.x * 4);
                SaveData.current.bridgedata[i].y = (int)(bridgeholder[i].transform.position.y * 4);
                SaveData.current.bridgedata[i].z = (int)(bridgeholder[i].transform.position.z * 4);
                SaveData.current.bridgedata[i].rotation = rotations[i];
                SaveData.current.bridgedata[i].type = 1;
                SaveData.current.bridgedata[i].length = lengths[i];
            }

            if (inclineholder[i] != null) {
                if (SaveData.current.inclinedata[i] == null) {
                    SaveData.current.inclinedata[i] = new InclineData();
                }

                SaveData.current.inclinedata[i].x = (int)(inclineholder[i].transform.position.x * 4);
                SaveData.current.inclinedata[i].y = (int)(inclineholder[i].transform.position.y * 4);
                SaveData.current.inclinedata[i].z = (int)(inclineholder[i].transform.position.z * 4);
                SaveData.current.inclinedata[i].rotation = rotations[i + 10];
                SaveData.current.inclinedata[i].type = 0;

            }
        }
    }

    /// <summary>
    /// Mirrors the slots into SaveData: an empty slot clears its entry, and an occupied one gets
    /// its position, turn, type and, for bridges, length, creating the entry if missing.
    /// </summary>
    void OnSaveEvent() {
        for (int i = 0; i < 10; i++) {
            if (bridgeholder[i] == null) {
                SaveData.current.bridgedata[i] = null;
            }
            if (bridgeholder[i] != null) {
                if (SaveData.current.bridgedata[i] == null) {
                    SaveData.current.bridgedata[i] = new BridgeData();
                }

                SaveData.current.bridgedata[i].x = (int)(bridgeholder[i].transform.position.x * 4);
                SaveData.current.bridgedata[i].y = (int)(bridgeholder[i].transform.position.y * 4);
                SaveData.current.bridgedata[i].z = (int)(bridgeholder[i].transform.position.z * 4);
                SaveData.current.bridgedata[i].rotation = rotations[i];
                SaveData.current.bridgedata[i].type = 1;
                SaveData.current.bridgedata[i].length = lengths[i];

            }

            if (inclineholder[i] == null) {
                SaveData.current.inclinedata[i] = null;
            }

            if (inclineholder[i] != null) {
                if (SaveData.current.inclinedata[i] == null) {
                    SaveData.current.inclinedata[i] = new InclineData();
                }

                SaveData.current.inclinedata[i].x = (int)(inclineholder[i].transform.position.x * 4);
                SaveData.current.inclinedata[i].y = (int)(inclineholder[i].transform.position.y * 4);
                SaveData.current.inclinedata[i].z = (int)(inclineholder[i].transform.position.z * 4);
                SaveData.current.inclinedata[i].rotation = rotations[i + 10];
                SaveData.current.inclinedata[i].type = 0;
            }
        }
    }

    void OnResetEvent() {
        bridges = 0;
        inclines = 0;

        for (int i = 0; i < 10; i++) {
            Destroy(bridgeholder[i]);
            Destroy(inclineholder[i]);
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the placed structures from SaveData: existing ones are destroyed, counts and
    /// per-slot turns and lengths are zeroed, and each stored entry is instantiated into the same
    /// slot index and counted again.
    /// </summary>
    void OnLoadEvent() {
        bridges = 0;
        inclines = 0;

        for (int i = 0; i < 10; i++) {
            Destroy(bridgeholder[i]);
            Destroy(inclineholder[i]);
        }

        load = true;

        for (int i = 0; i < 10; i++) {
            rotations[i] = 0;
            rotations[i + 10] = 0;
            lengths[i] = 0;

            if (SaveData.current.bridgedata[i] != null) {
                // A stored length picks structures[length + 1], which is the state that placed it,
                // since placement stores length = state - 1; for length 1 that is structures[2].
                bridgeholder[i] = Instantiate(structures[SaveData.current.bridgedata[i].length + 1],
                    new Vector3(SaveData.current.bridgedata[i].x / 4f, SaveData.current.bridgedata[i].y / 4f, SaveData.current.bridgedata[i].z / 4f), ReturnRotation(SaveData.current.bridgedata[i].rotation));
                // The fixed base orientation is turned 45° about local z per stored step, so a
                // stored turn of 3 adds 135°.
                bridgeholder[i].transform.Rotate(Vector3.forward * 45 * SaveData.current.bridgedata[i].rotation);
                // The preview's scale at that step: narrowed on even steps, and on odd ones narrowed
                // by 0.1 for the long bridge only.
                bridgeholder[i].transform.localScale = Vector3.one - (Vector3.forward / 3) - (Vector3.right * (SaveData.current.bridgedata[i].rotation % 2 == 0 ? 0.13f : SaveData.current.bridgedata[i].length == 2 ? 0.1f : 0));
                bridges++;
                rotations[i] = SaveData.current.bridgedata[i].rotation;
                lengths[i] = SaveData.current.bridgedata[i].length;
            }

            if (SaveData.current.inclinedata[i] != null) {
                inclineholder[i] = Instantiate(structures[0],
                    new Vector3(SaveData.current.inclinedata[i].x / 4f, SaveData.current.inclinedata[i].y / 4f, SaveData.current.inclinedata[i].z / 4f), ReturnRotation(SaveData.current.inclinedata[i].rotation));
                inclineholder[i].transform.Rotate(Vector3.forward * 45 * SaveData.current.inclinedata[i].rotation);
                inclines++;
                rotations[i + 10] = SaveData.current.inclinedata[i].rotation;
            }
        }


    }

    /// <summary>
    /// Returns the same base orientation, Euler (-90, 0, 180), whatever turn is passed; callers add
    /// the turn themselves with Rotate.
    /// </summary>
    Quaternion ReturnRotation(int i) {
        return Quaternion.Euler(new Vector3(-90, 0, 180));
    }

    /// <summary>
    /// Reacts only while InfoHolder's state is 5; each change also resets the preview turn to 0, so
    /// the offsets below start from an unturned preview.
    /// </summary>
    void StateStateChange() {
        if (InfoHolder.GetState() == 5) {
            state = InfoHolder.GetStateState();
            if (state < widthvalues.Length) {
                transform.localRotation = Quaternion.Euler(new Vector3(180, 0, 180));
                mesh.mesh = meshes[state];
                spr.size = widthvalues[state] * 0.32f;
                selected.transform.localPosition = Vector3.zero;
                transform.localPosition = new Vector3(0.5f - (widthvalues[state].x % 2) / 2, 0.5f, -0.5f);
                rotation = 0;
                if (state == 0) {
                    transform.localScale = Vector3.one - (Vector3.forward / 3);
                    moveforward = transform.localPosition;
                    moveback = transform.localPosition + Vector3.up;
                } else {
                    // Bridges also lose 0.13 in width; moveback shifts half a unit right and up
                    // for odd footprint widths and not at all for even ones, so width 3 adds (0.5,
                    // 0.5, 0).
                    transform.localScale = Vector3.one - (Vector3.forward / 3) - (Vector3.right * 0.13f);
                        moveforward = transform.localPosition;
                    moveback = transform.localPosition + ((Vector3.up + Vector3.right) * (widthvalues[state].x % 2)) / 2;
                    if (state == 1) {
                        // Diagonal positions for states 1 and 3 form a square of quarter offsets
                        // around (0.5, 0.5, -0.5); state 2 uses that centre for all four.
                        movediag1 = (Vector3.zero + Vector3.right * 0.75f + Vector3.up * 0.25f + Vector3.back * 0.5f);
                        movediag2 = (Vector3.zero + Vector3.right * 0.75f + Vector3.up * 0.75f + Vector3.back * 0.5f);
                        movediag3 = (Vector3.zero + Vector3.right * 0.25f + Vector3.up * 0.75f + Vector3.back * 0.5f);
                        movediag4 = (Vector3.zero + Vector3.right * 0.25f + Vector3.up * 0.25f + Vector3.back * 0.5f);
                        diagscale = 0;
                    } else if (state == 2) {
                        movediag1 = (Vector3.zero + Vector3.right * 0.5f + Vector3.up * 0.5f + Vector3.back * 0.5f);
                        movediag2 = (Vector3.zero + Vector3.right * 0.5f + Vector3.up * 0.5f + Vector3.back * 0.5f);
                        movediag3 = (Vector3.zero + Vector3.right * 0.5f + Vector3.up * 0.5f + Vector3.back * 0.5f);
                        movediag4 = (Vector3.zero + Vector3.right * 0.5f + Vector3.up * 0.5f + Vector3.back * 0.5f);
                        diagscale = 0;
                    } else if (state == 3) {
                        movediag1 = (Vector3.zero + Vector3.right * 0.75f + Vector3.up * 0.25f + Vector3.back * 0.5f);
                        movediag2 = (Vector3.zero + Vector3.right * 0.75f + Vector3.up * 0.75f + Vector3.back * 0.5f);
                        movediag3 = (Vector3.zero + Vector3.right * 0.25f + Vector3.up * 0.75f + Vector3.back * 0.5f);
                        movediag4 = (Vector3.zero + Vector3.right * 0.25f + Vector3.up * 0.25f + Vector3.back * 0.5f);
                        diagscale = 0.1f;
                    }
                }
            } else {
                // A sub-state past the last footprint clears the mesh and sprite, so nothing is
                // previewed.
                mesh.mesh = null;
                spr.size = Vector2.zero;
            }
        }
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.E)) {
            if (state == 0) {
                transform.Rotate(Vector3.forward * 90);
                rotation += 2;
                // For an incline, turns 0 and 4 use moveforward and 2 and 6 use moveback; the
                // check runs before wrapping, and turn 8 gives (8 / 2) % 2 = 0, the same as turn
                // 0.
                if ((rotation / 2) % 2 == 0) {
                    transform.localPosition = moveforward;
                } else {
                    transform.localPosition = moveback;
                }
            } else {
                transform.Rotate(Vector3.forward * 45);
                rotation++;
                // Even bridge turns are axis-aligned and get the full 0.13 width cut; odd ones are
                // diagonal and take movediag1 to movediag4 with the diagscale cut instead.
                if (rotation % 2 == 0) {
                    transform.localScale = Vector3.one - (Vector3.forward / 3) - (Vector3.right * 0.13f);
                    transform.localPosition = moveback;
                    if ((rotation / 2) % 2 == 0) {
                        transform.localPosition = moveforward;
                    }
                } else {
                    if (rotation == 1) {
                        transform.localPosition = movediag1;
                    } else if (rotation == 3) {
                        transform.localPosition = movediag2;
                    } else if (rotation == 5) {
                        transform.localPosition = movediag3;
                    } else {
                        transform.localPosition = movediag4;
                    }
                    transform.localScale = Vector3.one - (Vector3.forward / 3) - (Vector3.right * diagscale);
                }
            }
            // Wrapping keeps the turn in 0..7, so the stored value is one of the eight 45° steps.
            if (rotation > 7) {
                rotation -= 8;
            }
        }

        if (Input.GetKeyDown(KeyCode.Q)) {
            if (state == 0) {
                transform.Rotate(Vector3.back * 90);
                rotation -= 2;
                if ((rotation / 2) % 2 == 0) {
                    transform.localPosition = moveforward;
                } else {
                    transform.localPosition = moveback;
                }
            } else {
                transform.Rotate(Vector3.back * 45);
                rotation--;
                // Before wrapping a turn can be negative, and C#'s remainder keeps the sign: from
                // 0 a bridge goes to -1, -1 % 2 is -1, so it takes the odd branch and falls
                // through to movediag4, the same as turn 7.
                if (rotation % 2 == 0) {
                    transform.localScale = Vector3.one - (Vector3.forward / 3) - (Vector3.right * 0.13f);
                    transform.localPosition = moveback;
                    if ((rotation / 2) % 2 == 0) {
                        transform.localPosition = moveforward;
                    }
                } else {
                    if (rotation == 1) {
                        transform.localPosition = movediag1;
                    } else if (rotation == 3) {
                        transform.localPosition = movediag2;
                    } else if (rotation == 5) {
                        transform.localPosition = movediag3;
                    } else {
                        transform.localPosition = movediag4;
                    }
                    transform.localScale = Vector3.one - (Vector3.forward / 3) - (Vector3.right * diagscale);
                }
            }
            if (rotation < 0) {
                rotation += 8;
            }
        }

        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject()) {

            if (state == 0 && inclines < 10) {
                for (int i = 0; i < 10; i++) {
                    // The first free slot takes the new incline, placed 0.0625 below the preview
                    // with its orientation, and its turn is kept at slot + 10.
                    if (inclineholder[i] == null) {
                        inclineholder[i] = Instantiate(structures[state],
                            new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), transform.rotation);
                        rotations[i + 10] = rotation;
                        break;
                    }
                }
                inclines++;
            } else if (state != widthvalues.Length && state != 0 && bridges < 10) {
                for (int i = 0; i < 10; i++) {
                    if (bridgeholder[i] == null) {
                        // A bridge stores state - 1 as its length and copies the preview's current
                        // scale, so diagonal width cuts carry over to the placed copy.
                        lengths[i] = state - 1;
                        rotations[i] = rotation;
                        bridgeholder[i] = Instantiate(structures[state],
                            new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), transform.rotation);
                        bridgeholder[i].transform.localScale = transform.localScale;
                        break;
                    }
                }
                bridges++;
            } else if (state == 0 && inclines >= 10) {
                ControlManager.current.SendPlayerMessage("you can only have 10 inclines!");
            } else if (state > 0 && state != widthvalues.Length && bridges >= 10) {
                ControlManager.current.SendPlayerMessage("you can only have 10 bridges!");

            }
        }
    }
}
