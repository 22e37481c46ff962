/*
 * Shows one window per state: on each onStateChange it hides the previously shown window and
 * activates windows[state - 1]. Start caches each window's HoverButton child.
 */
using UnityEngine;

public class UIMoveController : MonoBehaviour
{
    [SerializeField] private GameObject[] windows;
    private Transform[] hovers;
    private int olds;
    private int news;
    void Start()
    {
        // States are 1-based, so olds = 1 treats the first window as the one initially shown.
        olds = 1;
        hovers = new Transform[windows.Length];
        for (int i = 0; i < windows.Length; i++)
        {
            if (windows[i].transform.childCount > 0)
            {
                // Find searches direct children only, and windows without children leave a null
                // entry.
                hovers[i] = windows[i].transform.Find("HoverButton");
            }
        }
        ControlManager.current.onStateChange += StateChange;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void StateChange()
    {
        news = InfoHolder.GetState();
        windows[olds - 1].SetActive(false);
        windows[news - 1].SetActive(true);
        olds = news;
    }

    public void StartMove(int oldstate, int newstate)
    {
        int len = windows[newstate - 1].transform.childCount;

    }
}
