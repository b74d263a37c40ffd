using System;
using UnityEngine;

/// <summary>
/// Reads the port from the command line (-port N); without it the serialized port stays.
/// </summary>
public class ArgumentReader : MonoBehaviour
{
    public static ArgumentReader getInstance;

    public ushort port = 7777;

    private void Awake()
    {
        getInstance = this;

        string[] args = Environment.GetCommandLineArgs();
        int i = Array.IndexOf(args, "-port");
        if (i >= 0 && i + 1 < args.Length && ushort.TryParse(args[i + 1], out ushort p))
            port = p;
    }
}
