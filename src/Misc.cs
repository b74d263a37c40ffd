/*
 * Holds small Unity helpers: a health bar, a level picker, a loading spinner, PlayFab login, voice
 * mute and microphone controls, and a prop object pool. Login calls PlayFab and reads the user
 * data. On the first login it writes an onboarded flag, and then it loads the next scene. The pool
 * either builds inactive prop instances up front or, when its data asks for AI art, first requests
 * textures from PipelineRequester and builds or reskins instances in the callback. Later lookups
 * hand out pooled instances or create new ones on demand. TextureObject pairs each texture with
 * the sprite name it was requested under.
 */
using System.Collections.Generic;
using TMPro;
using Toggle = UnityEngine.UI.Toggle;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;

using FrostweepGames.VoicePro;
using FrostweepGames.Plugins.Native;
using Dropdown = TMPro.TMP_Dropdown;

using System.Linq;

public class HealthBar : MonoBehaviour
{
    // Other Components
    [SerializeField] private Slider slider;
    [SerializeField] private Text health;

    /// <summary>
    /// The text rounds both values to whole numbers, so 24.6 of 100 reads "25/100". The slider gets
    /// the ratio clamped to 0..1, so 150 of 100 fills it completely.
    /// </summary>
    public void UpdateHealth(float cHealth, float mHealth)
    {
        //Update tex
        if(health != null)
            health.text = cHealth.ToString("F0") + "/" + mHealth.ToString("F0");

        //Update healthbar
        if(slider != null)
        {
            float result = cHealth / mHealth;
            result = Mathf.Clamp(result, 0.0f, 1.0f);
            slider.value = result;
        }        
    }
}
/// <summary>
/// LoadWorld does nothing until one of the two toggles is on. Each toggle handler locks the other
/// toggle while its own is on and records the scene name to load.
/// </summary>
public class LevelSelector: MonoBehaviour
{

    [SerializeField] private TMP_InputField promptField;
    [SerializeField] private Toggle forestToggle, dungeonToggle;

    private string promptChoice;
    [SerializeField] private string toggleChoice;

    [SerializeField] private bool hasSelected;

    public void LoadWorld()
    {
        if (hasSelected)
        {
            // The prompt is stored in a static on PipelineRequester before the scene loads, so it
            // outlives this scene.
            PipelineRequester.promptText = promptField.text;
            SceneManager.LoadScene(toggleChoice);
        }
    }

    public void LoadTavern()
    {
        SceneManager.LoadScene("Tavern");
    }

    public void ToggleForest()
    {
        // Turning forest on disables the dungeon toggle. Turning it off enables the dungeon toggle
        // again and clears hasSelected, while toggleChoice stays "Forest".
        dungeonToggle.interactable = !forestToggle.isOn;
        hasSelected = forestToggle.isOn;
        toggleChoice = "Forest";
    }

    public void ToggleDungeon()
    {
        forestToggle.interactable = !dungeonToggle.isOn;
        hasSelected = dungeonToggle.isOn;
        toggleChoice = "Dungeon";
    }

    public void RandomizePrompt()
    {
        string[] items = { "Icy", "Rainbow", "Fruity", "Dark", "Wizard's", "Haunted", "Unicorn" };
        // One of the seven words is picked uniformly and copied into the prompt field.
        promptChoice = items[UnityEngine.Random.Range(0, items.Length)];
        promptField.text = promptChoice;
    }
}
public class LoadingSpinner : MonoBehaviour
{
    public float baseSpeed = 360.0f; // Base speed (in degrees per second)
    public float amplitude = 30.0f; // How much the speed can vary (in degrees per second)

    private float currentSpeed;
    private float timeOffset;

    private RectTransform rectTransform;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        currentSpeed = baseSpeed;
        // This gives each spinner its own phase in the speed cycle.
        timeOffset = Random.Range(0f, 2f * Mathf.PI);
    }

    /// <summary>
    /// The sine term has a period of one second, so with the default values the speed swings
    /// between 330 and 390 degrees per second.
    /// </summary>
    void Update()
    {
        // Compute the current speed based on a sine wave
        currentSpeed = baseSpeed + Mathf.Sin((Time.time + timeOffset) * 2 * Mathf.PI) * amplitude;

        // Rotate the RectTransform by the current speed
        rectTransform.Rotate(Vector3.forward, currentSpeed * Time.deltaTime);
    }
}
public class LoginManager : MonoBehaviour
{
    [SerializeField] private InputField usernameInput;
    [SerializeField] private InputField passwordInput;

