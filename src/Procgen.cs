/*
 * Base for map generators with a grid Size. Subclasses build content at a start offset in Init and
 * save or load settings as JSON.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[System.Serializable]
public abstract class Procgen
{
    //generating derigible areas
    public int Size = 50;
    [SerializeField] private int maxTreeCount;
    [SerializeField] private int maxBrushCount;
    public abstract void Init(int startX, int startY);
    public abstract string Export();
    public abstract void Import(string json);
}
