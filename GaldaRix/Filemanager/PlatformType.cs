/*
 * Platform kinds, numbered from 0 with Unknown as the last value.
 */
namespace Filemanager
{
    public enum PlatformType
    {
        x86 = 0,
        x64,
        Unknown
    }
}
