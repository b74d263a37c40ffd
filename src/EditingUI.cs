/*
 * Runs the editor toolbar and is reached through a static instance. Start wires five layer toggles
 * so that the one turned on switches the others off and passes its layer to MouseEditor. It also
 * wires the tool buttons so the pressed one is tinted and passed on. InitEditItemObjects builds
 * one palette entry per object that MouseEditor reports. Picking an entry clears the others, turns
 * on the first prop layer and asks MouseEditor for that object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EditingUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; MouseEditor reads the picked palette entry through it.
    /// </summary>
    public static EditingUI getInstance;

    [Header("Tools Panel")]
    [SerializeField] Button selectToolButton, eraserToolButton, handToolButton,areaSelectToolButton, cloneStampToolButton, maskSelectToolButton;

    [Header("Action Panel")]
    [SerializeField] Button undoButton, redoButton, zoomInButton, zoomOutButton, deleteButton, resetButton;

    [Header("Misc")]
    [SerializeField] Color selectedColor;
    [SerializeField] GameObject editItemPrefab;
    [SerializeField] Transform editItemLocation;
    [SerializeField] Toggle tileLayer, layer1, layer2, layer3, layer4;

    /// <summary>
    /// Filled by InitEditItemObjects and walked on each pick to clear every entry but the picked
    /// one.
    /// </summary>
    List<EditItemObject> editItemObjects = new List<EditItemObject>();
    /// <summary>
    /// The last pressed tool button and the colour it had before being tinted, so that colour can
    /// be put back on the next tool change.
    /// </summary>
    Color prevColor;
    Button prevButton;

    private void Awake()
    {
        getInstance = this;
    }

    EditItemObject selectedObj;

    /// <summary>
    /// Gives the pool and object index of the picked entry, or (-1, -1) when none is picked.
    /// MouseEditor treats a negative index as no choice and falls back to a random object.
    /// </summary>
    public (int, int) getSelectedItemIJ
    {
        get
        {
            if (selectedObj == null)
                return (-1, -1);

            return (selectedObj.poolIndex, selectedObj.objectIndex);
        }
    }

    void Start()
    {
        // The listener ignores the passed value and checks isOn. A toggle that ChangeEditingLayer
        // switches off fires this listener, but it does nothing, so no second layer change
        // follows.
        tileLayer.onValueChanged.AddListener((a) => { if (tileLayer.isOn) ChangeEditingLayer(LayerEditing.Tile); });
        layer1.onValueChanged.AddListener((a) => { if (layer1.isOn) ChangeEditingLayer(LayerEditing.Layer1); });
        layer2.onValueChanged.AddListener((a) => { if (layer2.isOn) ChangeEditingLayer(LayerEditing.Layer2); });
        layer3.onValueChanged.AddListener((a) => { if (layer3.isOn) ChangeEditingLayer(LayerEditing.Layer3); });
        layer4.onValueChanged.AddListener((a) => { if (layer4.isOn) ChangeEditingLayer(LayerEditing.Layer4); });

        // If tileLayer was off, this fires its listener, which turns the rest off and sets
        // MouseEditor to the tile layer.
        tileLayer.isOn = true;
        layer1.isOn = layer2.isOn = layer3.isOn = layer4.isOn = false;

        selectToolButton.onClick.AddListener(() => { ChangeSelectedTool(EditingTool.SelectTool, selectToolButton); });
        eraserToolButton.onClick.AddListener(() => { ChangeSelectedTool(EditingTool.EraserTool, eraserToolButton); });
        handToolButton.onClick.AddListener(() => { ChangeSelectedTool(EditingTool.Hand, handToolButton); });
        areaSelectToolButton.onClick.AddListener(() => { ChangeSelectedTool(EditingTool.AreaSelect, areaSelectToolButton); });
        cloneStampToolButton.onClick.AddListener(() => { ChangeSelectedTool(EditingTool.CloneStampTool, cloneStampToolButton); });
        maskSelectToolButton.onClick.AddListener(() => { ChangeSelectedTool(EditingTool.MaskSelect, maskSelectToolButton); });

        undoButton.onClick.AddListener(() => { });
        redoButton.onClick.AddListener(() => { });

        zoomInButton.onClick.AddListener(() => { });
        zoomOutButton.onClick.AddListener(() => { });

        deleteButton.onClick.AddListener(() => { });
        resetButton.onClick.AddListener(() => { });
    }

    /// <summary>
    /// Turns off every toggle but the chosen one and then passes the layer on, so MouseEditor's
    /// instance must already exist when a toggle changes.
    /// </summary>
    void ChangeEditingLayer(LayerEditing layer)
    {
        switch (layer)
        {
            case LayerEditing.Tile:
                layer1.isOn = layer2.isOn = layer3.isOn = layer4.isOn = false;
                break;
            case LayerEditing.Layer1:
                tileLayer.isOn = layer2.isOn = layer3.isOn = layer4.isOn = false;
                break;
            case LayerEditing.Layer2:
                tileLayer.isOn = layer1.isOn = layer3.isOn = layer4.isOn = false;
                break;
            case LayerEditing.Layer3:
                tileLayer.isOn = layer1.isOn = layer2.isOn = layer4.isOn = false;
                break;
            case LayerEditing.Layer4:
                tileLayer.isOn = layer1.isOn = layer2.isOn = layer3.isOn = false;
                break;
        }

        MouseEditor.getInstance.SetEditingLayer(layer);
    }

    void ChangeSelectedTool(EditingTool tool, Button button)
    {
        // prevButton is still null on the first change, so there is nothing to restore.
        if (prevButton)
            prevButton.image.color = prevColor;

        MouseEditor.getInstance.SetEditingTool(tool);

        prevButton = button;
        // The old button is restored before this read. Pressing the same button twice therefore
        // stores its own colour, not selectedColor.
        prevColor = button.image.color;
        button.image.color = selectedColor;
    }

    public void InitEditItemObjects()
    {
        // Outside the forest biome this list is empty, so no entries are made.
        List<EditObjectData> datas = MouseEditor.getInstance.getBiomeObjects;

        for(int i = 0; i < datas.Count; i++)
        {
            // Each entry is parented under editItemLocation and added to editItemObjects in the
            // same order as the data.
            GameObject _obj = Instantiate(editItemPrefab, editItemLocation);
            EditItemObject editItemObject = _obj.GetComponent<EditItemObject>();

            editItemObject.Init(this, datas[i].poolIndex, datas[i].objectIndex, datas[i].sprite);

            editItemObjects.Add(editItemObject);
        }
    }

    public void OnSelectEditItem(EditItemObject obj)
    {
        // A second click on the picked entry returns early, so MouseEditor is not asked again.
        if (selectedObj == obj)
            return;

        selectedObj = obj;

        for (int i = 0; i < editItemObjects.Count; i++)
        {
            if (editItemObjects[i] != obj)
                editItemObjects[i].OnDeselect();
        }

        // If layer1 was off, its listener switches the other toggles off and sets MouseEditor to
        // Layer1 before the object is chosen.
        layer1.isOn = true;

        // MouseEditor acts on this only while the clone stamp tool is active.
        MouseEditor.getInstance.SelectObject(obj.poolIndex, obj.objectIndex);
    }
}
