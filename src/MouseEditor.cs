/*
 * Edits a Unity scene with the mouse and is reached through a static instance. Each frame, Update
 * either highlights and paints cells on the active tilemap on the tile layer, or handles clicks on
 * props on the other layers. For prop layers with the clone stamp tool it keeps a ghost object
 * that follows the cursor, and a click copies the ghost into the scene. SetEditingLayer,
 * SetEditingTool, SelectObject and the N key each create or replace the ghost, taking a pipeline
 * object or a random dungeon prefab. The highlight swaps the real tile into prevTile, so that tile
 * must be put back before the tile layer is left.
 */
using System;
using System.Collections.Generic;
using DungeonProcGen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;

public class MouseEditor : MonoBehaviour
{
    public static MouseEditor getInstance;

    /// <summary>
    /// While false, Update skips tile and prop editing, but the N key and the ghost following the
    /// cursor still run.
    /// </summary>
    public bool editorEnabled = true;

    /// <summary>
    /// Drawn on the hovered cell while the real tile waits in prevTile.
    /// </summary>
    [SerializeField] TileBase hilightTile;
    /// <summary>
    /// SetEditingLayer chooses one of these masks for editingLayer; noEditingLayer covers None and
    /// any other value.
    /// </summary>
    public LayerMask tileLayer;
    public LayerMask layer1;
    public LayerMask layer2;
    public LayerMask layer3;
    public LayerMask layer4;
    public LayerMask noEditingLayer;

    /// <summary>
    /// Assigning this directly changes what Update does without refreshing editingLayer or the
    /// ghost; SetEditingLayer does both.
    /// </summary>
    public LayerEditing currentLayer = LayerEditing.Tile;
    public LayerMask editingLayer { get; private set; }
    /// <summary>
    /// Starts as the clone stamp, so entering a prop layer makes a ghost before any tool button is
    /// pressed.
    /// </summary>
    public EditingTool currentEditingTool { get; private set; } = EditingTool.CloneStampTool;

    /// <summary>
    /// Ghosts are parented here, while stamped copies go under this object's own transform.
    /// </summary>
    [SerializeField] Transform placerParent;
    /// <summary>
    /// The ghost, a copy of toBePlaced.obj. Each path that makes a new one first destroys the old
    /// one or checks that there is none.
    /// </summary>
    GameObject tempPlacer;
    SpriteRenderer tempPlacerRend;

    /// <summary>
    /// The tile under the highlight is saved here so it can be put back when the cursor moves or
    /// leaves the tile layer. It starts on a cell no map uses, so nothing is put back on the map
    /// before the first move.
    /// </summary>
    Vector3Int previousTileCoordinate = new Vector3Int(int.MinValue, int.MinValue, 0);
    /// <summary>
    /// Null both for an empty cell and after erasing, so putting it back clears the cell.
    /// </summary>
    TileBase prevTile = null;

    private void Awake()
    {
        getInstance = this;
    }

    /// <summary>
    /// The sprite renderer the Raycaster last hit; the eraser removes its object.
    /// </summary>
    private SpriteRenderer lastRend
    {
        get => Raycaster.getInstance.lastRend;
    }

    /// <summary>
    /// Looked up on each access: the current forest biome's base map, or the dungeon generator's
    /// map in any other biome.
    /// </summary>
    public Tilemap tilemap
    {
        get 
        {
            if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
                return WorldBuilder.getInstance.currentBiome.baseMap;
            else
                return DungeonMapGenerator.getInstance.getTilemap;
        }
    }

    /// <summary>
    /// The object the ghost was made from. Its obj is copied on stamping, and its offset shifts the
    /// ghost away from the cursor.
    /// </summary>
    ObjPoolData.ObjectToPool toBePlaced = null;

    [SerializeField]
    GameObject[] dungeonPrefabs;

    /// <summary>
    /// Only the forest biome yields objects; any other biome gives a new empty list.
    /// </summary>
    public List<EditObjectData> getBiomeObjects
    {
        get
        {
            List<EditObjectData> allObjectEdits = new List<EditObjectData>();

            if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
                allObjectEdits = PipelineRequester.getInstance.getAllObjects;

            return allObjectEdits;
        }
    }

