/*
 * Reads per-player permissions from a JSON file in the data folder and creates one with defaults
 * on first run. Each lookup reloads the file, then returns the named player's entry or the
 * defaults. A failure or a WebGL build falls back to a fresh PlayerPermissions.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class PlayerPermissions
{
    public bool administrator;
    /// <summary>
    /// These initializers set what a fresh PlayerPermissions grants: everything except
    /// administrator.
    /// </summary>
    public bool breakBlocks = true;
    public bool placeBlocks = true;
    public bool sendChatMessage = true;
}

[Serializable]
public class PlayerSpecificPermissions
{
    public string playerName;
    public PlayerPermissions permissions;
}

[Serializable]
public class PermissionSettings
{
    public PlayerPermissions defaultPermissions;
    public PlayerSpecificPermissions[] playerSpecificPermissions;
}

public static class PermissionManager 
{
    static PermissionSettings settings;

    static string PERMS_FILEPATH { get => Application.dataPath + "/player_permissions.json"; }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static bool LoadPermissions()
    {
        if(Application.platform == RuntimePlatform.WebGLPlayer) return false;

        try
        {
            // if file doesnt exist, create one, otherwise load from file
            if(!File.Exists(PERMS_FILEPATH))
            {
                // Writes the defaults to disk so the file exists for editing.
                // playerSpecificPermissions stays null, which GetPlayerPermissions checks for.
                settings = new PermissionSettings() {
                    defaultPermissions = new PlayerPermissions()
                };

                File.WriteAllText(PERMS_FILEPATH, JsonUtility.ToJson(settings));
            }

            else settings = JsonUtility.FromJson<PermissionSettings>(File.ReadAllText(PERMS_FILEPATH));
        }

        catch(Exception e)
        {
            Debug.LogError($"Failed to load permissions: {e.Message}");
            return false;
        }

        return true;
    }

    ///<summary>
    /// Returns the permissions object for a given player.
    ///</summary>
    public static PlayerPermissions GetPlayerPermissions(string playerName)
    {
        if(!LoadPermissions()) return new PlayerPermissions();

        if(settings.playerSpecificPermissions != null)
        {
            foreach(PlayerSpecificPermissions player in settings.playerSpecificPermissions)
            {
                // Names must match exactly, case included, and the first matching entry wins over
                // later duplicates.
                if(player.playerName == playerName) return player.permissions;
            }
        }

        return settings.defaultPermissions;
    }
}
