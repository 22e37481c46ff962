/*
 * The M key toggles a minimap canvas. Each click switches its panel between a small (0.875) and a
 * large (1.875) scale. Hovering adds 0.02 to the current scale as a highlight, and leaving
 * restores it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HideMinimap : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    // Start is called before the first frame update
    [SerializeField] private Canvas canvas;
    /// <summary>
    /// False means the small size and true the large size; the hover and exit handlers read it to
    /// pick their scale.
    /// </summary>
    private bool mode = false;
    private RectTransform rt;

    void Start()
    {
        rt = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.M))
        {
            // Disabling the canvas hides it without deactivating this object, so Update keeps
            // listening for M.
            canvas.enabled = !canvas.enabled;
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!mode)
        {
            mode = true;
            rt.localScale = Vector3.one * 1.875f;
        }
        else
        {
            mode = false;
            rt.localScale = Vector3.one * 0.875f;
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!mode)
        {
            rt.localScale = Vector3.one * 0.895f;
        }
        else
        {
            rt.localScale = Vector3.one * 1.895f;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!mode)
        {
            rt.localScale = Vector3.one * 0.875f;
        }
        else
        {
            rt.localScale = Vector3.one * 1.875f;
        }
    }
}
