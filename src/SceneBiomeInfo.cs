using UnityEngine;

/// <summary>
/// Tells the editor which biome this scene holds.
/// </summary>
public class SceneBiomeInfo : MonoBehaviour
{
    public static SceneBiomeInfo getInstance;

    [SerializeField] SceneBiome biome;

    public SceneBiome get => biome;

    private void Awake()
    {
        getInstance = this;
    }
}
