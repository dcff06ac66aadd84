/*
 * Reasons a file will or will not be processed. Unknown is -1 and WillBeProcessed is 0.
 */
namespace GaldaRix.Controls
{
    public enum CantBeProcessedCause
    {
        Unknown = -1,
        WillBeProcessed = 0,
        ReadOnlyFile,
        SavedInPreviousVersion,
        SavedInLaterVersion,
        RevitVersionCouldntBeObtained,
        FileVersionCouldntBeObtained
    }
}
