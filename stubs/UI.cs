// Stand-in for Unity's UI, events, event system and tilemaps (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems, UnityEngine.Tilemaps) and for TextMeshPro (TMPro): only what the game
// calls, behaving as Unity's controls do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T arg);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        /// <summary>
        /// Only listeners added through AddListener run. Unity's UnityEvent also calls the
        /// listeners set in the Inspector.
        /// </summary>
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }

    public class UnityEvent<T> : UnityEventBase
    {
        readonly List<UnityAction<T>> listeners = new();
        public void AddListener(UnityAction<T> call) => listeners.Add(call);
        public void Invoke(T arg) { foreach (var l in listeners.ToList()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public Color color = Color.white; }
    public class Image : Graphic { public Sprite sprite; }
    public class Text : Graphic { public string text = ""; }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable { public UnityEvent onClick = new(); }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new();
        [SerializeField] bool on;
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public float minValue, maxValue = 1;
        public bool wholeNumbers;
        public UnityEvent<float> onValueChanged = new();
        [SerializeField] float current;
        public float value
        {
            get => current;
            set
            {
                var v = Mathf.Clamp(wholeNumbers ? System.MathF.Round(value) : value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable { public string text = ""; }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// This is always present, whereas Unity's EventSystem.current is null when no event system
        /// is enabled.
        /// </summary>
        public static EventSystem current { get; } = new();
        public bool IsPointerOverGameObject() => Host.pointerOverUI;
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }

    public class Tilemap : Behaviour
    {
        public Vector3 cellSize = new(0.16f, 0.16f, 0);
        readonly Dictionary<Vector3Int, TileBase> tiles = new();
        public void SetTile(Vector3Int position, TileBase tile) { if (tile) tiles[position] = tile; else tiles.Remove(position); }
        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out var t) ? t : null;
        /// <summary>
        /// Only the cell size is used here; the tilemap's transform and cell gap, which Unity
        /// applies, are ignored. With 0.16-unit cells, x 1.7 gives 10.625, which floors to cell 10.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 p) => new(Mathf.FloorToInt(p.x / cellSize.x), Mathf.FloorToInt(p.y / cellSize.y), 0);
        public Vector3 CellToWorld(Vector3Int c) => new(c.x * cellSize.x, c.y * cellSize.y, 0);
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic { public string text = ""; }

    public class TMP_InputField : Selectable
    {
        public string text = "";
        public UnityEvent<string> onSubmit = new(), onSelect = new(), onDeselect = new();
        static TMP_InputField focused;
        public bool isFocused => focused == this;

        /// <summary>Gives the field the keyboard focus, as a click on it does.</summary>
        public void Select()
        {
            if (isFocused) return;
            var old = focused;
            focused = this;
            if (old) old.onDeselect.Invoke(old.text);
            onSelect.Invoke(text);
        }

        void Update()
        {
            if (isFocused && Input.GetKeyDown(KeyCode.Return)) onSubmit.Invoke(text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData { public string text; }
        public List<OptionData> options = new();
        public UnityEvent<int> onValueChanged = new();
        [SerializeField] int current;
        public int value
        {
            get => current;
            set { if (current == value) return; current = value; onValueChanged.Invoke(value); }
        }
        public void ClearOptions() { options.Clear(); current = 0; }
        public void AddOptions(List<string> names) => options.AddRange(names.Select(n => new OptionData { text = n }));
    }
}
