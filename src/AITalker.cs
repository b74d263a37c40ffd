/*
 * Sends text to an ITalker built in Start from the OPENAI_API_KEY environment variable and a model
 * name, and writes each reply into the optional output field.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class AITalker : MonoBehaviour
{
    private ITalker talker;
    
    [SerializeField] private TMP_Text output;
    
    
    void Start()
    {
        talker = new GPT3Talker(System.Environment.GetEnvironmentVariable("OPENAI_API_KEY"), "text-davinci-003");
    }

    private void onResponse(string response) {
        if (output) output.text = response;
    }

    public void Ask(string text) {
        if (talker != null) talker.Ask(text, onResponse);
    }
}
