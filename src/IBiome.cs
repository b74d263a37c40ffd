using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// A generated world the editor and the players work in.
/// </summary>
public interface IBiome
{
    Tilemap baseMap { get; }
    int maxY { get; }
    int getMaxY();
    TileBase getTile(int id);
    Vector3 getRandomPosition();
    string GetMapJSON();
}
