// Stand-in for BepInEx's log source (BepInEx.Logging): one line a message on standard output, level and source first.
using System;

namespace BepInEx.Logging;

public class ManualLogSource(string sourceName)
{
    public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
    public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
}
