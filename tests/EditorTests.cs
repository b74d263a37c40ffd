/*
 * Each test loads a level with Game.Load and then drives the map editor through command strings
 * given to Game.Type. The commands are clicks on named controls, pointer moves built by MouseAt,
 * presses, keys, and ui on or ui off. After each step the test checks the editor from
 * MouseEditor.getInstance: its tool and layer, its tilemap cells, the ghost object under Placer,
 * and the objects it has stamped or erased. The fixed cells in the assertions come from MouseAt's
 * screen mapping together with the tilemap's cell size.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

public class EditorTests
{
    static MouseEditor Editor => MouseEditor.getInstance;
    static Transform Placer => Host.Find("Placer").transform;
    static Color ColorOf(string button) => Game.Get<Image>(button).color;

    /// <summary>Points at a world position, the camera at (4, 4): 100 pixels a unit, the screen 800x600.</summary>
    static string MouseAt(float x, float y) => string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", (x - 4) * 100 + 400, (y - 4) * 100 + 300);
    /// <summary>
    /// Gives the name of the tile in cell (x, y) of the editor's tilemap, or null when the cell is
    /// empty.
    /// </summary>
    static string TileAt(int x, int y) => Editor.tilemap.GetTile(new Vector3Int(x, y, 0))?.name;

    [Fact]
    public void ToolButtonsTintTheChosenToolAndTheStampToolMakesAGhost()
    {
        Game.Load("Forest");
        Game.Type("click layer1");
        Assert.Equal(1, Placer.childCount);
        Game.Type("click eraserToolButton");
        Assert.Equal(Color.yellow, ColorOf("eraserToolButton"));
        Assert.Equal(EditingTool.EraserTool, Editor.currentEditingTool);
        Assert.Equal(0, Placer.childCount);

        Game.Type("click cloneStampToolButton");
        Assert.Equal(Color.white, ColorOf("eraserToolButton"));
        Assert.Equal(Color.yellow, ColorOf("cloneStampToolButton"));
        Assert.Equal(1, Placer.childCount);
    }

    [Fact]
    public void LayerTogglesStayExclusiveAndLeavingTheTileLayerPutsTheTileBack()
    {
        Game.Load("Forest");
        // MouseAt(1.7, 1.7) sends "mouse 170 70", which puts the pointer over cell (10, 10); the
        // tile layer marks that cell with the highlight tile.
        Game.Type(MouseAt(1.7f, 1.7f));
        Assert.Equal("highlight", TileAt(10, 10));
        Game.Type("click layer2");
        Assert.Equal(LayerEditing.Layer2, Editor.currentLayer);
        // Switching away from the tile layer must clear the highlight from that cell.
        Assert.NotEqual("highlight", TileAt(10, 10));
        Assert.Equal(new[] { false, false, true, false, false }, new[] { "tileLayer", "layer1", "layer2", "layer3", "layer4" }.Select(n => Game.Get<Toggle>(n).isOn));
        Game.Type("click layer4");
        Assert.Equal(new[] { false, false, false, false, true }, new[] { "tileLayer", "layer1", "layer2", "layer3", "layer4" }.Select(n => Game.Get<Toggle>(n).isOn));
        Assert.Equal(LayerEditing.Layer4, Editor.currentLayer);
    }

    [Fact]
    public void PickingAnItemTintsItAndMakesItTheGhostOnLayer1()
    {
        Game.Load("Forest");
        var items = Object.FindObjectsOfType<EditItemObject>();
        Assert.Equal(7, items.Length);
        // Forest lists seven items. Picking index 0 and then index 2 checks that only the last
        // pick stays tinted.
        items[0].GetComponent<Button>().onClick.Invoke();
        items[2].GetComponent<Button>().onClick.Invoke();
        Game.Frames(1);
        Assert.Equal(Color.white, items[0].GetComponent<Image>().color);
        Assert.Equal(Color.yellow, items[2].GetComponent<Image>().color);
        Assert.Equal(LayerEditing.Layer1, Editor.currentLayer);
        Assert.True(Game.Get<Toggle>("layer1").isOn && !Game.Get<Toggle>("tileLayer").isOn);
        // Instantiate appends "(Clone)", so the ghost's name is the selected prefab's name
        // followed by that suffix.
        Assert.Equal(PipelineRequester.getInstance.getSelectedObject(items[2].poolIndex, items[2].objectIndex).obj.name + "(Clone)", Placer.GetChild(0).name);
    }

    [Fact]
    public void TileLayerPaintsAndErasesTheCellUnderThePointer()
    {
        Game.Load("Forest");
        // i % 50 and i / 50 walk a 50 by 50 grid, so all 2500 cells must start filled.
        Assert.Equal(2500, Enumerable.Range(0, 2500).Count(i => TileAt(i % 50, i / 50) != null));
        Game.Type(MouseAt(1.7f, 1.7f), "ui on");
        Assert.NotEqual("highlight", TileAt(10, 10));
        // The press paints water into the cell under the pointer. The move to (2.7, 1.7), which
        // lies in cell (16, 10), then carries the highlight there.
        Game.Type("ui off", "press", MouseAt(2.7f, 1.7f));
        Assert.Equal("water", TileAt(10, 10));
        Assert.Equal("highlight", TileAt(16, 10));
        Game.Type("click eraserToolButton", MouseAt(1.7f, 1.7f), "press", MouseAt(2.7f, 1.7f));
        Assert.Null(TileAt(10, 10));

        Game.Load("Dungeon");
        Game.Type(MouseAt(1.7f, 1.7f), "press", MouseAt(2.7f, 1.7f));
        Assert.Equal("dungeonTile", TileAt(10, 10));
    }

    [Fact]
    public void PropLayersStampAndEraseProps()
    {
        Game.Load("Dungeon");
        Game.Type("click layer1", MouseAt(1, 1));
        var ghost = Placer.GetChild(0);
        // The x position is compared to three decimal places.
        Assert.Equal(1f, ghost.position.x, 3);
        Game.Type("press");
        var stamped = Host.Find("MouseEditor").transform.GetChild(0);
        Assert.Equal(ghost.name, stamped.name);
        Assert.Equal(LayerMask.NameToLayer("Layer 1"), stamped.gameObject.layer);
        Game.Type("key N");
        Assert.Equal(1, Placer.childCount);
        Assert.NotSame(ghost, Placer.GetChild(0));

        Game.Type("click eraserToolButton", "press");
        // The stamped object is checked through its old reference: after the erase, its gameObject
        // must compare equal to null.
        Assert.True(stamped.gameObject == null);

        Game.Load("Forest");
        Game.Type("click layer1", "click eraserToolButton");
        var prop = Object.FindObjectsOfType<Prop>().First(p => p.pool != null && p.tag == "bush");
        Game.Type(MouseAt(prop.transform.position.x, prop.transform.position.y));
        var under = Raycaster.getInstance.lastRend.GetComponent<Prop>();
        int pooled = under.pool.getObjectsOfName(under.name.Replace("(Clone)", "")).Count;
        // While the pointer is over UI, the press must not erase anything. After ui off the press
        // must erase the prop, and its pool must lose exactly that one object.
        Game.Type("ui on", "press");
        Assert.True(under.gameObject != null);
        Game.Type("ui off", "press");
        Assert.True(under.gameObject == null);
        Assert.Equal(pooled - 1, under.pool.getObjectsOfName(under.name.Replace("(Clone)", "")).Count);
    }
}
