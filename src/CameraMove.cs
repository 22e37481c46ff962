/*
 * Moves the camera rig between three views with R and F. It also zooms the camera along its local
 * z axis with the scroll wheel or the minus and equals keys. Each zoom or view change updates the
 * fog distances and the _YOffset float of a UI image's rendering material, and zoom is passed to
 * MakeGrid. View moves ease along animation curve 2 from InfoHolder over about one second,
 * starting from wherever the rig currently is.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraMove : MonoBehaviour
{
    [SerializeField]
    Vector3 pos1;
    [SerializeField]
    Vector3 rot1;
    [SerializeField]
    Vector3 pos2;
    [SerializeField]
    Vector3 rot2;

    [SerializeField]
    GameObject gom;

    Material mat;

    int state;

    float timer;
    bool movingup;
    bool movingdown;

    Vector3 homePos;
    Vector3 homeAngles;

    /// <summary>
    /// Zoom distance, clamped to 0–80. The camera sits zoom units behind its parent.
    /// </summary>
    float zoom;

    /// <summary>
    /// Fog start distance before zoom is added: 16.7 in views 0 and 1, and 31 in view 2.
    /// </summary>
    float fogdist;

    /// <summary>
    /// offsetzoom follows zoom, and offsetzoom2 scales it from 1 in view 0 down to 0 in the higher
    /// views. Their product is the _YOffset value.
    /// </summary>
    float offsetzoom;

    float offsetzoom2;

    // Start is called before the first frame update
    void Start()
    {
        state = 0;
        homePos = transform.localPosition;
        homeAngles = transform.localEulerAngles;
        fogdist = 16.7f;
        mat = gom.GetComponent<Image>().materialForRendering;
        offsetzoom2 = 1;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetAxis("Mouse ScrollWheel") != 0 || Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.Equals))
        {
            
            // Scroll input is scaled by frame time and 400. The keys then add or remove 20 units
            // per second, and the result is clamped again.
            zoom = Mathf.Clamp(zoom - Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * 400, 0, 80);
            if (Input.GetKey(KeyCode.Minus))
            {
                zoom += 20 * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.Equals))
            {
                zoom -= 20 * Time.deltaTime;
            }
            zoom = Mathf.Clamp(zoom, 0, 80);

            // Lerp clamps its factor, so offsetzoom reaches −26 at zoom 10 and stays there. For
            // example, zoom 5 gives −23.
            offsetzoom = Mathf.Lerp(-20f, -26f, zoom/10f);

            // This equals (0, 0, −zoom), since the factor is zoom / 80.
            Camera.main.transform.localPosition = Vector3.Lerp(Vector3.zero, Vector3.back * 80, zoom / 80);
            RenderSettings.fogStartDistance = fogdist + zoom;
            RenderSettings.fogEndDistance = 66.34f + zoom;
            mat.SetFloat("_YOffset", offsetzoom * offsetzoom2);
            MakeGrid.current.SetZoom(zoom);
        }
        // The else-if chain allows one view step per frame: R goes from 0 to 1 to 2, and F goes
        // from 2 to 1 to 0. A step can start mid-move, and the current position then becomes
        // homePos.
        if(Input.GetKeyDown(KeyCode.R) && state == 0)
        {
            state = 1;
            timer = 0;
            movingup = true;
            movingdown = false;
            homePos = transform.localPosition;
            homeAngles = transform.localEulerAngles;
        }
        else if(Input.GetKeyDown(KeyCode.R) && state == 1)
        {
            state = 2;
            timer = 0;
            movingup = true;
            movingdown = false;
            homePos = transform.localPosition;
            homeAngles = transform.localEulerAngles;
        }
        else if(Input.GetKeyDown(KeyCode.F) && state == 1)
        {
            state = 0;
            timer = 0;
            movingdown = true;
            movingup = false;
            homePos = transform.localPosition;
            homeAngles = transform.localEulerAngles;
        }
        else if (Input.GetKeyDown(KeyCode.F) && state == 2)
        {
            state = 1;
            timer = 0;
            movingdown = true;
            movingup = false;
            homePos = transform.localPosition;
            homeAngles = transform.localEulerAngles;
        }
        if (movingup)
        {
            // timer runs just past 1; the next frame then ends the move and resets timer.
            if(timer <= 1)
            {
                timer += Time.deltaTime;
                // The curve turns elapsed time into the eased blend factor.
                float tacOutput = InfoHolder.GetAC(2).Evaluate(timer);
                if (state == 1)
                {
                    transform.localPosition = Vector3.Lerp(homePos, pos2, tacOutput);
                    transform.localEulerAngles = Vector3.Lerp(rot1, rot2, tacOutput);
                    // Entering view 1 fades _YOffset from its zoomed value down to 0.
                    offsetzoom2 = 1 - tacOutput;
                    mat.SetFloat("_YOffset", offsetzoom * offsetzoom2);
                }
                else if(state == 2)
                {
                    offsetzoom2 = 0;
                    mat.SetFloat("_YOffset", 0);
                    // View 2 sits 10 units above pos2, and its fog start widens from 16.7 to 31.
                    transform.localPosition = Vector3.Lerp(homePos, pos2 + Vector3.up * 10, tacOutput);
                    transform.localEulerAngles = rot2;
                    fogdist = Mathf.Lerp(16.7f, 31 , tacOutput);
                    RenderSettings.fogStartDistance = fogdist + zoom;
                }
            }
            else
            {
                movingup = false;
                timer = 0;
            }
        }
        if (movingdown)
        {
            if (timer <= 1)
            {
                timer += Time.deltaTime;
                float tacOutput = InfoHolder.GetAC(2).Evaluate(timer);
                if (state == 1)
                {
                    transform.localPosition = Vector3.Lerp(homePos, pos2, tacOutput);
                    transform.localEulerAngles = rot2;
                    // Leaving view 2 narrows the fog start back from 31 to 16.7.
                    fogdist = Mathf.Lerp(31, 16.7f, tacOutput);
                    RenderSettings.fogStartDistance = fogdist + zoom;
                }
                else if (state == 0)
                {
                    transform.localPosition = Vector3.Lerp(homePos, pos1, tacOutput);
                    transform.localEulerAngles = Vector3.Lerp(rot2, rot1, tacOutput);
                    fogdist = 16.7f;
                    RenderSettings.fogStartDistance = fogdist + zoom;
                    mat.SetFloat("_YOffset", Camera.main.transform.parent.transform.localPosition.z + 2);
                    // Returning to view 0 brings offsetzoom2 back from 0 to 1, which restores the
                    // zoom-based _YOffset.
                    offsetzoom2 = tacOutput;
                    mat.SetFloat("_YOffset", offsetzoom * offsetzoom2);
                }
            }
            else
            {
                movingdown = false;
                timer = 0;
            }
        }
    }
}
