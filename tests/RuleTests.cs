/*
 * Checks generated terrain, the world file's round trip, placement bounds and permission
 * overrides. The terrain test uses Game only for its data folder. The others host a Game and read
 * cells through Game.Center.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules under play: the terrain and the world file, where a block may go, and permissions.
public class RuleTests
{
    [Fact]
    public void TerrainIsStoneUnderDirtUnderAGrassTopAndItsFileReadsBack()
    {
        using var game = new Game();
        TerrainGenerator generator = new GameObject("World").AddComponent<TerrainGenerator>();
        string file = Path.Combine(game.Data, "generated");
        WorldData world = WorldData.Create(file, generator, 100, 4321);

        foreach (var column in world.blocks.GroupBy(b => b.coords.x, b => b))
        {
            var byHeight = column.OrderByDescending(b => b.coords.y).Select(b => b.blockName).ToArray();
            Assert.InRange(byHeight.Length, generator.MinHeight, generator.MaxHeight);
            // Each column's heights must be exactly 0 to n-1, with no gaps or repeats.
            Assert.Equal(Enumerable.Range(0, byHeight.Length).Reverse(), column.Select(b => b.coords.y).OrderDescending());
            Assert.Equal("grass", byHeight[0]);
            // Exactly three dirt blocks lie under the grass, and the lowest block is stone.
            Assert.Equal(new[] { "dirt", "dirt", "dirt" }, byHeight[1..4]);
            Assert.Equal("stone", byHeight[^1]);
        }
        // Passing 100 yields 101 columns.
        Assert.Equal(101, world.blocks.Select(b => b.coords.x).Distinct().Count());
        Assert.Equal(world.BlockDataToDictKVP(), WorldData.LoadFromFile(file).BlockDataToDictKVP());
    }

    [Fact]
    public void PlacingIsRefusedOutsideTheWorldAndOnAnOccupiedCell()
    {
        using var game = new Game();
        game.Play("host", "wait 0.2", "press Alpha3");

        // In the 100 by 60 world, x 51 and y 61 are refused while x 50 takes stone. The last line
        // puts stone onto grass, which must leave the grass in place.
        Assert.Equal('.', Game.Center(game.Play("mouse 51 25", "press Mouse1", "show")));
        Assert.Equal('s', Game.Center(game.Play("mouse 50 40", "press Mouse1", "show")));
        Assert.Equal('.', Game.Center(game.Play("mouse 0 61", "press Mouse1", "show")));
        Assert.Equal('g', Game.Center(game.Play("mouse 0 36", "press Alpha1", "press Mouse1", "press Alpha3", "press Mouse1", "show")));
    }

    [Fact]
    public void PlayerSpecificPermissionsOverrideTheDefault()
    {
        const string permissions = "{\"defaultPermissions\":{\"placeBlocks\":false}," +
            "\"playerSpecificPermissions\":[{\"playerName\":\"Eve\",\"permissions\":{\"breakBlocks\":false,\"sendChatMessage\":false}}]}";
        using var game = new Game(permissions: permissions);

        string shown = game.Play("name Eve", "host", "wait 0.2", "mouse 3 35", "press Mouse1", "mouse 0 15", "press Mouse0", "chat hello", "wait 0", "show");
        // The mouse ends on 0,15, so 's' means Eve's break was refused. No place refusal appears,
        // so her own entry overrides the default although it leaves placeBlocks unset.
        Assert.Equal('s', Game.Center(shown));
        Assert.Contains("You don't have permission to break blocks.", shown);
        Assert.Contains("Placeholder #FFFFFFFF: <color=#FF0000>Chat disabled", shown);
        Assert.DoesNotContain("hello", shown);
        Assert.DoesNotContain("place blocks", shown);

        game.Restart();
        // Ann has no entry of her own, so the default's place refusal applies.
        shown = game.Play("name Ann", "host", "wait 0.2", "mouse 3 35", "press Mouse1", "wait 0", "show");
        Assert.Equal('.', Game.Center(shown));
        Assert.Contains("You don't have permission to place blocks.", shown);
    }
}
