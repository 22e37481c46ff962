/*
 * Cycles the UI with the H key. The first press hides the controls object, the second disables the
 * whole canvas, and the third restores both and restarts the cycle.
 */
using UnityEngine;

public class CanvasHider : MonoBehaviour
{
    Canvas canv;
    int mode;
    [SerializeField]
    GameObject controls;
    void Start()
    {
        canv = GetComponent<Canvas>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.H))
        {
            mode += 1;
            if (mode == 1)
            {
                controls.SetActive(false);
            }
            else if(mode == 2)
            {
                canv.enabled = false;
            }
            else if (mode == 3)
            {
                mode = 0;
                controls.SetActive(true);
                canv.enabled = true;
            }
        }
    }
}