    /// <summary>
    /// Clients go to AfterLoginScene after login, and headless runs go to AfterLoginScene_Server.
    /// </summary>
    private string AfterLoginScene = "Creator";
    private string AfterLoginScene_Server = "Tavern";
    private bool isServer = false;
    /// <summary>
    /// This is static, so later scenes can still read the PlayFab id after this scene unloads.
    /// </summary>
    public static string userId;

    private void Start()
    {
        // Headless mode can't render, so you can use this to check if the server is run in headless mode.
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
            isServer = true;
            Login();
        }
    }

    public void Login()
    {
        string username = usernameInput.text;
        string password = passwordInput.text;

        // An empty username or password returns without sending a request or showing a message.
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            return;
        }

        // The fields are cleared before PlayFab answers, so a failed login means the player must
        // type both again.
        usernameInput.text = "";
        passwordInput.text = "";

        LoginPlayer(username, password);
    }

    public void OpenSignup()
    {
        SceneManager.LoadScene("Signup");
    }

    public void ConnectWallet()
    {
    }

    public void LoginWithGoogle()
    {
    }

    // JS/Unity Interop runs this to return Auth token from Oauth2 redirects
    public void ReceiveGoogleAuthToken(string token)
    {
        // With CreateAccount set, PlayFab creates a new account when this Google user has none.
        PlayFabClientAPI.LoginWithGoogleAccount(new LoginWithGoogleAccountRequestAccessToken
        {
            AccessToken = token,
            CreateAccount = true,
            TitleId = PlayFabSettings.TitleId
        }, OnLoginSuccess, OnLoginFailure);
    }


    // JS/Unity Interop runs this to return Wallet Uid
    public void ReceiveWalletUuid(string uuid)
    {
        Debug.Log("Received Wallet UUID: " + uuid);
    }

    void LoginPlayer(string username, string password)
    {
        var request = new LoginWithPlayFabRequest
        {
            Username = username,
            Password = password
        };

        PlayFabClientAPI.LoginWithPlayFab(request, OnLoginSuccess, OnLoginFailure);
    }

    void OnLoginSuccess(LoginResult result)
    {
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), response =>
        {
            // This prefers the PlayFab id from the request's authentication context and falls back
            // to the id in the login result.
            userId = response.Request.AuthenticationContext == null ? result.PlayFabId : response.Request.AuthenticationContext.PlayFabId;

            // Both branches load the same scene. The first-login branch writes the onboarded flag
            // first, and if that write fails the player stays on this scene.
            if (response.Data.ContainsKey("onboarded"))
            {
                Debug.Log("Player has already onboarded");
                SceneManager.LoadScene(isServer ? AfterLoginScene_Server : AfterLoginScene);
            }
            else
            {
                Debug.Log("Player has not onboarded");
                PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest
                {
                    Data = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"onboarded", "true"}
                    }
                }, result =>
                {
                    Debug.Log("Player data updated");
                    SceneManager.LoadScene(isServer ? AfterLoginScene_Server : AfterLoginScene);
                },
                error =>
                {
                    Debug.Log("Something went wrong with updating player data");
                    Debug.Log(error.GenerateErrorReport());
                });
            }

        }, error =>
        {
            Debug.Log("Something went wrong with getting player data");
            Debug.Log(error.GenerateErrorReport());
        });
    }

    void OnLoginFailure(PlayFabError error)
    {
        Debug.Log("Something went wrong with your login");

        Debug.Log(error.GenerateErrorReport());
    }

    /// <summary>
    /// Extends PlayFab's Google login request with an AccessToken field that ReceiveGoogleAuthToken
    /// fills.
    /// </summary>
    public class LoginWithGoogleAccountRequestAccessToken : LoginWithGoogleAccountRequest
    {
        public string AccessToken;
    }
}
/// <summary>
/// Drives two toggle buttons, one for the microphone and one for the speakers. Every toggle
/// refreshes both icons.
/// </summary>
public class MVoice: MonoBehaviour
{
    [SerializeField] Recorder recorder;
    [SerializeField] Listener listener;
    [SerializeField] private Image micImg, speakersImg;
    [SerializeField] private Sprite micOn, micOff, speakersOn, speakersOff;

