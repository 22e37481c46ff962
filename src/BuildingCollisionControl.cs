/*
 * Checks a newly created building's footprint and deletes the building at once if the ground is
 * unsuitable. It then switches its colliders and helper collision objects with the global state,
 * and lets the player remove it. Awake measures the footprint from the box collider, raycasts
 * every cell unless a load is in progress, and applies the current state. Start subscribes to
 * ControlManager's state events, and OnDestroy unsubscribes. Every removal calls BuildingRemove
 * with value before destroying the object, so the placer's counts stay in step.
 */
using UnityEngine;

public class BuildingCollisionControl : MonoBehaviour
{
    [SerializeField]
    GameObject tilecollision;
    [SerializeField]
    GameObject watercollision;

    MeshCollider mc;
    BoxCollider bc;

    int statestate;
    int state;

    [SerializeField]
    int value;

    int width;
    int height;

    [SerializeField]
    int offset;

    [SerializeField]
    LayerMask layermask;

    private void Start()
    {
        ControlManager.current.onStateChange += StateChange;
        ControlManager.current.onStateStateChange += StateStateChange;
    }

    private void Awake()
    {
        mc = GetComponent<MeshCollider>();
        bc = GetComponent<BoxCollider>();
        // The footprint is the box collider's x size minus two by its y size, truncated to int.
        // For example, a size of 5 by 3 gives 3 by 3 cells, or 3 by 2 when value is 2.
        width = (int)bc.size.x - 2;
        height = (int)bc.size.y;
        if (value == 2)
        {
            height -= 1;
        }

        if (!InfoHolder.GetLoading())
        {
            float x = transform.position.x;
            float y = transform.position.y;
            float z = transform.position.z;
            // 0 means OK, 1 structure, 2 cliff, 3 water.
            int reason = 0;
            // Height of the first cell, which every later cell on layer 11 must match. If the
            // first ray misses or hits another layer, it stays 0.
            int cliffcheck = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    RaycastHit hit;
                    // Each ray starts 2 units above the object at x + i + 0.5 and z + j − 0.5 −
                    // offset, and looks down 100 units through layermask only.
                    if (Physics.Raycast(Vector3.right * (x + i + 0.5f) + Vector3.forward * (z + j - 0.5f - offset) + Vector3.up * (2 + y), Vector3.down, out hit, 100, layermask))
                    {
                        if (hit.collider.gameObject.layer == 8)
                        {
                            reason = 1;
                            break;
                        }
                        else if(hit.collider.gameObject.layer == 11)
                        {
                            CubeInfoHolder cf = hit.collider.gameObject.GetComponent<CubeInfoHolder>();
                            if (i == 0 && j == 0)
                            {
                                cliffcheck = cf.GetHeight();
                            }
                            else if (cliffcheck != cf.GetHeight())
                            {
                                reason = 2;
                                break;
                            }
                            if (cf.GetState() != 0)
                            {
                                // With value 2, the first row may lie on tiles whose state is not
                                // 0. Any other such cell rejects the building.
                                if (!(value == 2 && j == 0))
                                {
                                    reason = 3;
                                    break;
                                }
                            }

                        }
                    }
                }
                // The inner break only leaves the row loop, so this second check stops the outer
                // loop as well.
                if (reason != 0)
                {
                    break;
                }
            }
            if (reason != 0)
            {
                if (reason == 1)
                {
                    ControlManager.current.SendPlayerMessage("too close to another structure!");
                }
                if (reason == 2)
                {
                    ControlManager.current.SendPlayerMessage("too close to a cliff!");
                }
                if (reason == 3)
                {
                    ControlManager.current.SendPlayerMessage("too close to water!");
                }
                // BuildingRemove is raised before Destroy so the placer takes this building off
                // its count.
                ControlManager.current.BuildingRemove(value);
                Destroy(gameObject);
            }
        }
        // Applies the state already current when the building appears, because state events only
        // arrive after Start subscribes.
        StateChange();
    }

    private void StateStateChange()
    {
        // Refreshed only while state is 4. OnMouseDown needs it to be 7.
        if (state == 4)
        {
            statestate = InfoHolder.GetStateState();
        }
    }

    void Update()
    {
        
    }

    private void StateChange()
    {
        state = InfoHolder.GetState();
        // tilecollision and watercollision are used here without null checks, so both must be
        // assigned. Any state not listed leaves everything unchanged.
        if (state == 1 || state == 2 || state == 6)
        {
            watercollision.SetActive(true);
            mc.enabled = false;
            tilecollision.SetActive(true);
            bc.enabled = false;
        }
        else if (state == 3)
        {
            watercollision.SetActive(false);
            tilecollision.SetActive(true);
            mc.enabled = false;
            bc.enabled = false;
        }
        else if (state == 4)
        {
            watercollision.SetActive(false);
            tilecollision.SetActive(false);
            mc.enabled = true;
            bc.enabled = true;
        }
    }

    private void OnMouseDown()
    {
        if (statestate == 7 && state == 4)
        {
            ControlManager.current.BuildingRemove(value);
            Destroy(gameObject);
        }
    }

    private void OnMouseOver()
    {
        if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Delete))
        {
            // Unlike the left click, right click or Delete needs only state 4.
            if (state == 4)
            {
                ControlManager.current.BuildingRemove(value);
                Destroy(gameObject);
            }
        }
    }

    private void OnDestroy()
    {
        ControlManager.current.onStateChange -= StateChange;
        ControlManager.current.onStateStateChange -= StateStateChange;
    }
}
