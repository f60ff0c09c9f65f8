/*
 * Holds the plugin's identifier, name and version as constants, which the compiler inlines
 * wherever they are referenced.
 */
namespace CrewAwards;

[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1707")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1720")]
public static class PluginInfo
{
    public const string Guid = "zenlebex.lethalcompany.crewawards";
    public const string Name = "CrewAwards";
    public const string Version = "0.1.6";
}
