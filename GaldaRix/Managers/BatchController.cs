/*
 * Runs a batch of family files through the preview step and records each outcome in
 * FilesProcessed. The constructor splits the incoming list into files to run and files to upgrade
 * and fixes one time stamp for the whole run. UpgradeNecessaryFiles and ProcessRegularFiles each
 * open files with the same options and pass every file through ProcessFile. ProcessFile works out
 * the output folder and opens the file, and ProcessDocument runs the preview and fills in the
 * result. Failures at any step go through ConvertToFailedFile, so failed and successful files end
 * up in the same list.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using GaldaRix.ThumbnailMaker.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldaRix.Controls;
using GaldaRix.Managers;
using GaldaRix.ThumbnailMaker.ViewModel;

namespace GaldaRix.Managers
{
    public class BatchController
    {

        #region PROPERTIES
        string TimeStamp { get; set; }
        UIApplication App { get; set; }
        /// <summary>
        /// The full list as passed in; ConfigureFiles derives FilesToRun and FilesToUpgrade from
        /// it.
        /// </summary>
        IList<FamilyFilePreProcessedInfo> TotalFiles { get; set; }
        BatchDialog Dialog { get; set; }
        public IList<FamilyFilePreProcessedInfo> FilesToRun { get; set; }
        public IList<FamilyFilePreProcessedInfo> FilesToUpgrade { get; set; }
        public IList<FamilyFileProcessedInfo> FilesProcessed { get; set; }
        /// <summary>
        /// Full paths of families already open in the session, matched against each opened
        /// document's PathName.
        /// </summary>
        String[] OpenedFamilyDocuments { get; set; }
        PreBatchViewModel PreBatchVm { get; set; }
        #endregion PROPERTIES

        #region OBJECT
        public BatchController(UIApplication app, IList<FamilyFilePreProcessedInfo> totalFiles, BatchDialog dialog, PreBatchViewModel preBatchVm, String[] openedFamilyDocuments)
        {
            App = app;
            TotalFiles = totalFiles;
            Dialog = dialog;
            PreBatchVm = preBatchVm;
            // Must run before either batch pass, since both passes read the lists this builds.
            ConfigureFiles();
            // Computed once, so every file saved to a new location in this run lands under the
            // same dated folder.
            TimeStamp = CreateTimeStamp(PreBatchVm.CurrentRevitVersion.ToString());
            OpenedFamilyDocuments = openedFamilyDocuments;
        }
        #endregion OBJECT

        #region METHODS

        /// <summary>
        /// The failure handler is attached only for this pass and detached at the end. Cancellation
        /// is checked after each file, so the current file always finishes first. The progress
        /// index counts only allowed files.
        /// </summary>
        public void UpgradeNecessaryFiles()
        {
            
            App.Application.FailuresProcessing += App_FailuresProcessing;

            using (OpenOptions openOptions = new OpenOptions())
            {
                openOptions.Audit = PreBatchVm.IsCheckAudit;
                openOptions.AllowOpeningLocalByWrongUser = true;

                int index = 0;

                if (FilesToUpgrade != null)
                {
                    foreach (var currentFamilyFileInfo in FilesToUpgrade.Where(f=>f.IsAllowed))
                    {
                        ProcessFile( openOptions, currentFamilyFileInfo,true);
                        PreBatchVm.UpdateFamilyFileStatus(++index, Dialog);

                        if (PreBatchVm.ProcessCancelled)
                        {
                            break;
                        }
                    }
                }
            }

            App.Application.FailuresProcessing -= App_FailuresProcessing;
        }

        /// <summary>
        /// The progress counter starts at the size of the whole upgrade list, so it carries on from
        /// the upgrade pass's numbering. Cancellation is checked before each file, and JobCompleted
        /// is still reached after a cancel.
        /// </summary>
        public void ProcessRegularFiles()
        {
            using (OpenOptions openOptions = new OpenOptions())
            {
                openOptions.Audit = PreBatchVm.IsCheckAudit;
                openOptions.AllowOpeningLocalByWrongUser = true;

                var cnt = FilesToUpgrade.Count; //incremented progress of family files

                foreach (var currentFamilyFileInfo in FilesToRun.Where(f=>f.IsAllowed))
                {
                    if (PreBatchVm.ProcessCancelled)
                    {
                        break;
                    }

                    if (currentFamilyFileInfo.WillBeProcessed)
                    {
                        ProcessFile(openOptions, currentFamilyFileInfo);
                    }

                    PreBatchVm.UpdateFamilyFileStatus(++cnt, Dialog);
                }

                PreBatchVm.JobCompleted();
            }
        }

        private void ConfigureFiles()
        {
            // Taken before the loop below flips WillBeProcessed on the upgrade files, so an
            // upgrade file only appears here if it was already marked to run.
            FilesToRun = TotalFiles.Where(f => f.WillBeProcessed).ToList();
            // Files whose version couldn't be read or that were saved in an earlier version are
            // forced to processable, so ProcessFile's CanBeProcessed and WillBeProcessed checks
            // let them through.
            FilesToUpgrade = TotalFiles.Where(f => f.CantProcessCause == CantBeProcessedCause.FileVersionCouldntBeObtained || f.CantProcessCause == CantBeProcessedCause.SavedInPreviousVersion).ToList();

            foreach (var currentFileToUpgrade in FilesToUpgrade)
            {
                currentFileToUpgrade.CanBeProcessed = true;
                currentFileToUpgrade.WillBeProcessed = true;
            }

            FilesProcessed = new List<FamilyFileProcessedInfo>();
        }

        #region Events

        /// <summary>
        /// Warnings are deleted outright. Any error is resolved and the result switched to
        /// ProceedWithCommit, so opening an older file isn't stopped by its failure messages.
        /// </summary>
        private void App_FailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            FailuresAccessor failuresAccessor = e.GetFailuresAccessor();
            // Continue stands unless an error below is resolved, which asks for the commit.
            e.SetProcessingResult(FailureProcessingResult.Continue);
            foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
            {
                if (failure.GetSeverity() == FailureSeverity.Warning)
                {
                    failuresAccessor.DeleteWarning(failure);
                }
                else
                {
                    // Resolve all errors, try to continue
                    failuresAccessor.ResolveFailure(failure);
                    e.SetProcessingResult(FailureProcessingResult.ProceedWithCommit);
                }
            }
        }

        #endregion Events
        #region static
        /// <summary>
        /// Gives "R", the version, two spaces, then the date as month-day-year, used as a folder
        /// name.
        /// </summary>
        static string CreateTimeStamp(string revitVersion)
        {
            return "R"+revitVersion + "  " + DateTime.Now.ToString("MM-dd-yyyy");
        }

        /// <summary>
        /// Builds saveDirectory\stamp\currentPathName, computing a fresh stamp rather than reusing
        /// the instance's TimeStamp.
        /// </summary>
        public static string CreateFolderStructure(string saveDirectory, string revitVersion, string currentPathName) => saveDirectory + "\\" + CreateTimeStamp(revitVersion) + "\\" + currentPathName;


        #endregion

        string CreateFolderStructure(string saveDirectory, string currentPathName) => saveDirectory + "\\" + TimeStamp + "\\" + currentPathName;


        /// <summary>
        /// Three cases end early as failures: a missing file, a path that would be too long, and a
        /// file marked as not processable. Note that these last checks run only after any output
        /// folder has been created.
        /// </summary>
        void ProcessFile(OpenOptions openOptions, FamilyFilePreProcessedInfo currentFamilyFileInfo, bool showUpgraded = false)
        {
            if (!File.Exists(currentFamilyFileInfo.FileName))
            {
                ConvertToFailedFile(currentFamilyFileInfo, Properties.Resources.FileDoesNotExists);
                return;
            }

            string currentPath = Path.GetDirectoryName(currentFamilyFileInfo.FileName);

            // The first file's folder becomes the root that later files' relative subfolders are
            // measured from.
            if (string.IsNullOrEmpty(PreBatchVm.SourceFamilyFolder))
            {
                PreBatchVm.SourceFamilyFolder = currentPath;
            }

            var parentFolder = new DirectoryInfo(PreBatchVm.SourceFamilyFolder);
            var dirName = parentFolder.Name;

            var sourcePath = currentFamilyFileInfo.FileName;

            if (PreBatchVm.RadioBatchIsCheck)
            {
                if (PreBatchVm.RadioSaveNewLocationIsCheck)
                {
                    // The new path is target\stamp\root folder name, plus the file's folder with
                    // the root removed. For example, root Fam, file folder Fam\Doors and target
                    // Out give Out\stamp\Fam\Doors.
                    currentPath = this.CreateFolderStructure(PreBatchVm.TargetFamilyFolder, dirName) + currentFamilyFileInfo.FilePath.Replace(PreBatchVm.SourceFamilyFolder, "");
                    string fileName = System.IO.Path.GetFileName(sourcePath);

                    // The combined length of folder and file name is limited to 250 characters,
                    // checked before any folder is created.
                    if (currentPath.Count() + fileName.Count() > 250)
                    {
                        ConvertToFailedFile(currentFamilyFileInfo, Properties.Resources.DestinationDirectoryExceedsLimit);
                        return;
                    }

                    if (!Directory.Exists(currentPath))
                    {
                        Directory.CreateDirectory(currentPath);
                    }
                }
            }

            using (PreviewManager previewManager = new PreviewManager(loadFromCloud: false))
            {
                string additionSlash = @"\";

                if (currentPath.LastOrDefault() == '\\')
                {
                    additionSlash = "";
                }
                

                // FileName is rewritten to the output location, while sourcePath keeps the
                // original for opening. ProcessDocument later reads the thumbnail from this new
                // name.
                currentFamilyFileInfo.FileName = currentPath + additionSlash + currentFamilyFileInfo.NameWithoutTrim + ".rfa";
                using (var sourceFp = new FilePath(sourcePath))
                {
                    if (!currentFamilyFileInfo.CanBeProcessed)
                    {
                        ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);
                        return;
                    }

                    if (!currentFamilyFileInfo.WillBeProcessed)
                    {
                        ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);
                        return;
                    }

                    try
                    {
                        using (Document currentFamilyDoc = App.Application.OpenDocumentFile(sourceFp, openOptions))
                        {
                            ProcessDocument(currentFamilyDoc, previewManager, showUpgraded, currentPath, currentFamilyFileInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        currentFamilyFileInfo.CantBeProcessedReason = ex.Message;
                        ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);

                    }
                }
            }
        }

        /// <summary>
        /// Fills in category, image, the upgrade badge and the override flag on success. In batch
        /// mode the finally block closes the document without saving and ignores any error from
        /// that close.
        /// </summary>
        void ProcessDocument(Document currentFamilyDoc, PreviewManager previewManager, bool showUpgraded, string currentPath, FamilyFilePreProcessedInfo currentFamilyFileInfo)
        {
            try
            {
                // Read-only only matters when writing back in place; saving to a new location
                // never writes to the source.
                if (!PreBatchVm.RadioSaveNewLocationIsCheck && (currentFamilyDoc.IsReadOnly || currentFamilyDoc.IsReadOnlyFile))
                {
                    ConvertToFailedFile(currentFamilyFileInfo, Properties.Resources.FileReadOnly);
                    return;
                }

                // A family the user already has open is saved in place (isDocumentOpen), not
                // saved as a new file.
                bool isFileOpened = OpenedFamilyDocuments?.Contains(currentFamilyDoc.PathName) == true;

                previewManager.Execute(currentFamilyDoc, currentPath,
                    batchContext: true,
                    canUseInternalOverrideSettings: true,
                    isDocumentOpen: isFileOpened);

                //Removes backup files if they exist
                DeleteBackUpFilesIfNeeded(currentFamilyDoc, currentPath);

                // This cast succeeds only when the object is really a FamilyFileProcessedInfo;
                // otherwise the catch below records the cast error as the reason.
                var processedFileInfo = (FamilyFileProcessedInfo)currentFamilyFileInfo;

                processedFileInfo.FileCategory = currentFamilyDoc.OwnerFamily.FamilyCategory.Name;

                var storage = new Filemanager.Storage(processedFileInfo.FileName);
                processedFileInfo.Image = storage.GetBitmapFromStorage();

                processedFileInfo.Processed = true;
                processedFileInfo.ShowUpgraded = showUpgraded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                // True only when settings were loaded and marked as an override; null settings
                // count as false.
                processedFileInfo.IsOverriddernSettingUsed=previewManager.GaldarixSettings?.IsOverride == true;

                FilesProcessed.Add(processedFileInfo);
            }
            catch (Exception ex)
            {
                currentFamilyFileInfo.CantBeProcessedReason = ex.Message;
                ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);
            }
            finally
            {
                if (PreBatchVm.RadioBatchIsCheck==true)
                    try { currentFamilyDoc.Close(false); } catch { }

            }
            
        }

        void DeleteBackUpFilesIfNeeded(Document currentFamilyDoc, string currentPath)
        {
            // Backups are removed only when overwriting in place with backups turned off. Only
            // this family's own backups match: "Door.0001.rfa" less its two suffixes is "Door".
            if (PreBatchVm.RadioSaveOverWriteIsCheck && !PreBatchVm.IsBackUp)
            {
                var backupFiles = Directory.GetFiles(currentPath).Where(x => Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(x)) == Path.GetFileNameWithoutExtension(currentFamilyDoc.PathName) && FamilyFilePreProcessedInfo.IsBackUpFile(x));
                foreach (var backupFile in backupFiles)
                {
                    File.Delete(backupFile);
                }
            }
        }

        /// <summary>
        /// Uses the same cast as ProcessDocument and appends the failed file to the same list.
        /// </summary>
        void ConvertToFailedFile(FamilyFilePreProcessedInfo currentFamilyFileInfo, string failedReason)
        {
            var processedFamilyFileInfo = (FamilyFileProcessedInfo)currentFamilyFileInfo;
            processedFamilyFileInfo.Processed = false;
            processedFamilyFileInfo.NotProcessedReason = failedReason;
            FilesProcessed.Add(processedFamilyFileInfo);
        }

        #endregion METHODS
    }
}
