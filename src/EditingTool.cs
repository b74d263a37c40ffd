/// <summary>
/// Editor tools a user can pick, by name; values count from 0.
/// </summary>
public enum EditingTool
{
    SelectTool,
    EraserTool,
    Hand,
    AreaSelect,
    CloneStampTool,
    MaskSelect
}