    private bool isAudioMuted = false;
    private bool isVoiceMuted = false;

    void Start()
    {
        recorder.RecordFailedEvent += Recorder_RecordFailedEvent;

        // The starting state is read from the recorder and listener, so the icons match what is
        // actually running.
        isAudioMuted = !recorder.recording;
        isVoiceMuted = listener.IsSpeakersMuted;

        Debug.Log("isAudioMuted: " + isAudioMuted + ", isVoiceMuted: " + isVoiceMuted);

        micImg.sprite = isAudioMuted ? micOff : micOn;
        speakersImg.sprite = isVoiceMuted ? speakersOff : speakersOn;
    }

    void Recorder_RecordFailedEvent(string obj)
    {
        Debug.Log("Recorder_RecordFailedEvent: " + obj);
    }


    public void UpdateRecorder()
    {
        isAudioMuted = !isAudioMuted;
        // Muting stops a recording only if one is active, and unmuting starts one only if none is
        // running.
        if (isAudioMuted && recorder.recording)
            recorder.StopRecord();
        else if (!isAudioMuted)
        {
            if (!recorder.recording)
                recorder.StartRecord();
        }

        micImg.sprite = isAudioMuted ? micOff : micOn;
        speakersImg.sprite = isVoiceMuted ? speakersOff : speakersOn;
    }

    public void UpdateListener()
    {
        isVoiceMuted = !isVoiceMuted;

        if (isVoiceMuted)
            listener.StopListen();
        else
            listener.StartListen();

        micImg.sprite = isAudioMuted ? micOff : micOn;
        speakersImg.sprite = isVoiceMuted ? speakersOff : speakersOn;
    }
}
public class MVoiceUI : MonoBehaviour
{
    [SerializeField] Recorder recorder;

    [SerializeField] Dropdown microphonesDropdown;
    [SerializeField] Button refreshMicrophonesButton;
    [SerializeField] Toggle debugEchoToggle;


    void Start()
    {
        refreshMicrophonesButton.onClick.AddListener(RefreshMicrophonesButtonOnClickHandler);

        microphonesDropdown.onValueChanged.AddListener(MicrophoneDropdownOnValueChanged);

        debugEchoToggle.onValueChanged.AddListener(DebugEchoToggleValueChanged);
    }

    private void DebugEchoToggleValueChanged(bool status)
    {
        recorder.debugEcho = status;
    }

    /// <summary>
    /// The dropdown index is used directly as an index into CustomMicrophone.devices. This relies
    /// on the options being filled in device order by the refresh handler.
    /// </summary>
    private void MicrophoneDropdownOnValueChanged(int index)
    {
        if (CustomMicrophone.HasConnectedMicrophoneDevices())
        {
            recorder.SetMicrophone(CustomMicrophone.devices[index]);
        }
    }

