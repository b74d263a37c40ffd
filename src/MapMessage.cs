using Mirror;

/// <summary>
/// The game server's map, as zipped JSON.
/// </summary>
public struct MapMessage : NetworkMessage
{
    public byte[] mapArr;
}
