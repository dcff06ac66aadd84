/*
 * Document kinds, numbered from 0 with Unknown as the last value.
 */
namespace Filemanager
{
    public enum DocumentType
    {
        Project = 0,
        Family,
        ProjectTemplate,
        FamilyTemplate,
        Unknown
    }
}
