/*
 * Loads the server configuration from a JSON file in the application's data folder when the
 * runtime starts. If no file exists, it writes one with the default values. Other code reads the
 * result through a static property.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class ServerSettingsData
{
    public ushort serverPort = 7778;
    public int playerLimit = 10;

    public string worldFileName = "world";
    public bool autoSave = true;
    /// <summary>
    /// Seconds between saves; World waits this long before each automatic save.
    /// </summary>
    public int autoSaveInterval = 60;

    public TerrainGeneration terrainGen = new TerrainGeneration();
    public class TerrainGeneration
    {
        public int worldWidth = 250;
        public int worldHeight = 1000;
    }
}

public static class ServerSettings
{
    private static string SETTINGS_FILEPATH { get { return Application.dataPath + "/server_settings.json"; } }
    
    public static ServerSettingsData settings { get; private set; }


    /// <summary>
    /// Runs once automatically at load. On WebGL, or when reading or parsing throws, the error is
    /// only logged and settings keeps its previous value.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Load()
    {
        // ignore if runtime platform is WebGL
        if (Application.platform == RuntimePlatform.WebGLPlayer) return;

        try
        {
            // if there is not settings file then create one with default data
            if (!File.Exists(SETTINGS_FILEPATH)) 
            {
                settings = new ServerSettingsData();
                File.WriteAllText(SETTINGS_FILEPATH, JsonUtility.ToJson(settings));
            }
            // otherwise read the json list
            else 
            {
                settings = JsonUtility.FromJson<ServerSettingsData>(File.ReadAllText(SETTINGS_FILEPATH));
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load server settings: " + e.Message);
        }
    }
}
