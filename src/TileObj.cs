/*
 * Serializable pairing of an integer id with a Unity tile.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;

[Serializable]
public class TileObj
{
    public int id;
    public TileBase tile;
}
