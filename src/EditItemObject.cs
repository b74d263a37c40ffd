/*
 * A clickable palette entry for EditingUI. Init must run first to store the owner and indices,
 * show the sprite and wire the button. A click tints the image and reports to the owner, which
 * resets the other entries through OnDeselect.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditItemObject : MonoBehaviour
{
    [SerializeField] Button selectButton;
    [SerializeField] Image image;
    [SerializeField] Color selectedColour;

    public int poolIndex { get; private set; }
    public int objectIndex { get; private set; }

    EditingUI eui;
    Color defaultColour;

    public void Init(EditingUI eui, int poolIndex, int objectIndex, Sprite sprite) 
    {
        this.eui = eui;

        this.poolIndex = poolIndex;
        this.objectIndex = objectIndex;

        image.sprite = sprite;
        // Read after the sprite is set, so OnDeselect can undo the tint.
        defaultColour = image.color;

        selectButton.onClick.AddListener(OnSelect);
    }

    void OnSelect()
    {
        image.color = selectedColour;
        eui.OnSelectEditItem(this);
    }

    public void OnDeselect()
    {
        image.color = defaultColour;
    }
}
