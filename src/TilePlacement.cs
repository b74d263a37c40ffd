/*
 * Generate rebuilds the map from the forest's noise grid: it clears the records and resets the
 * pools, turns noise ids into dirt, grass or water ids, lays the tiles, then places trees before
 * all other props. Place and Put record each object in props by kind and cell, and in placed by
 * object. GetMapJSON writes the size, the flattened ids and the props, and LoadMapJSON reverses
 * that, placing each prop again by its kind.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// The forest biome: lays tiles and pooled props on its base map from its Forest's noise grid,
/// and writes and reads the laid map as JSON.
/// </summary>
public class TilePlacement : MonoBehaviour, IBiome
{
    [SerializeField] Forest forest = new Forest();
    [SerializeField] Tilemap tilemap;
    [SerializeField] List<TileObj> tiles = new List<TileObj>();

    /// <summary>
    /// Indexed [x, y], unlike the noise grid; it stays empty until Generate or LoadMapJSON fills
    /// it.
    /// </summary>
    int[,] tileIds = new int[0, 0];
    List<PlacedProp> props = new List<PlacedProp>();
    HashSet<GameObject> placed = new HashSet<GameObject>();

    [System.Serializable]
    public class PlacedProp
    {
        public string kind;
        public int x, y;
    }

    [System.Serializable]
    public class MapData
    {
        public int size;
        public int[] tiles;
        public List<PlacedProp> props;
    }

    public Forest getForest => forest;
    public Tilemap baseMap => tilemap;
    public int maxY => forest.Size;
    public int getMaxY() => maxY;
    /// <summary>
    /// Returns null for an id not in the list, so that cell's tile is cleared when laid.
    /// </summary>
    public TileBase getTile(int id) => tiles.Find(t => t.id == id)?.tile;

    private void Awake()
    {
        forest.SetDefault();
    }

    public void Generate()
    {
        forest.Init(0, 0);
        // The grid is indexed [y][x]. A cell whose noise id is tilesetSize - 1 becomes dirt, for
        // example id 3 when tilesetSize is 4, and every other cell becomes grass.
        List<List<int>> grid = forest.noiseMap.getGrid();
        ForestData d = forest.data;
        int size = forest.Size;
        tileIds = new int[size, size];
        props.Clear();
        placed.Clear();
        foreach (ObjectPool pool in PipelineRequester.getInstance.pools)
            pool.Reset();

        // Tiles: the top id is dirt, the rest grass; ponds of id 0 big enough may become water.
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                tileIds[x, y] = grid[y][x] == forest.tilesetSize - 1 ? d.dirtTileId : d.grassTileId;

        // Flood fill over 4-neighbours: each unseen cell with noise id 0 starts a pond that
        // gathers every zero cell connected to it. Cells are marked on push, so each enters the
        // stack once.
        bool[,] seen = new bool[size, size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                if (grid[y][x] != 0 || seen[x, y])
                    continue;

                List<Vector3Int> pond = new List<Vector3Int>();
                Stack<Vector3Int> open = new Stack<Vector3Int>();
                open.Push(new Vector3Int(x, y));
                seen[x, y] = true;
                while (open.Count > 0)
                {
                    Vector3Int c = open.Pop();
                    pond.Add(c);
                    foreach (Vector3Int n in new[] { new Vector3Int(c.x + 1, c.y), new Vector3Int(c.x - 1, c.y), new Vector3Int(c.x, c.y + 1), new Vector3Int(c.x, c.y - 1) })
                    {
                        if (n.x < 0 || n.y < 0 || n.x >= size || n.y >= size || seen[n.x, n.y] || grid[n.y][n.x] != 0)
                            continue;
                        seen[n.x, n.y] = true;
                        open.Push(n);
                    }
                }

                // The roll is made once per pond, so a pond turns wholly to water or stays grass.
                // With minPondSize 5, a pond of four cells never becomes water.
                if (pond.Count >= d.minPondSize && Random.value < d.lakesProbability)
                    foreach (Vector3Int c in pond)
                        tileIds[c.x, c.y] = d.waterTileId;
            }

        LayTiles();

        // Props: trees first, then at most one prop on each other cell.
        bool[,] trees = new bool[size, size];
        // A tree needs grass and a tree noise id. A tree within minTreeDistance of an earlier tree
        // in this scan stands only if the clump roll passes, so with distance 2 a tree at (5,5)
        // blocks (7,7) but not (8,5).
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                if (tileIds[x, y] == d.grassTileId && forest.noiseIdIsTree(grid[y][x]) && (!Near(trees, x, y, (int)d.minTreeDistance) || Random.value < d.treeClumbsProbability))
                {
                    trees[x, y] = true;
                    Place("tree", x, y);
                }

        bool[,] water = new bool[size, size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                water[x, y] = tileIds[x, y] == d.waterTileId;

        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                if (trees[x, y])
                    continue;

                // The branches are tried in order and each makes its own rolls, so a cell gets at
                // most one prop. Later kinds come only when every earlier roll failed.
                string kind = null;
                if (water[x, y])
                    kind = Random.value < d.rocksInsideLakes_Probability ? "rock" : (Random.value < d.liliesInsideLakes_Probability ? "lilies" : null);
                else if (tileIds[x, y] == d.dirtTileId)
                    kind = Random.value < d.rocksInsideDirt_Probability ? "rock" : null;
                else if (Near(water, x, y, 1) && Random.value < d.tallGrassTilesAroundLake_Probability)
                    kind = "grass";
                else if (Near(trees, x, y, 1) && Random.value < d.propsAroundTrees_Probability)
                    kind = "mashroom";
                else if (Random.value < d.bushes_Probability)
                    kind = "bush";
                else if (Random.value < d.generalProp_Probability)
                {
                    // An object from a random pool is put directly and recorded under its name
                    // without (Clone), so Place can find a matching prefab again on load.
                    List<ObjectPool> pools = PipelineRequester.getInstance.pools;
                    ObjectPool pool = pools[Random.Range(0, pools.Count)];
                    ObjectPool.PooledObject obj = pool.getObject();
                    // The pool's next object may already stand elsewhere; take the next free one.
                    while (placed.Contains(obj.obj))
                        obj = pool.getObject();
                    Put(obj, obj.obj.name.Replace("(Clone)", ""), x, y);
                }
                else if (Random.value < d.flowers_grass_Probability)
                    kind = Random.value < d.flowers_Probability ? "flower" : "grass";

                if (kind != null)
                    Place(kind, x, y);
            }
    }

    /// <summary>
    /// Whether a marked cell lies within the distance (in cells, either axis) of this one.
    /// </summary>
    static bool Near(bool[,] marks, int x, int y, int distance)
    {
        // Checks the square of side 2 × distance + 1 around the cell, skipping the cell itself and
        // anything off the grid; distance 0 always gives false.
        for (int j = y - distance; j <= y + distance; j++)
            for (int i = x - distance; i <= x + distance; i++)
                if ((i != x || j != y) && i >= 0 && j >= 0 && i < marks.GetLength(0) && j < marks.GetLength(1) && marks[i, j])
                    return true;
        return false;
    }

    void LayTiles()
    {
        for (int y = 0; y < tileIds.GetLength(1); y++)
            for (int x = 0; x < tileIds.GetLength(0); x++)
                tilemap.SetTile(new Vector3Int(x, y, 0), getTile(tileIds[x, y]));
    }

    /// <summary>
    /// Places an object of that kind from the first pool that has a prefab named for it.
    /// </summary>
    void Place(string kind, int x, int y)
    {
        // The kind matches any object name containing it, and pools are searched in list order.
        // When none matches, nothing is placed or recorded.
        ObjectPool pool = PipelineRequester.getInstance.pools.FirstOrDefault(p => p.getObjects.Any(o => o.obj.name.Contains(kind)));
        if (pool != null)
            Put(pool.getObjectOfType(kind), kind, x, y);
    }

    void Put(ObjectPool.PooledObject obj, string kind, int x, int y)
    {
        obj.obj.SetActive(true);
        Vector3 position = tilemap.CellToWorld(new Vector3Int(x, y, 0)) + new Vector3(obj.offset.x, obj.offset.y, 0);
        obj.obj.transform.position = position;

        // Ground cover stays under other props; the rest is drawn by row, as the editor does.
        string t = obj.obj.tag;
        bool overrideRend = t == "flower" || t == "grass" || t == "mashroom" || t == "rock" || t == "lilies";
        SpriteRenderer rend = obj.rend ? obj.rend : obj.obj.GetComponentInChildren<SpriteRenderer>();
        // With maxY 50, a prop at y 1.7 gets 50 - 10 + 1 = 41, so higher rows draw behind lower
        // ones. The floor of 3 keeps them above ground cover, which is at 1.
        rend.sortingOrder = overrideRend ? 1 : System.Math.Max(3, maxY - Mathf.FloorToInt(position.y / 0.16f) + 1);

        // Only the kind and cell are kept, which is all LoadMapJSON needs to place the prop again.
        props.Add(new PlacedProp { kind = kind, x = x, y = y });
        placed.Add(obj.obj);
    }

    /// <summary>
    /// The world position of a random cell that is not water.
    /// </summary>
    public Vector3 getRandomPosition()
    {
        List<Vector3Int> land = new List<Vector3Int>();
        for (int y = 0; y < tileIds.GetLength(1); y++)
            for (int x = 0; x < tileIds.GetLength(0); x++)
                if (tileIds[x, y] != forest.data.waterTileId)
                    land.Add(new Vector3Int(x, y, 0));

        return tilemap.CellToWorld(land[Random.Range(0, land.Count)]);
    }

    public string GetMapJSON()
    {
        int size = tileIds.GetLength(0);
        // Cast enumerates the 2D array with y varying fastest, so entry i is tileIds[i / size, i %
        // size]; with size 4, entry 6 is cell (1, 2). The size comes from the first dimension
        // alone, since the map is square.
        return JsonUtility.ToJson(new MapData { size = size, tiles = tileIds.Cast<int>().ToArray(), props = props });
    }

    /// <summary>
    /// Lays a map written by GetMapJSON: the same tiles, and the same kinds of props at the same cells.
    /// </summary>
    public void LoadMapJSON(string json)
    {
        MapData map = JsonUtility.FromJson<MapData>(json);
        tileIds = new int[map.size, map.size];
        for (int i = 0; i < map.tiles.Length; i++)
            tileIds[i / map.size, i % map.size] = map.tiles[i];

        LayTiles();
        // The record list starts empty and fills again through Place and Put as each saved kind is
        // laid.
        props = new List<PlacedProp>();
        foreach (PlacedProp p in map.props)
            Place(p.kind, p.x, p.y);
    }
}
