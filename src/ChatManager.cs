/*
 * Runs a Mirror text chat. The client sends a ChatMessage holding only the text, the server
 * handler adds the sender's display name and relays it to all clients, and the receive handler
 * appends it to the log. Enabling and disabling swap the panel and the open button, and the
 * input's focus turns the linked PlayerController off and on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Mirror;


public struct ChatMessage : NetworkMessage
{
    public string message;
    public string userName;
}

public class ChatManager : MonoBehaviour
{
    [SerializeField] private GameObject chatPanel = null;
    [SerializeField] private TMP_Text chatText = null;
    [SerializeField] private TMP_InputField chatInput = null;
    [SerializeField] private GameObject chatButton = null;
    [HideInInspector] public bool isEnabled = false;
    [HideInInspector] public PlayerController playerController;

    private void Awake()
    {
        chatPanel.SetActive(isEnabled);
    }

    public void OnEnableChat()
    {
        isEnabled = true;
        chatPanel.SetActive(true);
        chatButton.SetActive(false);
    }
    
    public void OnDisableChat()
    {
        isEnabled = false;
        chatPanel.SetActive(false);
        chatButton.SetActive(true);
    }

    public void OnSelectInput() {
        if (playerController) playerController.isEnabled = false;
    }
    
    public void OnDeselectInput() {
        if (playerController) playerController.isEnabled = true;
    }

    public void OnClickSubmit() {
        if (!string.IsNullOrWhiteSpace(chatInput.text)) SendMsg(chatInput.text);
    }
    

    public void OnSubmit(string message)
    {
        // Sends only when Return went down this frame, so a submit raised any other way sends
        // nothing.
        if (string.IsNullOrWhiteSpace(message) || !Input.GetKeyDown(KeyCode.Return)) {
            return;
        }

        SendMsg(message);
    }

    private void SendMsg(string message) {
        NetworkClient.Send(new ChatMessage
        {
            message = message
        });

        chatInput.text = string.Empty;
    }

    /// <summary>
    /// Runs on the server. Any userName a client put in the message is overwritten from the
    /// sender's Player component, so conn.identity must already be spawned.
    /// </summary>
    public void OnSendMessage(NetworkConnectionToClient conn, ChatMessage msg)
    {
        msg.userName = conn.identity.GetComponent<Player>().displayName;
        
        NetworkServer.SendToAll(msg);
    }

    public void OnReceiveMessage(ChatMessage chatMessage)
    {
        // Every line starts with a newline, so the log opens with an empty line, then shows
        // "[userName]: message".
        chatText.text += "\n" + "[" + chatMessage.userName + "]: " + chatMessage.message;
    }
}
