// Stand-in for BepInEx's ManualLogSource: each line goes to standard output as `[Level  :Source] text`.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public string SourceName { get; }

    public ManualLogSource(string sourceName) => SourceName = sourceName;

    private void Log(string level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName}] {data}");

    public void LogInfo(object data) => Log("Info", data);
    public void LogWarning(object data) => Log("Warning", data);
    public void LogError(object data) => Log("Error", data);
}
