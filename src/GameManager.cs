/*
 * Runs a Mirror network manager that decides at startup whether the process is a headless server
 * or a client. It takes the port and URL from test settings and then from the argument reader, and
 * starts the matching side. The server registers handlers for character creation, chat and voice
 * relay, and tells the PlayFab agent it is ready for players. On the scene named EmptyWorld, it
 * also waits for the world builder to generate a forest. A connecting client fetches its PlayFab
 * account and sends a character-creation message. On the world server it then receives the zipped
 * map JSON, which only a pure client loads. Stopping either side removes the handlers that its
 * start registered.
 */
using System.Collections;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.MultiplayerAgent.Model;
using UnityEngine;
using Mirror;
using Mirror.SimpleWeb;
using FrostweepGames.VoicePro.NetworkProviders.Mirror;
using UnityEngine.SceneManagement;
using System.Collections.Generic;


public class GameManager : NetworkManager
{
    /// <summary>
    /// Awake sets this to the last GameManager that woke, and other code reaches the manager
    /// through it.
    /// </summary>
    public static GameManager getInstance;
    
    /// <summary>
    /// This is the default port. Start may replace it from the test assistant and then from the
    /// argument reader, and the reader wins because it runs second.
    /// </summary>
    ushort port = 8080;
    string local_server_url = "ws://127.0.0.1";
    string server_url = "wss://multiplayer.game-world.example/";
    /// <summary>
    /// Only test runs set this. When it is true, clients dial local_server_url instead of
    /// server_url.
    /// </summary>
    bool testLocal = false;
    bool testAsHost = false;
    // The game server's account is read from its environment, so no build carries it.
    private string serverUsername = System.Environment.GetEnvironmentVariable("GAME_SERVER_USERNAME");
    private string serverPassword = System.Environment.GetEnvironmentVariable("GAME_SERVER_PASSWORD");

    [SerializeField] GameObject prefab;
    [SerializeField] Transform[] spawnPositions;
    [SerializeField] SimpleWebTransport wbTransport;

    [SerializeField] ChatManager chatManager;


    void Awake() => getInstance = this;


