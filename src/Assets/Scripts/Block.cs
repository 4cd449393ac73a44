/*
 * Blocks are prefabs loaded by name from the Blocks resources folder and placed on an integer
 * grid. Create clones one, Init moves it to its cell, and DestroyBlock can play the break sound
 * first through one shared audio source.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class BlockDict : Dictionary<BlockCoords, string> {}

[Serializable]
public struct BlockCoords
{
    public int x;
    public int y;

    public BlockCoords(int X, int Y)
    {
        this.x = X;
        this.y = Y;
    }

    /// <summary>
    /// Grid cells map one-to-one onto world units, so cell (3, 5) becomes world point (3, 5).
    /// </summary>
    public Vector2 ToVector()
    {
        return new Vector2(x, y);
    }
}

public class Block : MonoBehaviour {
    public BlockCoords coordinates;

    [Header("Properties")]
    public string Name;
    [Range(0f, 10f)] public int BlastResistance;

    [Header("Visual")]
    public Sprite sprite;

    [Header("Audio")]
    public AudioClip PlaceSound;
    public AudioClip BreakSound;
    /// <summary>
    /// Shared by every block so that a break sound keeps playing after DestroyBlock removes the
    /// block's own object.
    /// </summary>
    static AudioSource audioSource;

    [Header("Physics")]
    public Collider2D collider;

    public const string BLOCKS_RESOURCE_PATH = "Blocks/";

    /// <summary>
    /// Runs once at startup. DontDestroyOnLoad keeps the source alive across scene loads, and
    /// spatialBlend 0 plays it as 2D regardless of position.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void CreateAudioSource()
    {
        audioSource = new GameObject("BlockAudioSource").AddComponent<AudioSource>();
        audioSource.spatialBlend = 0;

        DontDestroyOnLoad(audioSource.gameObject);
    }

    public static bool Exists(string blockName) {
        // returns true if the block exists
        return Resources.Load(BLOCKS_RESOURCE_PATH + blockName) != null;
    }

    /// <summary>
    /// Returns a new scene instance, unlike Load, which returns the prefab asset itself. Unknown
    /// names give null.
    /// </summary>
    public static Block Create(string blockName)
    {
        if (Exists(blockName))
        {
            return Instantiate(Load(blockName).gameObject).GetComponent<Block>();
        }

        return null;
    }

    public static Block Load(string blockName)
    {
        if (Exists(blockName)) return (Resources.Load(BLOCKS_RESOURCE_PATH + blockName) as GameObject).GetComponent<Block>();

        else return null;
    }

    public void Init(BlockCoords coords)
    {
        coordinates = coords;

        audioSource.spatialBlend = 0;

        transform.position = coordinates.ToVector();
    }

    public void DestroyBlock(bool fx)
    {
        if (fx) Effects_Break();

        Destroy(gameObject);
    }

    public void Effects_Place() {
        audioSource.PlayOneShot(PlaceSound);
    }

    public void Effects_Break() {
        audioSource.PlayOneShot(BreakSound);
    }
}
