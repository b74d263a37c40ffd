/// <summary>
/// Which map layer is being edited: none, tiles, or layers 1 to 4.
/// </summary>
public enum LayerEditing
{
    None,
    Tile,
    Layer1,
    Layer2,
    Layer3,
    Layer4
}