    /// <summary>
    /// This is true only while the active scene is named EmptyWorld. That scene spawns players on
    /// the generated biome and sends them the map.
    /// </summary>
    public bool isGameServer => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "EmptyWorld";
    public override void Start()
    {
        // Test settings are applied first so that the argument reader below can still override the
        // port.
        if(TestAssistant.getInstance && TestAssistant.getInstance.isTest)
        {
            var type = TestAssistant.getInstance.getClientType;
            if(type != ClientType.WebGL)
            {
                // Non-WebGL test clients connect over plain ws rather than wss.
                wbTransport.clientUseWss = false;
            }
            wbTransport.port = TestAssistant.getInstance.port;
            // In test runs, the EmptyWorld scene listens on the test game port and every other
            // scene on the ordinary test port.
            port = (isGameServer) ? TestAssistant.getInstance.gamePort : TestAssistant.getInstance.port;
            testLocal = true;
            if(type == ClientType.Editor && TestAssistant.getInstance.editorIsHost)
                testAsHost = true;
        }

        
        if(ArgumentReader.getInstance)
        {
            port = ArgumentReader.getInstance.port;
        }
            

        Debug.Log("starting game server: " + isGameServer + " on port: " + port);
        // The URL is built after all port overrides so that it carries the final port.
        local_server_url += ":" + port + "/";
        

        // A Null graphics device means no rendering, so the run is treated as a server; any build
        // that renders becomes a client.
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
            // Start server
            if(isGameServer)
            {
                var request = new LoginWithPlayFabRequest { Username = serverUsername, Password = serverPassword};
                // The world server logs into PlayFab under its own account. Both callbacks do
                // nothing.
                PlayFabClientAPI.LoginWithPlayFab(request, result => {}, error => {});
            }           

            
            // Start server locally in batch mode
            Debug.Log("launching server");

            // The callback is subscribed before StartServer. ReadyForPlayers tells the agent half
            // a second later that players may join.
            PlayFabMultiplayerAgentAPI.OnServerActiveCallback += OnServerActive;
            StartCoroutine(ReadyForPlayers());
            StartServer();
            
        }
        else
        {
            Debug.Log("making client");
            StartClient(new System.Uri((testLocal) ? local_server_url : server_url));
        }
        
    }


    #region Server

    

    public override void OnStartServer()
    {
        base.OnStartServer();

        // The true argument makes Mirror accept these messages only from authenticated
        // connections.
        NetworkServer.RegisterHandler<CreateCharacterMessage>(OnCreateCharacter, true);
        if (chatManager) NetworkServer.RegisterHandler<ChatMessage>(chatManager.OnSendMessage, true);
        NetworkServer.RegisterHandler<TransportVoiceMessage>(NetworkEventReceivedHandler, true);

        if(isGameServer)
        {
            // WorldBuilder may not exist yet when the server starts, so forest generation waits
            // inside a coroutine.
            StartCoroutine(buildServer());
        }
    }

    IEnumerator buildServer()
    {
        // This polls once per frame until WorldBuilder has an instance.
        while(!WorldBuilder.getInstance)
        {
            yield return null;
        }
        WorldBuilder.getInstance.generateForest();
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        // Each handler registered in OnStartServer is removed here. Chat is removed only when
        // chatManager is set, matching how it was registered.
        NetworkServer.UnregisterHandler<CreateCharacterMessage>();
        if (chatManager) NetworkServer.UnregisterHandler<ChatMessage>();
        NetworkServer.UnregisterHandler<TransportVoiceMessage>();
    }

    

    public override void OnStopClient()
    {
        base.OnStopClient();
        // This removes the two handlers that OnClientConnect registers.
        NetworkClient.UnregisterHandler<ChatMessage>();
        NetworkClient.UnregisterHandler<MapMessage>();
    }
    

    /// <summary>
    /// Each voice packet is relayed unchanged to every ready client, including the one that sent
    /// it.
    /// </summary>
    void NetworkEventReceivedHandler(NetworkConnection connection, TransportVoiceMessage message)
    {    
        // Send a message to all CLIENTS that are ready. Sends to host client too!
        NetworkServer.SendToReady(message);
    }

    void OnServerActive()
    {
        Debug.Log("Server Started From Agent Activation");
    }

    IEnumerator ReadyForPlayers()
    {
        // StartServer is called right after this coroutine begins, so it has already run when,
        // half a second later, the agent is told players may join.
        yield return new WaitForSeconds(0.5f);
        Debug.Log("Reading for players");
        PlayFabMultiplayerAgentAPI.ReadyForPlayers();
    }



    #endregion

    #region Client

    public override void OnClientConnect()
    {
        base.OnClientConnect();

        if(chatManager)
            NetworkClient.RegisterHandler<ChatMessage>(chatManager.OnReceiveMessage, true);

        NetworkClient.RegisterHandler<MapMessage>(OnMapArr, true);

        // The character message is sent only after the account lookup returns, so a failed lookup
        // leaves the client without a character.
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), result =>
        {
            // The inventory starts as five slots, all zero.
            CreateCharacterMessage msg = new CreateCharacterMessage
            {
                playfabId = result.AccountInfo.PlayFabId,
                username = result.AccountInfo.Username,
                inventory = new int[5],
            };

            // Tell the server to create a character for this connection
            Debug.Log("Sending spawn packet msg");
            NetworkClient.Send(msg);
        }, error => 
        {
            Debug.LogError(error.GenerateErrorReport());
        }, null, null);


        
    }

    void OnCreateCharacter(NetworkConnectionToClient conn, CreateCharacterMessage msg)
    {
        Debug.Log("OnCharacterCreate");
        // On the world server the spawn point is a random spot in the current biome. Elsewhere it
        // is a random entry of spawnPositions, which must not be empty.
        GameObject gameObject = Instantiate(prefab, (isGameServer) ? WorldBuilder.getInstance.currentBiome.getRandomPosition() : spawnPositions[Random.Range(0, spawnPositions.Length)].position, Quaternion.identity);
        

        // Apply data from the message however appropriate for your game
        // Typically Player would be a component you write with syncvars or properties
        NetworkServer.AddPlayerForConnection(conn, gameObject);

        // The object is already added for this connection, so the RpcInit call below reaches
        // clients after Init sets the server copy.
        Player player = gameObject.GetComponent<Player>();
        Debug.Log("player: " + player);
        player.Init(msg.playfabId, msg.username);
        Debug.Log("spawned player: " + player);
        player.RpcInit(msg.playfabId, msg.username);
        PlayerController pl = gameObject.GetComponent<PlayerController>();
        if(chatManager && pl)
            chatManager.playerController = pl;

        if(isGameServer)
        {
            // Send client version of map: sending wrapped so can implement compression and such
            string map = WorldBuilder.getInstance.currentBiome.GetMapJSON();
            // The map JSON is compressed with Utils.Zip here, and OnMapArr reverses it with
            // Utils.Unzip.
            byte[] mapArr = Utils.Zip(map);
            conn.Send(new MapMessage
            {
                mapArr = mapArr
            });
        }
    }

    void OnMapArr(MapMessage msg)
    {
        Debug.Log("OnMapArr: " + msg.mapArr.Length);
        string map = Utils.Unzip(msg.mapArr);
        Debug.Log(map);
        Debug.Log("IsGameServer: " + isGameServer + " scene name: " + SceneManager.GetActiveScene().name);
        if(isGameServer)
        {
            Debug.Log("NetworkClient: " + NetworkClient.active + " - NetworkServer: " + NetworkServer.active);
            // Make sure its a client and not a server host
            if(NetworkClient.active && !NetworkServer.active)
            {
                Debug.Log("spawning mapppppppp:");
                WorldBuilder.getInstance.LoadBiomeData(map);
            }
        }
    }

    #endregion
    public void DestroyClient()
    {
        Debug.Log("Destroy client");
        // This stops the client and, when the process also runs the server as host, stops the
        // server too.
        StopClient();
        if(NetworkServer.active)
            StopServer();
    }

}
