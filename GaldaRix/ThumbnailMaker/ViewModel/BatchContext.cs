/*
 * Stages of a batch run in declared order, from ChooseMode at 0 to Finished.
 */
namespace GaldaRix.ThumbnailMaker.ViewModel
{
    public enum BatchContext
    {
        ChooseMode,
        PreviewFiles,
        Processing,
        Finished
    }
}
