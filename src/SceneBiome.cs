/// <summary>
/// Biome kind a scene holds, read by the editor through SceneBiomeInfo.
/// </summary>
public enum SceneBiome
{
    Forest,
    Dungeon
}
