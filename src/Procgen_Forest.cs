/*
 * Holds the forest generator's tunable settings and the Perlin grid it reads. ForestData groups
 * lake, tile-id, prop and flower settings and offers a Default preset. SetDefault copies that
 * preset into Forest and gives it a random magnification. Init then builds the noise map from
 * Size, tileset_size and that magnification. Only data goes to and from JSON, and noiseIdIsTree
 * tests a noise id against the tree id list.
 */
using UnityEngine;

[System.Serializable]
public struct ForestData
{
    //lakes
    public float lakesProbability;
    public int minPondSize; //lakesSize

    //tiles
    public int grassTileId;
    public int dirtTileId;
    public int waterTileId;

    public float tallGrassTilesAroundLake_Probability;

    //props
    public float generalProp_Probability;
    public float minTreeDistance;
    public float bushes_Probability;
    public float propsAroundTrees_Probability;

    public float rocksInsideLakes_Probability;
    public float liliesInsideLakes_Probability;

    public float rocksInsideDirt_Probability;

    public int secondLayerNoiseVariability;

    //general tile
    public float flowers_grass_Probability;
    public float flowers_Probability;


    public float treeClumbsProbability; //          grupo de árvores

    public float magnification;

    /// <summary>
    /// A static field. ForestData is a struct, so SetDefault receives a copy, and later edits to
    /// data leave Default unchanged. Its magnification of 21 is replaced in SetDefault.
    /// </summary>
    public static ForestData Default = new ForestData
    {
        lakesProbability = 0.25f,
        minPondSize = 5,

        grassTileId = 0,
        dirtTileId = 1,
        waterTileId = 2,

        tallGrassTilesAroundLake_Probability = 0.5f,

        generalProp_Probability = 0.2f,
        minTreeDistance = 3,
        bushes_Probability = 0.05f,
        propsAroundTrees_Probability = 0.2f,


        rocksInsideLakes_Probability = 0.1f,
        liliesInsideLakes_Probability = 0.4f,

        rocksInsideDirt_Probability = 0.2f,

        flowers_grass_Probability = 0.05f,
        flowers_Probability = 0.6f,

        secondLayerNoiseVariability = 4,

        treeClumbsProbability = 0.2f,

        magnification = 21f
    };
}

[System.Serializable]
public class Forest : Procgen
{
    [SerializeField] float magnificationMin = 16f;
    [SerializeField] float magnificationMax = 21f;
    [SerializeField] private int[] trees_noise_ids = new[] {1,5,7,9,11};
    [SerializeField] private int tileset_size;
    public int tilesetSize => tileset_size;
    
    public ForestData data;
    public Perlin noiseMap { get; private set; }

    public void SetDefault() {
        data = ForestData.Default;
        // Unity's float Random.Range includes both ends, so with the field defaults any value from
        // 16 to 21 is possible. Call this before Init so the grid uses the new value.
        data.magnification = Random.Range(magnificationMin, magnificationMax);
    }

    public override void Init(int startX, int startY) {
        // Builds a new grid on each call. Perlin divides coordinates by this magnification, and
        // data left at its zero default gives 0.
        noiseMap = new Perlin(Size, tileset_size, data.magnification, startX, startY);
    }

    /// <summary>
    /// Linear scan. With the default array, ids 1, 5, 7, 9 and 11 count as trees and 0 does not.
    /// </summary>
    public bool noiseIdIsTree(int id) {
        for (int i = 0; i < trees_noise_ids.Length; i++) {
            if (trees_noise_ids[i] == id) return true;
        }

        return false;
    }

    public override string Export() {
        // Only data is written. Tile set size, tree ids and the noise map are not part of the
        // JSON.
        return JsonUtility.ToJson(data);
    }

    public override void Import(string json) {
        data = JsonUtility.FromJson<ForestData>(json);
    }
}
