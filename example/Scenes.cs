// The scenes, built in code as Unity would load them from scene files (not written): each holds
// the objects its jobs need, wired as the inspector would wire them, with blank placeholder
// sprites and tiles. A UI control made for a script's field is named after that field.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DungeonProcGen;
using FrostweepGames.Plugins.Native;
using FrostweepGames.VoicePro;
using Mirror;
using Mirror.SimpleWeb;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Runs before any scene name is checked: numbers the six layer names from 8, "Tile" 8 up to
    /// "No Editing" 13, sets two microphone names, and maps each scene name to the method that
    /// builds it.
    /// </summary>
    public static void Register()
    {
        string[] layers = { "Tile", "Layer 1", "Layer 2", "Layer 3", "Layer 4", "No Editing" };
        for (int i = 0; i < layers.Length; i++) LayerMask.layers[layers[i]] = 8 + i;
        CustomMicrophone.devices = new[] { "Microphone 1", "Microphone 2" };

        Host.scenes["Login"] = Login;
        Host.scenes["Creator"] = Creator;
        Host.scenes["Forest"] = Forest;
        Host.scenes["Dungeon"] = Dungeon;
        Host.scenes["Tavern"] = Tavern;
        Host.scenes["EmptyWorld"] = EmptyWorld;
    }

    static void Login()
    {
        var login = Fill(Add<LoginManager>("LoginManager"));
        Button("Login", login.Login);
        Button("OpenSignup", login.OpenSignup);
        var spinner = new GameObject("LoadingSpinner");
        spinner.AddComponent<RectTransform>();
        spinner.AddComponent<LoadingSpinner>();
    }

    static void Creator()
    {
        var selector = Fill(Add<LevelSelector>("LevelSelector"));
        // Get reads the toggles Fill just made; each listener drops the new bool and calls the
        // toggle method on every change.
        Get<Toggle>(selector, "forestToggle").onValueChanged.AddListener(_ => selector.ToggleForest());
        Get<Toggle>(selector, "dungeonToggle").onValueChanged.AddListener(_ => selector.ToggleDungeon());
        Button("LoadWorld", selector.LoadWorld);
        Button("LoadTavern", selector.LoadTavern);
        Button("RandomizePrompt", selector.RandomizePrompt);
    }

    static void Forest()
    {
        Camera();
        ForestWorld();
        Editor(SceneBiome.Forest, new GameObject[0]);
        var procgen = Fill(Add<ProcgenEditor>("ProcgenEditor"));
        // Sliders are matched by field-name prefix: one starting minPondSize gets a maximum of 50
        // in whole numbers, one starting minTreeDistance a maximum of 10; the rest keep their
        // defaults.
        foreach (var f in Fields(procgen).Where(f => f.FieldType == typeof(Slider)))
        {
            var slider = (Slider)f.GetValue(procgen);
            if (f.Name.StartsWith("minPondSize")) { slider.maxValue = 50; slider.wholeNumbers = true; }
            if (f.Name.StartsWith("minTreeDistance")) slider.maxValue = 10;
        }
        Add<FPSCounter>("FPSCounter");
    }

    static void Dungeon()
    {
        Camera();
        var map = Add<Tilemap>("Tilemap");
        var generator = Add<DungeonMapGenerator>("DungeonMapGenerator");
        Set(generator, "tilemap", map);
        Set(generator, "testTile", Tile("dungeonTile"));
        Add<WorldBuilder>("WorldBuilder");
        // Dungeon props are Untagged and become the editor's dungeon prefabs; the forest editor
        // gets an empty array.
        Editor(SceneBiome.Dungeon, new[] { Prop("torch", "Untagged"), Prop("crate", "Untagged") });
    }

    static void Tavern()
    {
        // The AI input is a child of the talker named aiInput; submitting it passes its text to
        // Ask.
        Network();
        var talker = Fill(Add<AITalker>("AITalker"));
        var question = Child<TMP_InputField>(talker.gameObject, "aiInput");
        question.onSubmit.AddListener(talker.Ask);
    }

    static void EmptyWorld()
    {
        // WorldBuilder.Start skips generation here because Network added a GameManager.
        Network();
        ForestWorld();
    }

    static void Camera()
    {
        var camera = Add<Camera>("Main Camera");
        // This is the tag Camera.main looks for; Raycaster needs Camera.main to map the mouse into
        // the world.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(4, 4, -10);
    }

    /// <summary>The forest biome, its world builder, and the pools of props the AI pipeline textures.</summary>
    static void ForestWorld()
    {
        var map = Add<Tilemap>("Tilemap");
        var biome = Add<TilePlacement>("Forest");
        Set(biome, "tilemap", map);
        // Each tile's id is its index: grass 0, dirt 1, water 2.
        Set(biome, "tiles", new[] { "grass", "dirt", "water" }.Select((n, i) => new TileObj { id = i, tile = Tile(n) }).ToList());
        Set(biome.getForest, "tileset_size", 4);
        Set(Add<WorldBuilder>("WorldBuilder"), "forest", biome);

        var info = ScriptableObject.CreateInstance<PipelineInfoData>();
        // The arrays are parallel by index: the tree input is 64 by 96 for sprite tree, the pine
        // input 48 by 80 for sprite pine.
        var image = new PipelineInfoData.InputImage { type = "tree", images = new[] { "tree_input.png", "pine_input.png" }, width = new[] { 64f, 48f }, height = new[] { 96f, 80f }, spriteName = new[] { "tree", "pine" } };
        Set(info, "inputImages", new[] { image });
        var pipeline = Add<PipelineRequester>("PipelineRequester");
        pipeline.pipelineInfoData = info;
        // Matches the AI server's default address, port 5005 and its /pipeline path.
        Set(pipeline, "serverUrl", "http://127.0.0.1:5005/pipeline");
        // Trees form one pool marked to use AI; the six other props share a pool marked not to.
        Set(pipeline, "objPoolDatas", new[]
        {
            Pool("tree", true, Prop("tree", "tree")),
            Pool("props", false, Prop("rock", "rock"), Prop("lilies", "lilies"), Prop("grass", "grass"), Prop("flower", "flower"), Prop("mashroom", "mashroom"), Prop("bush", "bush"))
        });
    }

    /// <summary>
    /// The name doubles as the pool's type and ends its prompt, as in "forest tree"; each pool is
    /// sized 20, and each prefab gets the offset (0.08, 0.08).
    /// </summary>
    static ObjPoolData Pool(string name, bool useAI, params GameObject[] prefabs) => new ObjPoolData
    {
        name = name, type = name, prompt = "forest " + name, useAI = useAI, amountPool = 20,
        objectsToPool = prefabs.Select(p => new ObjPoolData.ObjectToPool { obj = p, offset = new Vector2(0.08f, 0.08f) }).ToArray()
    };

    static GameObject Prop(string name, string tag)
    {
        var prefab = Host.Prefab(name);
        prefab.tag = tag;
        // Props go on "Layer 1", the layer behind MouseEditor's layer1 mask, so the editor can
        // pick them on that layer.
        prefab.layer = LayerMask.NameToLayer("Layer 1");
        prefab.AddComponent<SpriteRenderer>().sprite = Sprite(name);
        prefab.AddComponent<Prop>();
        return prefab;
    }

    /// <summary>The map editor: MouseEditor, Raycaster and the toolbar.</summary>
    static void Editor(SceneBiome biome, GameObject[] dungeonPrefabs)
    {
        Set(Add<SceneBiomeInfo>("SceneBiomeInfo"), "biome", biome);
        var editor = Add<MouseEditor>("MouseEditor");
        Set(editor, "hilightTile", Tile("highlight"));
        editor.tileLayer = LayerMask.GetMask("Tile");
        editor.layer1 = LayerMask.GetMask("Layer 1");
        editor.layer2 = LayerMask.GetMask("Layer 2");
        editor.layer3 = LayerMask.GetMask("Layer 3");
        editor.layer4 = LayerMask.GetMask("Layer 4");
        editor.noEditingLayer = LayerMask.GetMask("No Editing");
        Set(editor, "placerParent", new GameObject("Placer").transform);
        Set(editor, "dungeonPrefabs", dungeonPrefabs);
        Add<Raycaster>("Raycaster");

        // The list item prefab holds its Button and Image on one object and uses the same yellow
        // for its selected colour as the editing UI.
        var item = Host.Prefab("EditItem");
        var itemObject = item.AddComponent<EditItemObject>();
        Set(itemObject, "selectButton", item.AddComponent<Button>());
        Set(itemObject, "image", item.AddComponent<Image>());
        Set(itemObject, "selectedColour", Color.yellow);
        var ui = Add<EditingUI>("EditingUI");
        Set(ui, "selectedColor", Color.yellow);
        Set(ui, "editItemPrefab", item);
        // Fill runs last because it only fills fields that are still null: had it run before
        // editItemPrefab was set, it would have made a bare child object by that name instead of
        // the prefab.
        Fill(ui);
    }

    /// <summary>Tavern's network part: the game manager with its player and pet, chat, voice and the test settings.</summary>
    static void Network()
    {
        Add<TestAssistant>("TestAssistant");
        Add<ArgumentReader>("ArgumentReader");

        var chat = Add<ChatManager>("ChatManager");
        // Set before Fill for the same reason: Fill would give chatButton a bare child GameObject
        // with no Button; chatInput and the other chat controls do come from Fill.
        Set(chat, "chatButton", Button("chatButton", chat.OnEnableChat).gameObject);
        Fill(chat);
        var input = Get<TMP_InputField>(chat, "chatInput");
        input.onSubmit.AddListener(chat.OnSubmit);
        input.onSelect.AddListener(_ => chat.OnSelectInput());
        input.onDeselect.AddListener(_ => chat.OnDeselectInput());
        Button("OnDisableChat", chat.OnDisableChat);
        Button("OnClickSubmit", chat.OnClickSubmit);

        var voice = new GameObject("Voice");
        var recorder = voice.AddComponent<Recorder>();
        var listener = voice.AddComponent<Listener>();
        var mvoice = voice.AddComponent<MVoice>();
        Set(mvoice, "recorder", recorder);
        Set(mvoice, "listener", listener);
        Fill(mvoice);
        Button("UpdateRecorder", mvoice.UpdateRecorder);
        Button("UpdateListener", mvoice.UpdateListener);
        // MVoiceUI shares MVoice's recorder but gets no listener.
        var mvoiceUI = voice.AddComponent<MVoiceUI>();
        Set(mvoiceUI, "recorder", recorder);
        Fill(mvoiceUI);

        var manager = Add<GameManager>("NetworkManager");
        var transport = manager.gameObject.AddComponent<SimpleWebTransport>();
        var player = Player();
        manager.transport = transport;
        // The player prefab is both a registered spawnable prefab and the manager's prefab field;
        // the transport on the manager's object fills both transport and wbTransport.
        manager.spawnPrefabs.Add(player);
        Set(manager, "prefab", player);
        Set(manager, "wbTransport", transport);
        Set(manager, "chatManager", chat);
        Button("DestroyClient", manager.DestroyClient);
        // Spawn1 at (1,1,0) and Spawn2 at (2,1,0) are objects of their own; only their transforms
        // go into the array.
        Set(manager, "spawnPositions", new[] { new Vector3(1, 1, 0), new Vector3(2, 1, 0) }.Select((p, i) =>
        {
            var spawn = new GameObject("Spawn" + (i + 1));
            spawn.transform.position = p;
            return spawn.transform;
        }).ToArray());
    }

    static GameObject Player()
    {
        var pet = Host.Prefab("Pet");
        pet.AddComponent<SpriteRenderer>().sprite = Sprite("pet");
        pet.AddComponent<Animal>();

        var go = Host.Prefab("Player");
        go.AddComponent<NetworkIdentity>();
        var rend = go.AddComponent<SpriteRenderer>();
        rend.sprite = Sprite("player");
        var changer = go.AddComponent<SpriteChanger>();
        Set(changer, "rend", rend);
        // SpriteChanger.setAvatar compares avatar ids against these sprites' names.
        Set(changer, "avatars", new[] { Sprite("knight"), Sprite("wizard") });

        var bar = Host.Child(go, "HealthBar").AddComponent<HealthBar>();
        Set(bar, "slider", Child<Slider>(bar.gameObject, "healthSlider"));
        Set(bar, "health", Child<Text>(bar.gameObject, "health"));
        var vitals = go.AddComponent<PlayerVitals>();
        Set(vitals, "healthBar", bar);

        // A second MainCamera-tagged camera, a child of the player 10 units back along z, so it
        // moves with the player.
        var camera = Child<Camera>(go, "playerCamera");
        camera.tag = "MainCamera";
        camera.transform.localPosition = new Vector3(0, 0, -10);

        var controller = go.AddComponent<PlayerController>();
        Set(controller, "rb", go.AddComponent<Rigidbody2D>());
        Set(controller, "animator", go.AddComponent<Animator>());
        Set(controller, "playerCamera", camera);
        Set(controller, "vitals", vitals);
        Set(controller, "rend", rend);

        var player = go.AddComponent<Player>();
        Set(player, "controller", controller);
        Set(player, "spriteChanger", changer);
        Set(player, "usernameText", Child<TMP_Text>(go, "usernameText"));
        Set(player, "petPrefab", pet);
        return go;
    }

    // Helpers: objects, controls, placeholders and the inspector's field setting.

    static T Add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    static T Child<T>(GameObject parent, string name) where T : Component, new()
    {
        var c = Host.Child(parent, name).AddComponent<T>();
        if (c is Button) c.gameObject.AddComponent<Image>();
        return c;
    }

    static Button Button(string name, UnityEngine.Events.UnityAction onClick)
    {
        var b = new GameObject(name).AddComponent<Button>();
        b.gameObject.AddComponent<Image>();
        b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// A blank 16 by 16 texture carrying the given name, cut whole into a sprite pivoted at its
    /// centre.
    /// </summary>
    static Sprite Sprite(string name) => UnityEngine.Sprite.Create(new Texture2D(16, 16) { name = name }, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));

    static TileBase Tile(string name)
    {
        var tile = ScriptableObject.CreateInstance<TileBase>();
        tile.name = name;
        return tile;
    }

    static IEnumerable<FieldInfo> Fields(object target)
    {
        // Walks from the runtime type up through its bases, stopping below MonoBehaviour, and
        // reads only each level's declared fields, so each field comes once, private base fields
        // included; for a type not derived from MonoBehaviour the walk goes on to object.
        for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                yield return f;
    }

    /// <summary>
    /// Takes the first field of that name, most-derived first; with no such field First throws, and
    /// a value of the wrong type makes SetValue throw.
    /// </summary>
    static void Set(object target, string field, object value) => Fields(target).First(f => f.Name == field).SetValue(target, value);
    static T Get<T>(object target, string field) => (T)Fields(target).First(f => f.Name == field).GetValue(target);

    /// <summary>Makes a named control (or object, or blank sprite) for each unset UI field of a script.</summary>
    static T Fill<T>(T script) where T : MonoBehaviour
    {
        // Only fields still null and public or marked SerializeField count, so non-nullable
        // value-type fields and fields already set are skipped. Sprites get a blank sprite,
        // GameObject and Transform fields a child object, and UI or TextMeshPro types a child
        // holding that component, each named after the field; a Selectable also gets an Image. A
        // TMP_InputField field chatInput, for example, becomes a child chatInput with that
        // component and an Image. Other types stay null.
        foreach (var f in Fields(script).Where(f => f.GetValue(script) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
        {
            if (f.FieldType == typeof(Sprite)) f.SetValue(script, Sprite(f.Name));
            else if (f.FieldType == typeof(GameObject)) f.SetValue(script, Host.Child(script.gameObject, f.Name));
            else if (f.FieldType == typeof(Transform)) f.SetValue(script, Host.Child(script.gameObject, f.Name).transform);
            else if (f.FieldType.Namespace is "UnityEngine.UI" or "TMPro")
            {
                var c = Host.Child(script.gameObject, f.Name).AddComponent(f.FieldType);
                if (c is Selectable) c.gameObject.AddComponent<Image>();
                f.SetValue(script, c);
            }
        }
        return script;
    }
}