    private void Start()
    {
        // Applies the starting layer from the inspector, so editingLayer and the ghost match it
        // from the first frame.
        SetEditingLayer(currentLayer);
    }

    void Update()
    {
        // With no graphics device there is no cursor or camera to edit with, so the whole frame is
        // skipped.
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
            return;

        if (editorEnabled && currentLayer != LayerEditing.None)
        {
            if (currentLayer == LayerEditing.Tile)
                TilemapRaycaster();
            else
                PropsEditing();
        }

        // N swaps an existing ghost for another object: the picked palette entry if there is one,
        // otherwise a random one. Nothing happens when there is no ghost.
        if (Input.GetKeyDown(KeyCode.N))
        {
            if (tempPlacer)
            {
                // The old ghost goes first. If the picked entry yields no object, no ghost exists
                // until another call makes one.
                Destroy(tempPlacer);

                // if having seed random generation
                if (PipelineRequester.getInstance)
                {
                    // random selection from pipeline
                    var data = EditingUI.getInstance.getSelectedItemIJ;

                    // Negative indices mean no palette entry is picked, as getSelectedItemIJ
                    // reports.
                    if (data.Item1 >= 0 && data.Item2 >= 0)
                    {
                        var pick = PipelineRequester.getInstance.getSelectedObject(data.Item1, data.Item2);

                        if (pick != null)
                        {
                            Destroy(tempPlacer);

                            toBePlaced = pick;
                            tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                            tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                        }
                    }
                    else
                    {
                        toBePlaced = PipelineRequester.getInstance.getRandomObject;

                        tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                        tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                    }
                }
                else
                {
                    // else just pick random from set prefabs
                    toBePlaced = new ObjPoolData.ObjectToPool()
                    {
                        obj = dungeonPrefabs[UnityEngine.Random.Range(0, dungeonPrefabs.Length)],
                        offset = default
                    };

                    tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                    tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                }
            }
        }

        // temp placer update
        if (tempPlacer)
        {
            // The cursor in world space, with z set to the camera's z plus its near clip distance,
            // then shifted by the object's offset.
            var saveWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            saveWorldPos.z = Camera.main.transform.position.z + Camera.main.nearClipPlane;
            saveWorldPos += new Vector3(toBePlaced.offset.x, toBePlaced.offset.y, 0);
            tempPlacer.transform.position = saveWorldPos;

            // Sorting order rises as y falls, in rows of 0.16 world units, with 3 as the lowest
            // value. With maxY 50, y 1.0 gives row 6 and order 50 - 6 + 1 = 45, while y 8.1 gives
            // row 50 and order 1, which is raised to 3.
            if(WorldBuilder.getInstance.currentBiome != null)
                tempPlacerRend.sortingOrder = (WorldBuilder.getInstance.currentBiome.maxY - Mathf.FloorToInt(tempPlacer.transform.position.y / 0.16f) + 1 < 3 ? 3 : WorldBuilder.getInstance.currentBiome.maxY - Mathf.FloorToInt(tempPlacer.transform.position.y / 0.16f) + 1);
        }
    }