    private void RefreshMicrophonesButtonOnClickHandler()
    {
        // The options are rebuilt in device order, and the recorder switches to the first device
        // when any device is connected.
        recorder.RefreshMicrophones();

        microphonesDropdown.ClearOptions();

        microphonesDropdown.AddOptions(CustomMicrophone.devices.ToList());

        if (CustomMicrophone.HasConnectedMicrophoneDevices())
        {
            recorder.SetMicrophone(CustomMicrophone.devices[0]);
        }
    }
}
/// <summary>
/// Creates and hands out prop instances built from ObjPoolData, and each entry keeps its
/// SpriteRenderer and placement offset. Run, GenerateTextures and getObject set the Prop's pool
/// back-reference; getObjectOfType does not.
/// </summary>
public class ObjectPool
{
    public class PooledObject
    {
        public GameObject obj;
        public SpriteRenderer rend;
        public Vector2 offset;
    }
    /// <summary>
    /// This stays empty until the texture callback fills it, so getObject and getObjectOfType keep
    /// the prefab sprite until then.
    /// </summary>
    public TextureObject[] textures {get; private set;} = new TextureObject[0];
    /// <summary>
    /// Holds the index of the last entry handed out by getObject. A value of -1 means none has been
    /// handed out, and Reset puts it back there.
    /// </summary>
    private int lastIndex = -1;
    private List<PooledObject> pooledObjects;
    public ObjPoolData data;
    public ObjPoolData.ObjectToPool getRandomObject => data.objectsToPool[Random.Range(0, data.objectsToPool.Length)];
    public ObjPoolData.ObjectToPool[] getObjects => data.objectsToPool;
    public void init(ObjPoolData _data)
    {
        data = _data;
        // init must run before any other method, since every path reads data.
        Run(PipelineRequester.getInstance.stepByStep);
    }
    public void Run(bool stepByStep)
    {
        pooledObjects = new List<PooledObject>();
        // When AI is on and stepByStep is off, instances are created only inside the texture
        // callback, so pooledObjects stays empty until that callback fires.
        if(data.useAI && !stepByStep)
        {
            // Load AI Textures
            GenerateTextures(string.IsNullOrEmpty(PipelineRequester.getInstance.getPromptText) ? "" : PipelineRequester.getInstance.getPromptText + " " + data.name);
        }
        else
        {
            GameObject go;
            SpriteRenderer rend;
            for(int i = 0; i < data.amountPool; i++)
            {
                // Each slot picks a random template, so with amountPool 10 and two templates the
                // mix differs from run to run.
                ObjPoolData.ObjectToPool obj = data.objectsToPool[Random.Range(0, data.objectsToPool.Length)];
                go = GameObject.Instantiate(obj.obj);
                go.SetActive(false);
                rend = go.GetComponent<SpriteRenderer>();

                // Added for random sprite spawning
                go.GetComponent<Prop>().pool = this;
                
                pooledObjects.Add(new PooledObject(){obj = go, rend = rend, offset = obj.offset});
            }
        }
    }
    public void Reset()
    {
        // Every entry is moved to the origin and deactivated, and nothing is destroyed. The next
        // getObject call starts again at index 0.
        lastIndex = -1;
        for(int i = 0; i < pooledObjects.Count; i++)
        {
            pooledObjects[i].obj.transform.position = Vector3.zero;
            pooledObjects[i].obj.SetActive(false);
        }
    }

    public void GenerateTextures(string prompt)
    {
        if(string.IsNullOrEmpty(prompt))
            prompt = data.prompt;

        // If the pool already has instances, only their sprites are replaced. Otherwise amountPool
        // new inactive instances are built, each with a random texture.
        PipelineRequester.LoadImageCallback callBack = (textures) => {
            this.textures = textures;
            // Load images by procedure
            if(pooledObjects.Count > 0)
            {
                for(int i = 0; i < pooledObjects.Count; i++)
                {
                    // Instances built by Run may have their renderer on a child instead of on the
                    // root.
                    if(!pooledObjects[i].rend)
                        pooledObjects[i].rend = pooledObjects[i].obj.GetComponentInChildren<SpriteRenderer>();

                    Texture2D texture = textures[Random.Range(0,textures.Length)].texture;
                    pooledObjects[i].rend.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f,0.5f));
                }
            }
            else
            {
                GameObject go;
                SpriteRenderer rend;
                
                for(int i = 0; i < data.amountPool; i++)
                {
                    ObjPoolData.ObjectToPool obj = data.objectsToPool[Random.Range(0, data.objectsToPool.Length)];
                    go = GameObject.Instantiate(obj.obj);
                    go.GetComponent<Prop>().pool = this;
                    go.SetActive(false);
                    rend = go.GetComponent<SpriteRenderer>();
                    if(!rend)rend = go.GetComponentInChildren<SpriteRenderer>();

                    Texture2D texture = textures[Random.Range(0,textures.Length)].texture;
                    rend.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f,0.5f));

