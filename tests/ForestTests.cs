/*
 * Checks forest generation from the raw noise grid up to the loaded scene. It covers a bare Perlin
 * grid, the Forest settings object with its JSON round trip, and the "Forest" scene as drawn by
 * TilePlacement. Scene tests open the scene with Game.Load and change settings through Regenerate,
 * which rebuilds the 50 by 50 map and pairs every noise id with the tile drawn at its cell. The
 * remaining tests cover tile rules, tree spacing, saving and reloading map JSON, and the
 * generation panel's sliders and G key.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ForestTests
{
    /// <summary>
    /// Builds a Forest outside any scene. tileset_size is private, so reflection sets it to 12
    /// before SetDefault runs and before any later call reads it.
    /// </summary>
    static Forest NewForest()
    {
        var forest = new Forest();
        typeof(Forest).GetField("tileset_size", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(forest, 12);
        forest.SetDefault();
        return forest;
    }

    [Fact]
    public void PerlinGridHasItsSizeAndIdsInTheTileset()
    {
        // With these arguments the grid must be 30 rows of 30 ids, each within 0 to 11 (twelve
        // ids). It must also hold more than three distinct values, so the noise is not flat.
        var grid = new Perlin(30, 12, 7f, 5, 9).getGrid();
        Assert.Equal(30, grid.Count);
        Assert.All(grid, row => Assert.Equal(30, row.Count));
        Assert.All(grid.SelectMany(r => r), id => Assert.InRange(id, 0, 11));
        Assert.True(grid.SelectMany(r => r).Distinct().Count() > 3);
    }

    [Fact]
    public void ForestKnowsItsTreesAndExportsAndImportsItsSettings()
    {
        var forest = NewForest();
        // With a 12-id tileset and default settings, id 5 counts as a tree and id 4 does not.
        Assert.True(forest.noiseIdIsTree(5));
        Assert.False(forest.noiseIdIsTree(4));

        forest.data.lakesProbability = 0.75f;
        forest.data.minPondSize = 9;
        forest.data.magnification = 8;
        // Importing the exported JSON into a fresh forest must export identical JSON, so every
        // changed field, minPondSize included, survives the round trip.
        var json = forest.Export();
        var other = NewForest();
        other.Import(json);
        Assert.Equal(json, other.Export());
        Assert.Equal(9, other.data.minPondSize);
        // After Init the noise map must equal a new Perlin built from the forest's Size, 12 ids
        // and the imported magnification 8, so the imported setting drives the noise.
        other.Init(0, 0);
        Assert.Equal(new Perlin(other.Size, 12, 8).getGrid(), other.noiseMap.getGrid());
    }

    /// <summary>
    /// Biome looks up the scene's TilePlacement on every access, so it follows whichever scene was
    /// loaded last. TileAt returns null for an empty cell.
    /// </summary>
    static TilePlacement Biome => Object.FindObjectOfType<TilePlacement>();
    static string TileAt(int x, int y) => Biome.baseMap.GetTile(new Vector3Int(x, y, 0))?.name;

    /// <summary>
    /// The grid's first index is the row, or y. For i = 123 the pair is grid[2][23] with the tile
    /// at x 23, y 2.
    /// </summary>
    static List<(int n, string tile)> Regenerate(System.Action<Forest> settings)
    {
        settings(Biome.getForest);
        Biome.Generate();
        var grid = Biome.getForest.noiseMap.getGrid();
        return Enumerable.Range(0, 50 * 50).Select(i => (grid[i / 50][i % 50], TileAt(i % 50, i / 50))).ToList();
    }

    [Fact]
    public void ForestSceneOpensOnAGeneratedForest()
    {
        Game.Load("Forest");
        // More than 1000 of the 2500 cells must be grass, with at least one tree prop, at least
        // three distinct prop tags and no exception counted during load.
        Assert.True(Enumerable.Range(0, 2500).Count(i => TileAt(i % 50, i / 50) == "grass") > 1000);
        Assert.True(Object.FindObjectsOfType<Prop>().Count(p => p.tag == "tree") > 0);
        Assert.True(Object.FindObjectsOfType<Prop>().Select(p => p.tag).Distinct().Count() >= 3);
        Assert.Equal(0, Host.exceptions);
    }

    [Fact]
    public void TileRulesMakePondsWaterAndTheTopIdDirt()
    {
        Game.Load("Forest");
        // With lakes certain and a minimum pond size of 1, each tile follows from its id alone: 0
        // gives water, tilesetSize - 1 gives dirt and every other id gives grass.
        var cells = Regenerate(f => { f.data.lakesProbability = 1; f.data.minPondSize = 1; });
        int top = Biome.getForest.tilesetSize - 1;
        Assert.All(cells, c => Assert.Equal(c.n == 0 ? "water" : c.n == top ? "dirt" : "grass", c.tile));
        Assert.Contains(cells, c => c.tile == "water");
        Assert.Contains(cells, c => c.tile == "dirt");

        // A minimum pond size of 100000 exceeds the 2500-cell map, so no pond qualifies. A lakes
        // probability of 0 below also leaves no water.
        cells = Regenerate(f => { f.data.lakesProbability = 1; f.data.minPondSize = 100000; });
        Assert.DoesNotContain(cells, c => c.tile == "water");

        cells = Regenerate(f => { f.data.lakesProbability = 0; f.data.minPondSize = 1; });
        Assert.DoesNotContain(cells, c => c.tile == "water");
    }

    [Fact]
    public void TreesKeepTheirDistanceWithoutClumps()
    {
        Game.Load("Forest");
        // Clumps and general props are switched off, so only spaced trees remain. With
        // minTreeDistance 3, no two distinct tree cells may lie within 3 on both axes.
        Regenerate(f => { f.data.minTreeDistance = 3; f.data.treeClumbsProbability = 0; f.data.generalProp_Probability = 0; });
        var trees = Object.FindObjectsOfType<Prop>().Where(p => p.tag == "tree").Select(p => Biome.baseMap.WorldToCell(p.transform.position)).ToList();
        Assert.True(trees.Count > 5);
        Assert.All(trees, a => Assert.DoesNotContain(trees, b => a != b && System.Math.Abs(a.x - b.x) <= 3 && System.Math.Abs(a.y - b.y) <= 3));
    }

    [Fact]
    public void MapJsonLaysTheSameMapAgain()
    {
        Game.Load("Forest");
        MouseEditor.getInstance.editorEnabled = false;
        var json = WorldBuilder.getInstance.currentBiome.GetMapJSON();
        for (int i = 0; i < 2500; i++) Biome.baseMap.SetTile(new Vector3Int(i % 50, i / 50, 0), null);

        // The JSON goes through Zip and then Unzip before loading, so the reload also covers the
        // compression round trip.
        WorldBuilder.getInstance.LoadBiomeData(Utils.Unzip(Utils.Zip(json)));
        var ids = JsonUtility.FromJson<TilePlacement.MapData>(json).tiles;
        // Tile ids 0, 1 and 2 map to grass, dirt and water. Here x is i / 50, so the array is
        // compared column by column: i = 51 is cell (1, 1) and i = 1 is cell (0, 1).
        Assert.Equal(ids.Select(id => new[] { "grass", "dirt", "water" }[id]), Enumerable.Range(0, 2500).Select(i => TileAt(i / 50, i % 50)));
        // Saving again after the reload must give the same JSON, so loading changes nothing.
        Assert.Equal(json, WorldBuilder.getInstance.currentBiome.GetMapJSON());
    }

    [Fact]
    public void ProcgenPanelWritesSlidersIntoTheSettingsAndGTogglesIt()
    {
        Game.Load("Forest");
        // When the scene opens, the panel's sliders already show the current settings.
        Assert.Equal(Biome.getForest.data.bushes_Probability, Game.Get<UnityEngine.UI.Slider>("bushesSlider").value);
        // Each slide writes straight into the forest data. The pond-size value arrives as the
        // integer 12, and the lakes label shows "0.7".
        Game.Type("slide lakesProbabilitySlider 0.7", "slide minPondSizeSlider 12", "slide minTreeDistanceSlider 2.5");
        Assert.Equal(2.5f, Biome.getForest.data.minTreeDistance);
        Assert.Equal(0.7f, Biome.getForest.data.lakesProbability);
        Assert.Equal("0.7", Game.Get<UnityEngine.UI.Text>("lakesProbabilityText").text);
        Assert.Equal(12, Biome.getForest.data.minPondSize);

        // G hides mainObj, and a second press shows it again.
        Game.Type("key G");
        Assert.False(Host.Find("mainObj").activeSelf);
        Game.Type("key G");
        Assert.True(Host.Find("mainObj").activeSelf);
    }
}
