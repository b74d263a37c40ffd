using UnityEngine;

/// <summary>
/// Builds the scene's world: generates the forest biome, or lays a map sent by the game server.
/// </summary>
public class WorldBuilder : MonoBehaviour
{
    public static WorldBuilder getInstance;

    [SerializeField] TilePlacement forest;

    public IBiome currentBiome { get; private set; }

    bool itemsListed;

    private void Awake()
    {
        getInstance = this;
    }

    private void Start()
    {
        // Where a GameManager runs, it decides when the world is built.
        if (forest && !FindObjectOfType<GameManager>())
            generateForest();
    }

    public void generateForest()
    {
        forest.Generate();
        currentBiome = forest;

        ProcgenEditor procgenEditor = FindObjectOfType<ProcgenEditor>();
        if (procgenEditor)
            procgenEditor.Init(forest);

        EditingUI editingUI = FindObjectOfType<EditingUI>();
        if (editingUI && !itemsListed)
        {
            itemsListed = true;
            editingUI.InitEditItemObjects();
        }
    }

    public void LoadBiomeData(string json)
    {
        forest.LoadMapJSON(json);
        currentBiome = forest;
    }
}
