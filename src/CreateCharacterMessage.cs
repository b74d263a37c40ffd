using Mirror;

/// <summary>
/// Sent by a client once connected, asking the server to create its character.
/// </summary>
public struct CreateCharacterMessage : NetworkMessage
{
    public string playfabId;
    public string username;
    public int[] inventory;
}
