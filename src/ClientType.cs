/// <summary>
/// The kind of build a test client runs as.
/// </summary>
public enum ClientType
{
    Editor,
    Standalone,
    WebGL
}
