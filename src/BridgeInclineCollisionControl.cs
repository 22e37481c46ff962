/*
 * Switches this object's mesh collider, box collider and optional tile collision object to match
 * the global state read from InfoHolder, and lets the player delete the object. Awake caches both
 * colliders and applies the state that is current on creation. Start then subscribes to
 * ControlManager's state events, and OnDestroy unsubscribes.
 */
using UnityEngine;

public class BridgeInclineCollisionControl : MonoBehaviour
{
    [SerializeField]
    GameObject tilecollision;

    MeshCollider mc;
    BoxCollider bc;

    /// <summary>
    /// Refreshed only while state is 5, so in any other state it keeps its last value.
    /// </summary>
    int statestate;
    int state;

    [SerializeField]
    int value;

    private void Start()
    {
        ControlManager.current.onStateChange += StateChange;
        ControlManager.current.onStateStateChange += StateStateChange;
    }

    private void Awake()
    {
        mc = GetComponent<MeshCollider>();
        bc = GetComponent<BoxCollider>();
        StateChange();
    }

    private void StateStateChange()
    {
        if (state == 5)
        {
            statestate = InfoHolder.GetStateState();
        }
    }

    private void StateChange()
    {
        state = InfoHolder.GetState();
        // Any state not handled below leaves the colliders and tile collision as they were.
        if(state == 3)
        {
            mc.enabled = false;
            bc.enabled = true;
            if (tilecollision != null)
            {
                tilecollision.SetActive(false);
            }
        }
        else if (state == 1 || state == 4 || state == 2 || state == 6)
        {
            mc.enabled = false;
            bc.enabled = false;
            if (tilecollision != null)
            {
                tilecollision.SetActive(true);
            }
        }
        else if (state == 5)
        {
            bc.enabled = true;
            mc.enabled = true;
            if (tilecollision != null)
            {
                tilecollision.SetActive(false);
            }
        }
    }

    private void OnMouseDown()
    {
        // A left click removes the object only when statestate is 4 within state 5. value is the
        // id passed to BuildingRemove, which BuildingPlacer uses to adjust its counts.
        if (statestate == 4 && state == 5)
        {
            ControlManager.current.BuildingRemove(value);
            Destroy(gameObject);
        }
    }

    private void OnMouseOver()
    {
        if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Delete))
        {
            // Reads the state directly rather than the cached field, so right click or Delete
            // works in state 5 whatever statestate holds.
            if (InfoHolder.GetState() == 5)
            {
                ControlManager.current.BuildingRemove(value);
                Destroy(gameObject);
            }
        }
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps ControlManager from calling handlers on a destroyed object.
        ControlManager.current.onStateChange -= StateChange;
        ControlManager.current.onStateStateChange -= StateStateChange;
    }

}
