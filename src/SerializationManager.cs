using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Writes and reads SaveData as JSON (.island files).
/// </summary>
public static class SerializationManager
{
    private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    /// <summary>
    /// Writes persistentDataPath/saves/saveName.island; false when it can't.
    /// </summary>
    public static bool Save(string saveName, SaveData saveData)
    {
        return Write(Application.persistentDataPath + "/saves/" + saveName + ".island", saveData);
    }

    /// <summary>
    /// Exports through the save dialog; false when cancelled or not written.
    /// </summary>
    public static bool Save2(string saveName, SaveData saveData)
    {
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Export Island", "", saveName, "island");
        return !string.IsNullOrEmpty(path) && Write(path, saveData);
    }

    /// <summary>
    /// Writes to the remembered file, asking with the save dialog when saveAs is set or no file
    /// is remembered yet.
    /// </summary>
    public static void Save3(string saveName, SaveData saveData, bool saveAs)
    {
        string path = InfoHolder.GetPlatformPath();
        if (saveAs || string.IsNullOrEmpty(path))
        {
            path = SFB.StandaloneFileBrowser.SaveFilePanel("Save Island", Application.persistentDataPath + "/saves", saveName, "island");
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            InfoHolder.SetPlatformPath(path);
        }
        Write(path, saveData);
    }

    private static bool Write(string path, SaveData saveData)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, JsonSerializer.SerializeToUtf8Bytes(saveData, options));
            return true;
        }
        catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the SaveData in the file, or null when it is missing or no save. A loaded path is
    /// remembered for Save3.
    /// </summary>
    public static object Load(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        object data = Load(File.ReadAllBytes(path));
        if (data != null)
        {
            InfoHolder.SetPlatformPath(path);
        }
        return data;
    }

    public static object Load(byte[] bytes)
    {
        try
        {
            return JsonSerializer.Deserialize<SaveData>(bytes, options);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
