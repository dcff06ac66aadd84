/*
 * Worksharing states, numbered from 0 with Unknown as the last value.
 */
namespace Filemanager
{
    public enum WorkSharingMode
    {
        NotEnabled = 0,
        Local,
        Central,
        Unknown
    }
}