    /// <summary>
    /// Switches the active layer and picks its mask. Leaving the tile layer puts back the tile
    /// under the highlight, and entering tile or None removes the ghost. Entering a prop layer with
    /// the stamp tool makes a ghost if none exists.
    /// </summary>
    public void SetEditingLayer(LayerEditing l)
    {
        LayerEditing previousLayer = currentLayer;
        Debug.Log("Setting layer: " + l.ToString());

        currentLayer = l;

        editingLayer = (l == LayerEditing.Tile) ? tileLayer
                : ((l == LayerEditing.Layer1) ? layer1
                : ((l == LayerEditing.Layer2) ? layer2
                : ((l == LayerEditing.Layer3) ? layer3
                : ((l == LayerEditing.Layer4) ? layer4 : noEditingLayer))));

        Debug.Log(previousLayer.ToString() + " - " + currentLayer.ToString());

        if (currentLayer == LayerEditing.Tile || currentLayer == LayerEditing.None)
        {
            if (tempPlacer)
                Destroy(tempPlacer);
        }

        // TilemapRaycaster stops running once the layer changes, so without this the highlight
        // tile would stay painted on the map.
        if (previousLayer == LayerEditing.Tile && currentLayer != LayerEditing.Tile)
        {
            tilemap.SetTile(previousTileCoordinate, prevTile);
        }

        if (currentLayer != LayerEditing.Tile && currentLayer != LayerEditing.None && currentEditingTool == EditingTool.CloneStampTool)
        {
            Debug.Log("spawning temp placer, exists: " + (tempPlacer != null));

            if (!tempPlacer)
            {
                // if having seed random generation
                if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
                {
                    // random selection from pipeline
                    var data = EditingUI.getInstance.getSelectedItemIJ;

                    if (data.Item1 >= 0 && data.Item2 >= 0)
                    {
                        var pick = PipelineRequester.getInstance.getSelectedObject(data.Item1, data.Item2);

                        if (pick != null)
                        {
                            Destroy(tempPlacer);

                            toBePlaced = pick;
                            tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                            tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                        }
                    }
                    else
                    {
                        toBePlaced = PipelineRequester.getInstance.getRandomObject;

                        tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                        tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                    }
                }
                else
                {
                    // else just pick random from set prefabs
                    toBePlaced = new ObjPoolData.ObjectToPool()
                    {
                        obj = dungeonPrefabs[UnityEngine.Random.Range(0, dungeonPrefabs.Length)],
                        offset = default
                    };

                    tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                    tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                }
            }
        }
    }

    /* processes on selected tool */

    void TilemapRaycaster()
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
            return;

