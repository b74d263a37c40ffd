/*
 * Serializable pool settings, made of prefabs with offsets, an AI flag and a default size of 2000,
 * plus EditObjectData, which pairs a sprite with pool and object indices.
 */
using System;
using UnityEngine;


[Serializable]
public class ObjPoolData
{
    
    [SerializeField] public string name;
    [SerializeField] public string type;
    [SerializeField] public string prompt;
    [Serializable]
    public class ObjectToPool
    {
        public GameObject obj;
        public Vector2 offset;
    };
    [SerializeField] public ObjectToPool[] objectsToPool;
    [SerializeField] public bool useAI = true;
    [SerializeField] public int amountPool = 2000;
}


public class EditObjectData
{
    public Sprite sprite;
    public int poolIndex;
    public int objectIndex;
}
