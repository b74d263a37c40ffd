using UnityEngine;

/// <summary>
/// A placed prop; pooled props know their pool so the eraser can hand them back.
/// </summary>
public class Prop : MonoBehaviour
{
    public ObjectPool pool;
}
