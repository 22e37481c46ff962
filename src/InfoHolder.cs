/*
 * Holds app-wide values in static fields with get and set pairs that every caller shares. The
 * current state also chooses which slot of the per-state array SetStateState and GetStateState
 * use.
 */
using UnityEngine;

public static class InfoHolder
{
    /// <summary>
    /// Starts at 1 until the first SetState call.
    /// </summary>
    private static int state = 1;
    private static bool click;
    private static int clickmode;
    private static AnimationCurve[] ac;
    private static AudioSource[] sounds;
    private static Texture2D tex;
    /// <summary>
    /// One entry for each state from 0 to 8; indexing it with a state outside that range throws.
    /// </summary>
    private static int[] statestates;
    private static GameObject controlmanager;
    private static bool loading;
    private static int version;
    private static string platformpath;
    private static bool savefailed;

    /// <summary>
    /// Must run before SetStateState or GetStateState, because the array is null until then.
    /// Calling it again replaces the array with nine zeros.
    /// </summary>
    public static void Init()
    {
        statestates = new int[9];
        statestates[0] = 0;
        statestates[1] = 0;
        statestates[2] = 0;
        statestates[3] = 0;
        statestates[4] = 0;
        statestates[5] = 0;
        statestates[6] = 0;
        statestates[7] = 0;
        statestates[8] = 0;
    }
    public static void SetLoading(bool i)
    {
        loading = i;
    }
    public static bool GetLoading()
    {
        return loading;
    }
    public static void SetState(int i)
    {
        state = i;
    }
    public static int GetState()
    {
        return state;
    }
    public static void SetSaveFailed(bool b)
    {
        savefailed = b;
    }
    public static bool GetSaveFailed()
    {
        return savefailed;
    }
    public static void SetPlatformPath(string s)
    {
        platformpath = s;
    }
    public static string GetPlatformPath()
    {
        return platformpath;
    }
    /// <summary>
    /// Writes the slot of the current state. After SetState(6), SetStateState(2) sets entry 6 to 2,
    /// and a later SetState(4) makes GetStateState read entry 4 instead.
    /// </summary>
    public static void SetStateState(int i)
    {
        statestates[state] = i;
    }
    public static int GetStateState()
    {
        return statestates[state];
    }
    public static void SetClick(bool i)
    {
        click = i;
    }
    public static bool GetClick()
    {
        return click;
    }
    public static void SetClickMode(int i)
    {
        clickmode = i;
    }
    public static int GetClickMode()
    {
        return clickmode;
    }
    public static void SetAC(AnimationCurve[] a)
    {
        ac = a;
    }
    /// <summary>
    /// i indexes the array passed to SetAC; calling this before SetAC fails on null.
    /// </summary>
    public static AnimationCurve GetAC(int i)
    {
        return ac[i];
    }
    public static void SetSounds(AudioSource[] s)
    {
        sounds = s;
    }
    public static AudioSource GetSound(int i)
    {
        return sounds[i];
    }
    public static void SetTexture(Texture2D t)
    {
        tex = t;
    }
    public static Texture2D GetTexture()
    {
        return tex;
    }
    public static void SetControlManager(GameObject cm)
    {
        controlmanager = cm;
    }
    public static GameObject GetControlManager()
    {
        return controlmanager;
    }
    public static void VersionSet(int i)
    {
        version = i;
    }
    public static int VersionGet()
    {
        return version;
    }
}
