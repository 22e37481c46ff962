using UnityEngine;

public class FollowTime : MonoBehaviour
{
    // Start is called before the first frame update
    [SerializeField] private GameObject eyedrop;
    [SerializeField] private GameObject buildings;
    [SerializeField] private GameObject structures;
    [SerializeField] private GameObject fences;
    [SerializeField] private GameObject tree;
    [SerializeField] private LayerMask layermask;
    private Vector3 offset = Vector3.zero;
    private float eyedroptimer;
    private bool eyedropped;
    private MeshRenderer meshrend;
    private int width, height;

    void Start()
    {
        ControlManager.current.onStateChange += StateChange;
        ControlManager.current.onPreLoadEvent += OnPreLoadEvent;
        meshrend = GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Before a load, buildings, structures and fences are all made active; the tree object is left
    /// as it was.
    /// </summary>
    void OnPreLoadEvent()
    {
        buildings.SetActive(true);
        structures.SetActive(true);
        fences.SetActive(true);
    }
    void StateChange()
    {
        // States 4 and 5 hide this object's own mesh, while states 6 and 8 keep it visible beside
        // their group.
        if (InfoHolder.GetState() == 4)
        {
            buildings.SetActive(true);
            structures.SetActive(false);
            fences.SetActive(false);
            this.meshrend.enabled = false;
            tree.SetActive(false);
        }
        else if (InfoHolder.GetState() == 5)
        {
            structures.SetActive(true);
            buildings.SetActive(false);
            fences.SetActive(false);
            tree.SetActive(false);
            this.meshrend.enabled = false;
        }
        else if (InfoHolder.GetState() == 6)
        {
            structures.SetActive(false);
            buildings.SetActive(false);
            fences.SetActive(true);
            this.meshrend.enabled = true;
            tree.SetActive(false);
        }
        else if (InfoHolder.GetState() == 8)
        {
            structures.SetActive(false);
            buildings.SetActive(false);
            fences.SetActive(false);
            this.meshrend.enabled = true;
            tree.SetActive(true);
        }
        else
        {
            structures.SetActive(false);
            buildings.SetActive(false);
            fences.SetActive(false);
            tree.SetActive(false);
            this.meshrend.enabled = true;
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.I))
        {
            eyedrop.SetActive(true);
        }
        if (Input.GetMouseButtonUp(2) || Input.GetKeyUp(KeyCode.I))
        {
            eyedropped = true;
            eyedroptimer = 0;
        }

        // The timer gains 24 per second, so after release the eyedrop stays visible for about 1/24
        // second, one or a few frames, before it is hidden and the flag resets.
        if (eyedropped && eyedroptimer <= 1)
        {
            eyedroptimer += Time.deltaTime * 24;
        }
        else if (eyedropped && eyedroptimer > 1)
        {
            eyedroptimer = 0;
            eyedropped = false;
            eyedrop.SetActive(false);
        }
    }

    private void FixedUpdate()
    {
        RaycastHit hit;
        // Only colliders on layermask within 200 units of the camera ray count; with no hit the
        // cursor keeps its last position.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 200, layermask))
        {
            if (hit.collider != null)
            {
                // The cursor snaps to the hit object's own position rather than the hit point,
                // lifted by 1/16 unit. Offset stays zero in this code.
                transform.position = hit.collider.gameObject.transform.position + (Vector3.up / 16) + offset;
            }
        }
    }
}
