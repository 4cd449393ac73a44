/*
 * Keeps the authoritative block map on the server as a map of coordinates to block names, and
 * mirrors it on each client as spawned Block objects. On server start it takes the world size from
 * ServerSettings, loads or generates the world file into the server map, and optionally starts a
 * timed save loop. PlaceBlock and DestroyBlock check occupancy, bounds and player permissions
 * before changing the map and broadcasting the edit to all clients. A client that starts later
 * asks for the whole map and receives each block through a targeted RPC without effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class World : NetworkBehaviour
{
    WorldData loadedWorld;
    /// <summary>
    /// Assigned in Awake, so it refers to the last World that woke.
    /// </summary>
    public static World instance;
    public TerrainGenerator terrainGenerator;

    /// <summary>
    /// SyncVars, so clients receive the sizes the server sets in OnStartServer.
    /// </summary>
    [SyncVar] public int worldWidth;
    [SyncVar] public int worldHeight;

    /// <summary>
    /// Server-side map of occupied cells to block names; this is what gets saved and what is sent
    /// to clients when they start.
    /// </summary>
    readonly Dictionary<BlockCoords, string> serverBlocks = new Dictionary<BlockCoords, string>();
    /// <summary>
    /// Client-side instances keyed by the same coordinates; GetBlock returns null for an empty
    /// cell.
    /// </summary>
    readonly Dictionary<BlockCoords, Block> clientBlocks = new Dictionary<BlockCoords, Block>();

    enum WorldSyncOperation { Place, Destroy };

    #region Setup
    void Awake()
    {
        instance = this;
    }

    public override void OnStartClient()
    {
        // Each client pulls the full server map once when it starts.
        Cmd_RequestAllBlockData();
    }

    public Block GetBlock(BlockCoords coords)
    {
        if (!clientBlocks.TryGetValue(coords, out Block block)) return null;

        return block;
    }

    /// <summary>
    /// With requiresAuthority false any client may call this; Mirror fills conn with the caller, so
    /// the replies go only to that client.
    /// </summary>
    [Command(requiresAuthority = false)]
    void Cmd_RequestAllBlockData(NetworkConnectionToClient conn = null)
    {
        foreach (KeyValuePair<BlockCoords, string> b in serverBlocks)
        {
            // Sent with fx false, so existing blocks are built without place effects.
            TargetRpc_SyncWorld(conn, WorldSyncOperation.Place, b.Value, b.Key);
        }
    }
    #endregion

    #region Synchronizing

    // Single call to keep synchronization consistent
    [ClientRpc] void ClientRpc_SyncWorld(WorldSyncOperation op, string blockName, BlockCoords coordinates) => Client_SyncWorld(op, true, blockName, coordinates);
    /// <summary>
    /// Live edits use the broadcast variant above with effects on; this targeted variant serves the
    /// initial sync with effects off.
    /// </summary>
    [TargetRpc] void TargetRpc_SyncWorld(NetworkConnection target, WorldSyncOperation op, string blockName, BlockCoords coordinates) => Client_SyncWorld(op, false, blockName, coordinates);
    [Client] void Client_SyncWorld(WorldSyncOperation op, bool fx, string blockName, BlockCoords coordinates)
    {
        switch (op)
        {
            case WorldSyncOperation.Place:
                Client_CreateBlock(blockName, coordinates, fx);
                break;
            case WorldSyncOperation.Destroy:
                Client_DestroyBlock(coordinates, fx);
                break;
        }
    }

    [Client]
    public bool Client_CreateBlock(string blockName, BlockCoords position, bool fx)
    {
        // A cell that already holds a block is left alone and false is returned, so the same block
        // is never spawned twice.
        if (clientBlocks.ContainsKey(position))
        {
            return false;
        }
        
        Block b = Block.Create(blockName);
        b.transform.parent = this.transform;
        b.Init(position);
        if (fx) b.Effects_Place();

        clientBlocks.Add(position, b);
        return true;
    }

    [Client]
    public bool Client_DestroyBlock(BlockCoords position, bool fx)
    {
        if (!clientBlocks.ContainsKey(position))
        {
            return false;
        }

        // The Block removes itself and plays any effects before its entry is dropped.
        clientBlocks[position].DestroyBlock(fx);
        clientBlocks.Remove(position);
        return true;
    }
    #endregion

    #region World Saving/Loading
    public bool autoSave { get { return ServerSettings.settings.autoSave; } }
    public float autoSaveInterval { get { return ServerSettings.settings.autoSaveInterval; } }

    /// <summary>
    /// The configured name is used as is, with no extension added.
    /// </summary>
    string saveFilePath { get { return Application.dataPath + "/" + ServerSettings.settings.worldFileName; } }

    #region Startup

    public override void OnStartServer()
    {
        // Load the world size into the server via sync vars
        worldWidth = ServerSettings.settings.terrainGen.worldWidth;
        worldHeight = ServerSettings.settings.terrainGen.worldHeight;

        LoadWorld();

        if (autoSave) StartCoroutine(AutoSave());
    }

    IEnumerator AutoSave()
    {
        // autoSave is checked again on every cycle, and the first save happens only after one full
        // interval has passed.
        while (autoSave)
        {
            yield return new WaitForSeconds(autoSaveInterval);
            SaveWorld();
        }
    }

    #endregion

    #region Loading

    /// <summary>
    /// As of now, this will just read a file from dataPath and create a new one if it doesn't exist.
    /// </summary>
    void LoadWorld()
    {
        // Is world save real?
        if (System.IO.File.Exists(saveFilePath))
        {
            loadedWorld = WorldData.LoadFromFile(saveFilePath);
        } else
        {
            // A new world gets a random seed from 0 up to but not including 100000, passed with
            // the width to the generator.
            loadedWorld = WorldData.Create(saveFilePath, terrainGenerator, worldWidth, UnityEngine.Random.Range(0, 100000));
        }

        // Both branches end here, so a freshly generated world is written to disk before play.
        loadedWorld.Save();

        KeyValuePair<BlockCoords, string>[] loadedBlockPairs = loadedWorld.BlockDataToDictKVP();
        for (int i = 0; i < loadedBlockPairs.Length; i++)
        {
            serverBlocks.Add(loadedBlockPairs[i].Key, loadedBlockPairs[i].Value);
        }
    }

    #endregion

    #region Saving
    public void SaveWorld()
    {
        print("Saving world...");
        // The live dictionary is converted back into the save format before each write, so the
        // file holds all edits made since the last save.
        loadedWorld.blocks = WorldData.BlockData.DictionaryToBlockData(serverBlocks);

        print("Save " + (loadedWorld.Save() ? "succeeded" : "failed") + ".");
    }
    #endregion
    #endregion

    #region Block Editing
    [Server]
    public void PlaceBlock(Player player, string blockName, BlockCoords coords)
    {
        // The server map changes first, then every client is told to spawn the block with effects.
        if (!serverBlocks.ContainsKey(coords) && ValidCoords(coords) && player.permissions.placeBlocks)
        {
            serverBlocks.Add(coords, blockName);
            ClientRpc_SyncWorld(WorldSyncOperation.Place, blockName, coords);
        }
    }

    [Server]
    public void DestroyBlock(Player player, BlockCoords coords)
    {
        if (serverBlocks.ContainsKey(coords) && ValidCoords(coords) && player.permissions.breakBlocks)
        {
            serverBlocks.Remove(coords);
            // A destroy needs no block name, so an empty string is sent.
            ClientRpc_SyncWorld(WorldSyncOperation.Destroy, "", coords);
        }
    }

    bool ValidCoords(BlockCoords coords)
    {
        // Integer division: with worldWidth 250, x must lie within -125..125. y runs from 0 to
        // worldHeight inclusive, so a height of 1000 allows 1001 rows.
        if (coords.x > worldWidth / 2 || coords.x < -worldWidth / 2 || coords.y < 0 || coords.y > worldHeight) return false;
        return true;
    }
    #endregion
}
