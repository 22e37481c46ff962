/*
 * Central MonoBehaviour through which the app's components talk: Awake publishes it as the static
 * current, and Start pushes the serialized curves, sounds, own GameObject and a path texture
 * cleared to black into InfoHolder before calling InfoHolder.Init. Each public event has a
 * matching method that raises it, and other code subscribes to those events. Update turns key and
 * mouse input into InfoHolder state changes and shader property toggles. Save methods raise
 * SaveEvent before serializing SaveData.current. Load methods swap in a new SaveData between
 * PreLoadEvent and LoadEvent. Map import samples one pixel to choose a sys value, then starts the
 * CreateMap coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class ControlManager : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve[] ac;
    [SerializeField]
    private AudioSource[] sounds;
    [SerializeField]
    private Material[] ground;
    [SerializeField]
    private Texture2D pathtex;
    [SerializeField]
    private GameObject saveprompt;
    [SerializeField]
    private GameObject loadprompt;
    [SerializeField]
    private GameObject bob;
    [SerializeField]
    private Texture2D mapTex;
    [SerializeField]
    private Material mapMat;
    private bool gridon;
    private bool solidon;
    public static ControlManager current;
    //1st of the great manager comments:
    //this manager is for control of the while app. It handles all of the event calls.

    void Awake()
    {
        // Set in Awake because Unity runs every Awake before any Start, so subscribers can reach
        // current from their own Start.
        current = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        InfoHolder.SetAC(ac);
        InfoHolder.SetSounds(sounds);
        InfoHolder.SetControlManager(gameObject);
        // Every pixel is set to black and Apply uploads the change; without Apply the rendered
        // texture keeps its previous contents.
        Color32[] pixels = pathtex.GetPixels32();
        for (int i = 0; i < pixels.Length; ++i)
        {
            pixels[i] = Color.black;
        }
        pathtex.SetPixels32(pixels);
        pathtex.Apply();
        InfoHolder.SetTexture(pathtex);
        InfoHolder.Init();
        gridon = false;
    }

    //***Events***

    public event System.Action onStateChange;
    public void StateChange()
    {
        // The null check skips the call when nothing has subscribed, which would otherwise throw;
        // every raiser below follows the same pattern.
        if (onStateChange != null)
        {
            onStateChange();
        }
    }
    public event System.Action onStateStateChange;
    public void StateStateChange()
    {
        if (onStateStateChange != null)
        {
            onStateStateChange();
        }
    }
    public event System.Action onLoadEvent;
    public void LoadEvent()
    {
        if (onLoadEvent != null)
        {
            onLoadEvent();
        }
    }
    public event System.Action onPreLoadEvent;
    public void PreLoadEvent()
    {
        if (onPreLoadEvent != null)
        {
            onPreLoadEvent();
        }
    }
    public event System.Action onSaveEvent;
    public void SaveEvent()
    {
        if (onSaveEvent != null)
        {
            onSaveEvent();
        }
    }
    public event System.Action onResetEvent;
    public void ResetEvent()
    {
        if (onResetEvent != null)
        {
            onResetEvent();
        }
    }

    public event System.Action<int> onBuildingRemove;
    public void BuildingRemove(int id)
    {
        if (onBuildingRemove != null)
        {
            onBuildingRemove(id);
        }
    }
    public event System.Action<string> onSendPlayerMessage;
    public void SendPlayerMessage(string id)
    {
        if (onSendPlayerMessage != null)
        {
            onSendPlayerMessage(id);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Keys 1 to 8 set the state to the matching number, and StateChange then runs so
        // subscribers can read the new state.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            InfoHolder.SetState(1);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            InfoHolder.SetState(2);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            InfoHolder.SetState(3);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            InfoHolder.SetState(4);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            InfoHolder.SetState(5);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            InfoHolder.SetState(6);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            InfoHolder.SetState(7);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            InfoHolder.SetState(8);
            current.StateChange();
        }

        if (Input.GetKeyDown(KeyCode.B)) //bob
        {
            bob.SetActive(!bob.activeSelf);
        }

        // The click flag stays true from the frame the left button goes down until the frame it is
        // released.
        if (Input.GetMouseButtonDown(0))
        {
            InfoHolder.SetClick(true);
        }
        if (Input.GetMouseButtonUp(0))
        {
            InfoHolder.SetClick(false);
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            if (!gridon)
            {
                gridon = true;
                // Requires ground to hold at least six materials; the grid shows when _GridColor
                // is opaque white and hides when its alpha is 0.
                for (int i = 0; i < 6; ++i)
                {
                    ground[i].SetColor("_GridColor", new Color(1f, 1f, 1f, 1f));
                }
            }
            else
            {
                gridon = false;
                for (int i = 0; i < 6; ++i)
                {
                    ground[i].SetColor("_GridColor", new Color(1f, 1f, 1f, 0.0f));
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.T))
        {
            // solidon starts false, so the first T press sets _GrassColor2 on ground[0] only to a
            // green, and the next press sets it to transparent white.
            if (!solidon)
            {
                solidon = true;
                ground[0].SetColor("_GrassColor2", new Color(0.4f, 0.8f, 0.3f));

            }
            else
            {
                solidon = false;
                ground[0].SetColor("_GrassColor2", new Color(1f, 1f, 1f, 0.0f));

            }
        }
    }

    /// <summary>
    /// Clears the click flag first so it does not read as held during the half-second wait,
    /// measured in scaled time, before MakeGrid builds from the map.
    /// </summary>
    IEnumerator CreateMap()
    {
        InfoHolder.SetClick(false);
        yield return new WaitForSeconds(0.5f);
        GetComponent<MakeGrid>().CreateFromMap();
    }

    public void SaveToDiskWebGL()
    {
        // SaveEvent runs first so subscribers can write their state into SaveData.current before
        // Save2 serializes it; the message reflects Save2's bool result.
        current.SaveEvent();
        if (SerializationManager.Save2("islandmanager", SaveData.current))
        {
            current.SendPlayerMessage("dave data exported!");
        }
        else
        {
            current.SendPlayerMessage("error exporting save data!");
        }
    }

    public void SaveToDisk()
    {
        current.SaveEvent();
        // SaveToDisk and SaveToDiskAs differ only in the last argument passed to Save3: false
        // here, true there.
        SerializationManager.Save3("islandmanager", SaveData.current, false);
    }

    public void SaveToDiskAs()
    {
        current.SaveEvent();
        SerializationManager.Save3("islandmanager", SaveData.current, true);
    }

    public void SaveSetup()
    {

        current.SaveEvent();

        // The path is used only to build the message, which assumes the file is at
        // saves/islandmanager.island under persistentDataPath.
        string path = UnityEngine.Application.persistentDataPath;

        if (SerializationManager.Save("islandmanager", SaveData.current))
        {
            current.SendPlayerMessage("file saved to " + path + "/saves/islandmanager.island");
        }
        else
        {
            
            current.SendPlayerMessage("could not save file to " + path + "/saves/islandmanager.island");
        }
    }

    public void ReadMapWebGL(Texture2D newMapTex)
    {
        InfoHolder.SetState(2);
        current.StateChange();
        if (newMapTex != null)
        {
            // Only 1280 x 720 and 680 x 383 images pass. Any other size gets a message that names
            // only 1280 x 720.
            if ((newMapTex.width == 1280 && newMapTex.height == 720) || (newMapTex.width == 680 && newMapTex.height == 383))
            {
                Color mapc = Color.black;
                if (newMapTex.width == 1280)
                {
                    // One fixed pixel is sampled for each accepted size. A red value below 0.6
                    // gives sys 0, otherwise sys 1, so r = 0.5 gives 0 and r = 0.6 gives 1.
                    mapc = newMapTex.GetPixel(655, 685);
                }
                else if (newMapTex.width == 680)
                {
                    mapc = newMapTex.GetPixel(347, 367);
                }
                int sys = 0;
                if (mapc.r < 0.6)
                {
                    sys = 0;
                }
                else
                {
                    sys = 1;
                }
                GetComponent<ReadMap>().SetTexture(newMapTex, sys);
                // The coroutine is started by its string name, so renaming CreateMap would make
                // this call find no coroutine to start.
                StartCoroutine("CreateMap");
            }
            else
            {
                current.SendPlayerMessage("File must be 1280 x 720. Please make sure you are using a screenshot of your full map.");
            }
        }
        else
        {
            // A null texture sets the SaveFailed flag and sends no player message.
            InfoHolder.SetSaveFailed(true);
        }
    }

    public void ReadFromMap()
    {
        InfoHolder.SetState(2);
        current.StateChange();
        // This path does not check the size. For a width other than 1280 or 680, mapc stays black,
        // its red is 0, and sys becomes 0.
        Texture2D newMapTex = ImageLoadManager.OpenTexture(mapTex);
        if (newMapTex != null)
        {
            Color mapc = Color.black;
            if (newMapTex.width == 1280)
            {
                mapc = newMapTex.GetPixel(655, 685);
            }
            else if (newMapTex.width == 680)
            {
                mapc = newMapTex.GetPixel(347, 367);
            }
            int sys = 0;
            if(mapc.r < 0.6)
            {
                sys = 0;
            }
            else
            {
                sys = 1;
            }
            GetComponent<ReadMap>().SetTexture(newMapTex, sys);
            StartCoroutine("CreateMap");
        }
        else
        {

            InfoHolder.SetSaveFailed(true);

        }
    }

    public void OldLoadSetup()
    {

        string path = UnityEngine.Application.persistentDataPath;
        // A result that is not a SaveData, null included, returns before any event, leaving
        // SaveData.current unchanged.
        if (!(SerializationManager.Load(path + "/saves/islandmanager.island") is SaveData data))
        {
            return;
        }
        // PreLoadEvent fires while the old SaveData.current is still in place. The loading flag is
        // true during LoadEvent and the switch to state 1, and is cleared afterwards.
        current.PreLoadEvent();
        SaveData.current = data;
        InfoHolder.SetLoading(true);
        current.LoadEvent();
        InfoHolder.SetState(1);
        current.StateChange();
        InfoHolder.SetLoading(false);
    }

    public void LoadSetup()
    {
        var exts = new[] {
            new SFB.ExtensionFilter("Island Planner", "island" ),
            new SFB.ExtensionFilter("Image Files", "png", "jpg", "jpeg", "jfif" )
        };

        string path = UnityEngine.Application.persistentDataPath;

        // Multiple files may be picked, but only the first is loaded. Image files are offered too,
        // yet they pass through SerializationManager.Load, and anything that does not yield
        // SaveData is ignored. An empty result also does nothing.
        string[] paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open File", path + "/saves", exts, true);
        if (paths.Length >= 1 && SerializationManager.Load(paths[0]) is SaveData data)
        {
            current.PreLoadEvent();
            SaveData.current = data;
            InfoHolder.SetLoading(true);
            current.LoadEvent();
            InfoHolder.SetState(1);
            current.StateChange();
            InfoHolder.SetLoading(false);
        }
    }

    /// <summary>
    /// Holds the most recent bytes given to LoadWebGL, even when they fail to load.
    /// </summary>
    byte[] loadbytes;
    /// <summary>
    /// Runs the same load sequence as LoadSetup, but reads from an in-memory byte array instead of
    /// a chosen file.
    /// </summary>
    public void LoadWebGL(byte[] bytes)
    {
        loadbytes = bytes;
        if (!(SerializationManager.Load(loadbytes) is SaveData data))
        {
            return;
        }
        current.PreLoadEvent();
        SaveData.current = data;
        InfoHolder.SetLoading(true);
        current.LoadEvent();
        InfoHolder.SetState(1);
        current.StateChange();
        InfoHolder.SetLoading(false);
    }
}
