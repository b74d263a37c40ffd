using UnityEngine;
using UnityEngine.Tilemaps;

namespace DungeonProcGen
{
    /// <summary>
    /// Holds the dungeon's tilemap and the tile the editor paints with.
    /// </summary>
    public class DungeonMapGenerator : MonoBehaviour
    {
        public static DungeonMapGenerator getInstance;

        [SerializeField] Tilemap tilemap;
        [SerializeField] TileBase testTile;

        public Tilemap getTilemap => tilemap;
        public TileBase getTestTile => testTile;

        private void Awake()
        {
            getInstance = this;
        }
    }
}
