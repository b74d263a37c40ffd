/*
 * Builds one object pool per serialized pool entry when the component wakes, in the same order, so
 * a pool index is also an index into that data. The editor reads the pools through flat pool and
 * object indices. LoadImage sends parallel arrays of sprite names, input images and sizes to the
 * pipeline server as JSON, turns the base64 PNGs it gets back into named textures, and passes them
 * to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Holds the scene's object pools and asks the AI image pipeline for their textures.
/// </summary>
public class PipelineRequester : MonoBehaviour
{
    public static PipelineRequester getInstance;

    /// <summary>
    /// The prompt chosen in the world creator.
    /// </summary>
    public static string promptText;

    public delegate void LoadImageCallback(TextureObject[] textures);

    public bool stepByStep;
    public PipelineInfoData pipelineInfoData;
    [SerializeField] string serverUrl = "http://127.0.0.1:5005/pipeline";
    [SerializeField] ObjPoolData[] objPoolDatas;

    public List<ObjectPool> pools { get; private set; } = new List<ObjectPool>();

    static readonly HttpClient http = new HttpClient();

    public string getPromptText => promptText;

    public IBiome currentBiome => WorldBuilder.getInstance ? WorldBuilder.getInstance.currentBiome : null;

    /// <summary>
    /// Built anew on each read, one entry per pooled object, pools first: pools of 1 and 6 objects
    /// give (0,0), then (1,0) to (1,5); the sprite is null when no SpriteRenderer is found.
    /// </summary>
    public List<EditObjectData> getAllObjects
    {
        get
        {
            List<EditObjectData> all = new List<EditObjectData>();
            for (int i = 0; i < pools.Count; i++)
                for (int j = 0; j < pools[i].getObjects.Length; j++)
                    all.Add(new EditObjectData { poolIndex = i, objectIndex = j, sprite = pools[i].getObjects[j].obj.GetComponentInChildren<SpriteRenderer>()?.sprite });
            return all;
        }
    }

    /// <summary>
    /// Picks a pool uniformly, since the integer Range excludes its upper bound, then asks that
    /// pool for a random object.
    /// </summary>
    public ObjPoolData.ObjectToPool getRandomObject => pools[UnityEngine.Random.Range(0, pools.Count)].getRandomObject;

    /// <summary>
    /// Out-of-range indices give null rather than throwing.
    /// </summary>
    public ObjPoolData.ObjectToPool getSelectedObject(int i, int j)
    {
        if (i < 0 || i >= pools.Count || j < 0 || j >= pools[i].getObjects.Length)
            return null;
        return pools[i].getObjects[j];
    }

    private void Awake()
    {
        getInstance = this;

        foreach (ObjPoolData data in objPoolDatas)
        {
            ObjectPool pool = new ObjectPool();
            pools.Add(pool);
            pool.init(data);
        }
    }

    /// <summary>
    /// Posts the requested images to the pipeline server and hands the textures back on the frame
    /// loop's thread; on failure it logs an error and does not call back.
    /// </summary>
    public async void LoadImage(string[] spriteNames, string[] inputImages, (int, int)[] resolutions, string prompt, LoadImageCallback callback, string type)
    {
        // The arrays are read by the same index, so spriteNames and resolutions need at least as
        // many entries as inputImages.
        JObject request = new JObject
        {
            ["prompt"] = prompt,
            ["type"] = type,
            ["images"] = new JArray(inputImages.Select((image, i) => new JObject
            {
                ["spriteName"] = spriteNames[i],
                ["inputImage"] = image,
                ["width"] = resolutions[i].Item1,
                ["height"] = resolutions[i].Item2
            }))
        };

        try
        {
            HttpResponseMessage response = await http.PostAsync(serverUrl, new StringContent(request.ToString(), Encoding.UTF8, "application/json"));
            // A non-success status throws into the catch, so the callback is skipped.
            response.EnsureSuccessStatusCode();
            JObject answer = JObject.Parse(await response.Content.ReadAsStringAsync());

            TextureObject[] textures = answer["images"].Select(image =>
            {
                // The 2 by 2 size is only a start; Texture2D.LoadImage resizes the texture to the
                // decoded PNG.
                Texture2D texture = new Texture2D(2, 2) { name = (string)image["spriteName"] };
                texture.LoadImage(Convert.FromBase64String((string)image["png"]));
                return new TextureObject { spriteName = (string)image["spriteName"], texture = texture };
            }).ToArray();

            callback(textures);
        }
        catch (Exception e)
        {
            Debug.LogError("Pipeline request failed: " + e.Message);
        }
    }
}
