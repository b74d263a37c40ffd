using System;

/// <summary>
/// A text-generation backend: asks a question and hands the reply to the callback.
/// </summary>
public interface ITalker
{
    void Ask(string text, Action<string> onResponse);
}
