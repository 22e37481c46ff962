/*
 * Previews and paints trees on the grid from the sub-state chosen through InfoHolder. While the
 * state is 8, StateStateChange shows the mesh and material for sub-state n at index n - 1, and it
 * hides the renderer otherwise, including for sub-states 0 and 4. Update places or removes trees
 * at the placer's truncated x and z on every frame a button is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TreePlacer : MonoBehaviour {
    private bool turn;
    private MeshRenderer mr;
    private MeshFilter mf;
    [SerializeField] private Mesh[] meshes;
    [SerializeField] private Material[] materials;

    void Start() {
        ControlManager.current.onBuildingRemove += OnBuildingRemove;
        ControlManager.current.onSaveEvent += OnSaveEvent;
        ControlManager.current.onLoadEvent += OnLoadEvent;
        ControlManager.current.onStateStateChange += StateStateChange;
        mr = GetComponent<MeshRenderer>();
        mf = GetComponent<MeshFilter>();
        mr.enabled = false;
        gameObject.SetActive(false);
    }

    void OnBuildingRemove(int i) {
    }

    void OnSaveEvent() {
    }

    void OnLoadEvent() {
    }


    void StateStateChange() {
        if (InfoHolder.GetStateState() != 0 && InfoHolder.GetStateState() != 4 && InfoHolder.GetState() == 8) {
            mr.enabled = true;
            mf.sharedMesh = meshes[InfoHolder.GetStateState() - 1];
            mr.sharedMaterial = materials[InfoHolder.GetStateState() - 1];
        } else {
            mr.enabled = false;
        }
    }

    void Update() {
        // GetMouseButton stays true while the button is pressed, so dragging places trees on every
        // tile crossed; the sub-state is passed as the tree kind.
        if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject() && InfoHolder.GetStateState() != 0 && InfoHolder.GetStateState() != 4) {
            MakeGrid.current.PlaceTree((int)transform.position.x, (int)transform.position.z, InfoHolder.GetStateState());
        }
        // A tile without a fence holds either a tree or nothing in the shared object slot.
        if ((Input.GetMouseButton(1) || Input.GetKey(KeyCode.Delete)) && !EventSystem.current.IsPointerOverGameObject() && MakeGrid.current.GetFenceType((int)transform.position.x, (int)transform.position.z) == 0) {
            MakeGrid.current.RemoveTree((int)transform.position.x, (int)transform.position.z);
        }
    }
}
