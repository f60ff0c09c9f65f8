// Stand-in for BepInEx's BepInPlugin and BepInDependency attributes: they hold what they were given.
using System;

namespace BepInEx;

/// <summary>
/// Version stays a string here, where BepInEx parses it into a System.Version.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public enum DependencyFlags { SoftDependency }

    public string DependencyGUID { get; }
    public DependencyFlags Flags { get; }

    public BepInDependency(string DependencyGUID, DependencyFlags Flags)
    {
        this.DependencyGUID = DependencyGUID;
        this.Flags = Flags;
    }
}
