/*
 * Builds a 2D block map in two passes. The first fills each column with stone up to a height taken
 * from Perlin noise sampled along x and shifted by the seed. The second walks each column down
 * from MaxHeight, turning the first solid block into grass and the next few into dirt, with a
 * per-column thickness also taken from noise.
 */
using UnityEngine;

public class TerrainGenerator : MonoBehaviour
{
    [Header("Parameters")]
    public int MaxHeight = 30;
    public int MinHeight = 20;
    public int topLayerThicknessMin = 4;
    public int topLayerThicknessMax = 6;

    public string grassLayerBlock = "grass";
    public string dirtLayerBlock = "dirt";
    public string bottomLayerBlock = "stone";

    /// <summary>
    /// Maps Perlin noise sampled at (seed, seed) into the range min to max; the int overload does
    /// the same arithmetic and also returns a float.
    /// </summary>
    public float SeedRange(float seed, float min, float max)
    {
        return min + (max - min) * Mathf.PerlinNoise(seed, seed);
    }
    public float SeedRange(float seed, int min, int max)
    {
        return min + (max - min) * Mathf.PerlinNoise(seed, seed);
    }

    public BlockDict Generate(int worldWidth, int seed)
    {
        print("Generating terrain...");
        BlockDict blocks = new();

        for (int y = 0; y <= MaxHeight; y++)
        {
            for (int x = -worldWidth / 2; x <= worldWidth / 2; x++)
            {
                // x is scaled so the whole width spans about 1.5 noise units. The seed is divided
                // by ten to the power of half its digit count (integer division), e.g. seed 1234
                // has 4 digits, so 1234 / 10^2 = 12.34 is added.
                float xCoord = (x * 1.5f) / worldWidth + seed / Mathf.Pow(10, Mathf.Abs(seed).ToString().Length / 2);
                // Height runs from MinHeight toward MaxHeight, and a column gets stone at every y
                // below it.
                int height = (int)(MinHeight + Mathf.PerlinNoise(xCoord, xCoord) * (MaxHeight - MinHeight));

                print($"GEN DATA: {seed} -> ({x}, {y}) -> {xCoord} -> {Mathf.PerlinNoise(xCoord, xCoord)} -> {height}");
                if (height > y)
                {
                    blocks.Add(new(x, y), bottomLayerBlock);
                }
            }
        }

        print("Placing top layer blocks...");

        for (int x = -worldWidth / 2; x <= worldWidth / 2; x++)
        {
            int topLayerLevel = -1;
            // Thickness is cast to int, truncating the noise-scaled value between
            // topLayerThicknessMin and topLayerThicknessMax.
            int thickness = (int)SeedRange((seed + x) / 10f, topLayerThicknessMin, topLayerThicknessMax);

            // The loop stops above 0, so row 0 is never turned into grass or dirt.
            for (int y = MaxHeight; y > 0; y--)
            {
                BlockCoords coords = new(x, y);

                if (topLayerLevel == -1)
                {
                    if (blocks.ContainsKey(coords))
                    {
                        topLayerLevel = y;
                        blocks[coords] = grassLayerBlock;
                    }
                }
                else if (y > topLayerLevel - thickness)
                {
                    // Rows under the grass become dirt down to thickness - 1 rows, e.g. grass at
                    // 25 with thickness 4 gives dirt at 24, 23 and 22.
                    blocks[coords] = dirtLayerBlock;
                }
            }
        }

        print("Generation complete.");
        return blocks;
    }
}
