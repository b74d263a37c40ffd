/*
 * Builds a size-by-size grid of tile ids. Each cell samples Unity Perlin noise at offset
 * coordinates divided by magnification and maps the sample to a whole number from 0 to
 * tileset_size - 1. The constructor fills the grid once. getGrid returns it, and ToString prints
 * it row by row.
 */
using UnityEngine;
using System.Collections.Generic;

public class Perlin {

    private int size;
    private int tileset_size;
    private float magnification;

    private List<List<int>> noise_grid = new List<List<int>>();
    private int x_offset = 0;
    private int y_offset = 0;

    public Perlin(int size, int tileset_size, float magnification = 7f, int startX = 0, int startY = 0) {
        x_offset = startX;
        y_offset = startY;
        this.size = size;
        this.tileset_size = tileset_size;
        this.magnification = magnification;
        GenerateMap();
    }

    void GenerateMap(){
        for (int y = 0; y < size; y++)
        {
            noise_grid.Add(new List<int>());
            for (int x = 0; x < size; x++)
            {
                int id = GetIdUsingPerlin(y, x);
                noise_grid[y].Add(id);
            }
        }
    }

    int GetIdUsingPerlin(int x, int y)
    {
        float rawPerlin = Mathf.PerlinNoise((x + x_offset) / magnification, (y + y_offset) / magnification);
        float clampPerlin = Mathf.Clamp01(rawPerlin);
        float scaledPerlin = clampPerlin * tileset_size;
        // Clamp01 can yield exactly 1, which would scale to tileset_size, one past the last id.
        // With tileset_size 12, a sample of 0.5 gives 6 and 1.0 gives 11.
        if (scaledPerlin == tileset_size) scaledPerlin = tileset_size - 1;
        return Mathf.FloorToInt(scaledPerlin);
    }

    /// <summary>
    /// Returns the internal list itself, so a caller's edits change this grid.
    /// </summary>
    public List<List<int>> getGrid() {
        return noise_grid;
    }

    public override string ToString() {
        string ret = "";
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                ret += noise_grid[i][j].ToString() + " ";
            }
            ret += "\n";
        }
        return ret;
    }
}
