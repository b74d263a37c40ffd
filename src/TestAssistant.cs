using UnityEngine;

/// <summary>
/// Scene settings for testing on one machine: clients connect to 127.0.0.1 on these ports.
/// </summary>
public class TestAssistant : MonoBehaviour
{
    public static TestAssistant getInstance;

    public bool isTest = true;
    [SerializeField] ClientType clientType = ClientType.Editor;
    public ushort port = 7777;
    public ushort gamePort = 7777;
    public bool editorIsHost = false;

    public ClientType getClientType => clientType;

    private void Awake()
    {
        getInstance = this;
    }
}
