/*
 * Product kinds, numbered from 0 with Unknown as the last value.
 */
namespace Filemanager
{
    public enum ProductType
    {
        Architecture = 0,
        Structure,
        MEP,
        Unknown
    }
}
