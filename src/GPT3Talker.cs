/*
 * Sends the prompt as a JSON POST to the completions path under the base address, with the key as
 * a bearer token, and passes the first choice's text to onResponse. Any exception in the request,
 * including one thrown by the callback, is logged and not rethrown.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Asks an OpenAI-style completions endpoint; the base address comes from OPENAI_BASE_URL.
/// </summary>
public class GPT3Talker : ITalker
{
    /// <summary>
    /// One client is shared by every instance and is never disposed here.
    /// </summary>
    static readonly HttpClient http = new HttpClient();

    readonly string apiKey;
    readonly string model;
    readonly string baseUrl;

    public GPT3Talker(string apiKey, string model)
    {
        this.apiKey = apiKey;
        this.model = model;
        baseUrl = Environment.GetEnvironmentVariable("OPENAI_BASE_URL") ?? "https://api.openai.com/v1";
    }

    /// <summary>
    /// Hands choices[0].text to the callback on the frame loop's thread; a failure is logged.
    /// </summary>
    public async void Ask(string text, Action<string> onResponse)
    {
        try
        {
            // TrimEnd keeps a base ending in a slash, such as .../v1/, from giving a double slash
            // before completions.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, baseUrl.TrimEnd('/') + "/completions")
            {
                Content = new StringContent(new JObject { ["model"] = model, ["prompt"] = text, ["max_tokens"] = 256 }.ToString(), Encoding.UTF8, "application/json")
            };
            request.Headers.Add("Authorization", "Bearer " + apiKey);

            HttpResponseMessage response = await http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            JObject answer = JObject.Parse(await response.Content.ReadAsStringAsync());

            onResponse((string)answer["choices"][0]["text"]);
        }
        catch (Exception e)
        {
            Debug.LogError("Completion request failed: " + e.Message);
        }
    }
}
