/*
 * Static path store; at startup Ribbon sets DllPath to the add-in assembly and VersionPath to its
 * folder.
 */
namespace GaldaRix
{
    public static class ToolPath
    {
        public static string DllPath { get; set; }
        public static string VersionPath { get; set; }
        public static string ContentsPath { get; set; }
        public static string IconPath { get; set; }
    }
}
