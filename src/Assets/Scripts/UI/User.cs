/*
 * Holds the serializable world save and the local user's profile. WorldData turns a generated or
 * loaded block map into JSON on disk, and Save writes to the last path set by LoadFromFile or
 * Create. User loads its profile from PlayerPrefs at startup and writes it back on each change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct WorldData
{
    /// <summary>
    /// Static, so every WorldData value shares it; the most recent LoadFromFile or Create sets it.
    /// </summary>
    private static string filePath;
    public int terrainSeed;
    public PlayerData[] players;
    public BlockData[] blocks;

    [Serializable]
    public struct PlayerData
    {
        public string name;
        public int statPlacedBlocks;
    }

    [Serializable]
    public struct BlockData
    {
        public string blockName;
        public BlockCoords coords;

        public BlockData(string name, BlockCoords pos)
        {
            blockName = name;
            coords = pos;
        }

        /// <summary>
        /// Flattens a coordinate-to-name map into an array, since JsonUtility cannot serialize
        /// dictionaries.
        /// </summary>
        public static BlockData[] DictionaryToBlockData(Dictionary<BlockCoords, string> dict)
        {
            List<BlockData> temp = new();
            foreach (KeyValuePair<BlockCoords, string> blockData in dict)
            {
                temp.Add(new BlockData {
                    coords = blockData.Key,
                    blockName = blockData.Value
                });
            }
            return temp.ToArray();
        }
    }

    /// <summary>
    /// The reverse of DictionaryToBlockData, returning key-value pairs rather than a dictionary.
    /// </summary>
    public KeyValuePair<BlockCoords, string>[] BlockDataToDictKVP()
    {
        List<KeyValuePair<BlockCoords, string>> temp = new();
        foreach (BlockData blockData in blocks)
        {
            temp.Add(new(blockData.coords, blockData.blockName));
        }
        return temp.ToArray();
    }

    public static WorldData LoadFromFile(string path)
    {
        filePath = path;
        string text = System.IO.File.ReadAllText(path);
        return JsonUtility.FromJson<WorldData>(text);
    }

    public static WorldData Create(string savePath, TerrainGenerator terrainGen, int width, int seed)
    {
        BlockDict genData = terrainGen.Generate(width, seed);
        List<BlockData> blockData = new();
        foreach (KeyValuePair<BlockCoords, string> kvp in genData)
        {
            blockData.Add(new BlockData(kvp.Value, kvp.Key));
        }
        WorldData world = new()
        {
            terrainSeed = seed,
            blocks = blockData.ToArray()
        };
        filePath = savePath;
        // Saved right away so the new world exists on disk as soon as it is created.
        world.Save();
        return world;
    }

    public bool Save()
    {
        // Returns false without writing if no path has been set.
        if (string.IsNullOrEmpty(filePath)) return false;
        System.IO.File.WriteAllText(filePath, JsonUtility.ToJson(this));
        return true;
    }
}

[Serializable]
public class UserData
{
    public string name;
    public Color color;
}

public static class User
{
    public static UserData data { get; private set; }

    /// <summary>
    /// RuntimeInitializeOnLoadMethod makes Unity call this automatically at startup, so data is
    /// filled before the UI reads it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void LoadUserData()
    {
        // Without a "PlayerData" key, it falls back to a white profile named by the saved
        // "PlayerName" key or "Player" plus a random 7-digit number.
        data = JsonUtility.FromJson<UserData>(PlayerPrefs.GetString("PlayerData",
            JsonUtility.ToJson(
                new UserData
                {
                    name = PlayerPrefs.GetString("PlayerName",
                        "Player " + UnityEngine.Random.Range(1000000, 9999999)),
                    color = Color.white
                }
            )));
    }

    public static void ChangeData(UserData newData)
    {
        data = newData;
        // Every change is written to PlayerPrefs and saved immediately.
        PlayerPrefs.SetString("PlayerData", JsonUtility.ToJson(data));
        PlayerPrefs.Save();
    }
}
