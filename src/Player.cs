/*
 * Networked player that, on clients, spawns a pet that follows it and shows its display name, then
 * reads the selected avatar from PlayFab user data and sends it to the server, whose SyncVar
 * change makes clients reapply avatars. Init or RpcInit must store the PlayFab id before the
 * lookup runs, since the request uses it.
 */
using Mirror;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;

public class Player : NetworkBehaviour
{
    [SerializeField] private PlayerController controller;
    [SerializeField] private SpriteChanger spriteChanger;
    [SerializeField] private TMP_Text usernameText;
    [SerializeField] GameObject petPrefab;

    private string playfabId;

    [SyncVar]
    public string displayName;

    [SyncVar(hook = nameof(OnAvatarIdChanged))]
    public string avatarId;

    GameObject petObj;


    private void Start()
    {
        // A pet is made only where a client runs, and it is not a child of the player, so
        // OnDestroy has to remove it.
        if (isClient)
        {
            petObj = Instantiate(petPrefab, transform.position, Quaternion.identity);

            Animal animScript = petObj.GetComponent<Animal>();
            animScript.SetTarget(transform);
        }
        if (!string.IsNullOrEmpty(displayName))
            usernameText.text = displayName;
    }

    private void OnAvatarIdChanged(string oldAvatarId, string newAvatarId)
    {
        // Refreshes every player, each from its own avatarId, not only the one whose value
        // changed.
        Player[] allPlayers = FindObjectsOfType<Player>();
        foreach (Player player in allPlayers)
        {
            player.spriteChanger.setAvatar(player.avatarId);
        }
    }

    public void Init(string playfabId, string displayName)
    {
        this.playfabId = playfabId;
        this.displayName = displayName;


        Debug.Log("Inited host: " + displayName);

        GetSelectedAvatarId();
    }

    /// <summary>
    /// Mirror runs this on the server; assigning the SyncVar there replicates it and fires
    /// OnAvatarIdChanged on clients.
    /// </summary>
    [Command]
    private void CmdChangeAvatarId(string newId)
    {
        avatarId = newId;
    }

    [ClientRpc]
    public void RpcInit(string playfabId, string displayName)
    {
        this.playfabId = playfabId;
        this.displayName = displayName;

        usernameText.text = displayName;

        Debug.Log("Inited client: " + displayName);

        GetSelectedAvatarId();
    }

    private void GetSelectedAvatarId()
    {
        PlayFabClientAPI.GetUserData(new GetUserDataRequest { PlayFabId = playfabId }, result =>
        {
            // A missing SelectedAvatar key leaves avatarId unchanged and only logs.
            if (result.Data != null && result.Data.ContainsKey("SelectedAvatar"))
            {
                string avatarId = result.Data["SelectedAvatar"].Value;
                CmdChangeAvatarId(avatarId);
            }
            else
            {
                Debug.Log("Avatar data not complete");
            }
        }, error => {
            Debug.Log(error);
        });
    }

    private void OnDestroy()
    {
        if(petObj)
            Destroy(petObj);
    }

    [System.Serializable]
    public class AvatarData
    {
        public string id;
        public string data;

        public AvatarData(string id, string data)
        {
            this.id = id;
            this.data = data;
        }
    }
}
