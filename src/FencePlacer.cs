/*
 * Drives a fence cursor on the grid. Q/E rotate it, and mouse or Delete input places or removes
 * the fence at the grid cell under its position through MakeGrid. Start registers it with
 * ControlManager events and hides it, and a reset hides it again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FencePlacer : MonoBehaviour
{
    // Start is called before the first frame update
    private bool turn;
    void Start()
    {
        ControlManager.current.onBuildingRemove += OnBuildingRemove;
        ControlManager.current.onSaveEvent += OnSaveEvent;
        ControlManager.current.onLoadEvent += OnLoadEvent;
        ControlManager.current.onResetEvent += OnResetEvent;
        ControlManager.current.onStateStateChange += StateStateChange;

        gameObject.SetActive(false);
    }
    void OnBuildingRemove(int i)
    {

    }

    void OnSaveEvent()
    {

    }

    void OnLoadEvent()
    {

    }
    void StateStateChange()
    {

    }
    void OnResetEvent()
    {
        gameObject.SetActive(false);
    }
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.E))
        {
            // Each press turns 90 degrees about local forward and flips turn, so two presses
            // restore the original orientation and flag.
            transform.Rotate(Vector3.forward * 90);
            turn = !turn;
        }

        // GetMouseButton is true while held, so dragging places fences along the path. The type-0
        // check stops an occupied cell from being recalculated every frame. The int casts
        // truncate, e.g. x=3.7 gives cell 3.
        if(Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject() && MakeGrid.current.GetFenceType((int)transform.position.x, (int)transform.position.z) == 0)
        {
            int turned = 0;
            if (turn)
            {
                turned = 1;
            }

            MakeGrid.current.CalculateFenceShape((int)transform.position.x, (int)transform.position.z, turned);
            // After the placed cell, each of the four orthogonal neighbours is recalculated with
            // shape 2 so it can adapt to the new fence.
            MakeGrid.current.CalculateFenceShape((int)transform.position.x -1, (int)transform.position.z, 2);
            MakeGrid.current.CalculateFenceShape((int)transform.position.x +1, (int)transform.position.z, 2);
            MakeGrid.current.CalculateFenceShape((int)transform.position.x, (int)transform.position.z-1, 2);
            MakeGrid.current.CalculateFenceShape((int)transform.position.x, (int)transform.position.z+1, 2);
        }
        if ((Input.GetMouseButton(1) || Input.GetKey(KeyCode.Delete)) && !EventSystem.current.IsPointerOverGameObject() && MakeGrid.current.GetFenceType((int)transform.position.x, (int)transform.position.z) != 0)
        {
            // This runs only when the cell holds a fence, so holding the button over empty cells
            // does nothing.
            MakeGrid.current.RemoveFence((int)transform.position.x, (int)transform.position.z);
        }
    }
}