                    pooledObjects.Add(new PooledObject(){obj = go, rend = rend,  offset = obj.offset});
                }
            }
        };

        (string[] _inputImages, string _reqType, float[] _widths, float[] _heights, string[] _spriteNames) images = PipelineRequester.getInstance.pipelineInfoData.getAllInputImages(data.type);

        (int, int)[] resolutions = new (int, int)[images._inputImages.Length];

        // Widths and heights arrive as floats and are truncated to ints, so 511.9 becomes 511.
        for(int i = 0; i < images._inputImages.Length; i++)
            resolutions[i] = ((int)images._widths[i],(int)images._heights[i]);


        PipelineRequester.getInstance.LoadImage(
            images._spriteNames, images._inputImages, 
            resolutions,
            prompt, callBack, data.type);
    }

    // Get next pooled object by procedure
    public PooledObject getObject()
    {
        // The index advances before the lookup, so the first call after Reset returns the entry at
        // index 0.
        lastIndex++;
        if(pooledObjects == null || lastIndex >= pooledObjects.Count)
        {
            // instantiate new
            ObjPoolData.ObjectToPool objData = data.objectsToPool[Random.Range(0, data.objectsToPool.Length)];
            GameObject go = GameObject.Instantiate(objData.obj);

            go.GetComponent<Prop>().pool = this;

            SpriteRenderer rend = go.GetComponent<SpriteRenderer>();
            if(!rend)rend = go.GetComponentInChildren<SpriteRenderer>();

            // A new instance gets a random generated texture only once textures exist; otherwise
            // it keeps the prefab's sprite.
            if(textures.Length > 0)
            {
                Texture2D texture = textures[Random.Range(0,textures.Length)].texture;
                rend.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f,0.5f));
            }

            PooledObject obj = new PooledObject(){ obj = go, rend = rend, offset = objData.offset}; 
            pooledObjects.Add(obj);
            lastIndex++;
            return obj;
        }
        else
        {
            // Get one of pool
            return pooledObjects[lastIndex];
        }
    }
    public PooledObject getObjectOfType(string type)
    {
        for(int i = 0; i < pooledObjects.Count; i++)
        {
            // This reuses and activates the first inactive entry whose name contains type.
            // Matching is by substring, so "Rock" also matches "RockLarge(Clone)".
            if(pooledObjects[i].obj.name.Contains(type) && !pooledObjects[i].obj.activeSelf)
            {
                pooledObjects[i].obj.SetActive(true);
                return pooledObjects[i];
            }
        }

        ObjPoolData.ObjectToPool objData = null;

        // If no idle entry matches, the first template whose name contains type is used, or a
        // random template if none matches. The new instance stays active as instantiated.
        for(int i = 0; i < data.objectsToPool.Length; i++)
        {
            if(data.objectsToPool[i].obj.name.Contains(type))
            {
                objData = data.objectsToPool[i];                
                break;
            }
        }

        if(objData == null)
            objData = data.objectsToPool[Random.Range(0, data.objectsToPool.Length)];

        GameObject go = GameObject.Instantiate(objData.obj);
        SpriteRenderer rend = go.GetComponent<SpriteRenderer>();
        if(!rend)rend = go.GetComponentInChildren<SpriteRenderer>();


        if(textures.Length > 0)
        {
            Texture2D texture = textures[Random.Range(0,textures.Length)].texture;
            rend.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f,0.5f));
        }

        PooledObject obj = new PooledObject(){ obj = go, rend = rend, offset = objData.offset }; 
        pooledObjects.Add(obj);
        return obj;
    }
    public List<SpriteRenderer> getObjectsOfName(string spriteName)
    {
        List<SpriteRenderer> rends = new List<SpriteRenderer>();
        for(int i = 0; i < pooledObjects.Count; i++)
        {
            // Entries without a renderer are skipped, and names are matched by substring.
            if(pooledObjects[i].rend && pooledObjects[i].obj.name.Contains(spriteName))
                rends.Add(pooledObjects[i].rend);
        }
        
        return rends;
    }
    public Texture2D getTextureOfName(string spriteName)
    {
        for(int i = 0; i < textures.Length; i++)
        {
            // The sprite name must match exactly. The method returns null when no texture has that
            // name, including before any textures arrive.
            if(textures[i].spriteName == spriteName)
                return textures[i].texture;
        }

        return null;
    }
    public void DeleteObject(GameObject go)
    {
        for(int i = 0; i < pooledObjects.Count; i++)
        {
            // Only the first matching entry is removed, and the object is destroyed even when no
            // entry matches it.
            if(pooledObjects[i].obj == go)
            {
                pooledObjects.RemoveAt(i);
                break;
            }
        }
        GameObject.Destroy(go);
    }
}
/// <summary>
/// Pairs a generated texture with the sprite name it was requested for, which is what
/// getTextureOfName searches on.
/// </summary>
public class TextureObject
{
    public string spriteName;
    public Texture2D texture;
}