        if (tilemap)
        {
            // Without a main camera the cursor cannot be mapped to a cell.
            if (!Camera.main)
                return;

            Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector3Int coordinate = tilemap.WorldToCell(worldPos);
            // Forced to 0 so the cell compares with previousTileCoordinate on x and y only.
            coordinate.z = 0;

            // if previously selected tile should be put back
            if (coordinate != previousTileCoordinate)
            {
                // put back old tile
                tilemap.SetTile(previousTileCoordinate, prevTile);

                // process new tile
                prevTile = tilemap.GetTile(coordinate);
                previousTileCoordinate = coordinate;

                // set to new hilight tile
                tilemap.SetTile(coordinate, hilightTile);
            }

            // Over UI the real tile is shown again, but previousTileCoordinate keeps the cell. The
            // highlight therefore returns only after the cursor enters a different cell.
            bool onUI = EventSystem.current.IsPointerOverGameObject();

            if (onUI)
            {
                tilemap.SetTile(previousTileCoordinate, prevTile);
                return;
            }

            // A click also updates prevTile, because the cell is showing the highlight and the
            // next move would otherwise restore the old tile over the edit.
            if (Input.GetMouseButtonDown(0))
            {
                if (currentEditingTool == EditingTool.CloneStampTool)
                {
                    // The forest biome paints tile 2 of the current biome; other biomes paint the
                    // generator's test tile.
                    TileBase t = (SceneBiomeInfo.getInstance.get == SceneBiome.Forest) ? WorldBuilder.getInstance.currentBiome.getTile(2) : DungeonMapGenerator.getInstance.getTestTile;

                    // When no tile is available the click changes nothing.
                    if (t)
                    {
                        tilemap.SetTile(coordinate, t);

                        prevTile = t;
                    }
                }
                else if (currentEditingTool == EditingTool.EraserTool)
                {
                    tilemap.SetTile(coordinate, null);

                    prevTile = null;
                }
            }
        }
    }

    /// <summary>
    /// On left click, erases whatever the Raycaster last hit, or stamps a copy of the ghost, unless
    /// the pointer is over the UI.
    /// </summary>
    void PropsEditing()
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            if (currentEditingTool == EditingTool.EraserTool)
            {
                // A click with no hit, or over UI, leaves everything alone.
                if (!lastRend || EventSystem.current.IsPointerOverGameObject())
                    return;

                var obj = lastRend.gameObject;
                var prop = obj.GetComponent<Prop>();

                // Pooled props go back to their pool; anything else is destroyed outright.
                if (prop && prop.pool != null)
                    prop.pool.DeleteObject(obj);
                else
                    Destroy(obj);
            }
            else if (currentEditingTool == EditingTool.CloneStampTool)
            {
                bool onUI = EventSystem.current.IsPointerOverGameObject();

                if (onUI)
                {
                    tilemap.SetTile(previousTileCoordinate, prevTile);
                    return;
                }

                // Without a ghost, a click stamps nothing.
                if (tempPlacer)
                {
                    // The copy takes the ghost's position, which already includes the offset. It
                    // and all its children go on the "Layer 1" layer, whichever prop layer is
                    // active.
                    GameObject t = Instantiate(toBePlaced.obj, transform);
                    t.transform.position = tempPlacer.transform.position;
                    t.layer = LayerMask.NameToLayer("Layer 1");

                    var childrens = t.GetComponentsInChildren<Transform>();

                    for (int i = 0; i < childrens.Length; i++)
                        childrens[i].gameObject.layer = LayerMask.NameToLayer("Layer 1");

                    if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
                    {
                        // These ground-cover tags get sorting order 1, below the lowest value of 3
                        // that the row formula gives other props.
                        bool overrideRend = t.tag == "flower" || t.tag == "grass" || t.tag == "mashroom" || t.tag == "rock" || t.tag == "lilies";

                        t.GetComponent<SpriteRenderer>().sortingOrder = overrideRend 
                            ? 1 
                            : (WorldBuilder.getInstance.currentBiome.maxY - Mathf.FloorToInt(tempPlacer.transform.position.y / 0.16f) + 1 < 3 ? 3 : WorldBuilder.getInstance.currentBiome.maxY - Mathf.FloorToInt(tempPlacer.transform.position.y / 0.16f) + 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Switching away from the stamp tool removes the ghost; switching to it on a prop layer creates
    /// one if missing.
    /// </summary>
    public void SetEditingTool(EditingTool tool)
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
            return;

        currentEditingTool = tool;

        // Any other tool drops the ghost. Returning to the stamp on a prop layer builds one, from
        // the picked palette entry first and otherwise at random.
        if (tool != EditingTool.CloneStampTool && tempPlacer)
            Destroy(tempPlacer);
        else if (tool == EditingTool.CloneStampTool && !tempPlacer && currentLayer != LayerEditing.Tile && currentLayer != LayerEditing.None)
        {
            // if having seed random generation
            if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
            {
                // random selection from pipeline
                var data = EditingUI.getInstance.getSelectedItemIJ;

                if (data.Item1 >= 0 && data.Item2 >= 0)
                {
                    var pick = PipelineRequester.getInstance.getSelectedObject(data.Item1, data.Item2);

                    if(pick != null)
                    {
                        Destroy(tempPlacer);

                        toBePlaced = pick;
                        tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                        tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                    }
                }
                else
                {
                    toBePlaced = PipelineRequester.getInstance.getRandomObject;

                    tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                    tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                }
            }
            else
            {
                // else just pick random from set prefabs
                toBePlaced = new ObjPoolData.ObjectToPool()
                {
                    obj = dungeonPrefabs[UnityEngine.Random.Range(0, dungeonPrefabs.Length)],
                    offset = default
                };

                tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
            }
        }
    }

    /// <summary>
    /// Replaces the ghost with the chosen pool object. This happens only with the stamp tool in the
    /// forest biome, and only when the pool returns an object.
    /// </summary>
    public void SelectObject(int poolIndex, int objectIndex)
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
            return;

        if (currentEditingTool != EditingTool.CloneStampTool)
            return;

        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
        {
            var pick = PipelineRequester.getInstance.getSelectedObject(poolIndex, objectIndex);

            if (pick != null)
            {
                // SetEditingLayer runs first and may itself make a ghost when none exists. The
                // lines after it destroy whichever ghost is current and make the chosen one.
                SetEditingLayer(LayerEditing.Layer1);

                Destroy(tempPlacer);

                toBePlaced = pick;
                tempPlacer = Instantiate(toBePlaced.obj, placerParent);
                tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
            }
        }
    }
}
