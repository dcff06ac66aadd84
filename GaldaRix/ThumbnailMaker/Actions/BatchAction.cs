using GaldaRix.Controls;
using GaldaRix.Managers;
using GaldaRix.ThumbnailMaker.View;
using GaldaRix.ThumbnailMaker.ViewModel;
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using WinForms = System.Windows.Forms;

namespace GaldaRix.ThumbnailMaker.Actions
{
    /// <summary>
    /// The batch thumbnail command: builds the wizard's view model, wires its commands and shows the
    /// batch dialog modally, so the batch runs in Revit's API context of this command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class BatchAction : IExternalCommand
    {
        private UIApplication app;
        private BatchDialog dialog;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            app = commandData.Application;
            var vm = new PreBatchViewModel
            {
                btnBrowse_Click = new RelayCommand<object>(btnBrowse_Invoke),
                btnDestBrowse_Click = new RelayCommand<object>(btnDestBrowse_Invoke),
                checkUpgrade_Click = new RelayCommand<object>(checkUpgrade_Invoke),
                btnNext_Click = new RelayCommand<object>(btnNext_Invoke),
                GoBackCmd = new RelayCommand<object>(GoBack_Invoke),
                CurrentRevitVersion = int.Parse(app.Application.VersionNumber),
                OpenedFamilyDocuments = app.Application.Documents.Cast<Document>().Where(d => d.IsFamilyDocument).Select(d => d.PathName).ToArray(),
                CheckUpgradeContent = "Upgrade the families saved in an earlier version",
                BtnNextIsEnabled = true,
            };
            dialog = new BatchDialog { DataContext = vm };
            dialog.ShowDialog();
            return Result.Succeeded;
        }

        static string BrowseFolder(string selectedPath)
        {
            using (var folderDialog = new WinForms.FolderBrowserDialog { SelectedPath = selectedPath })
                return folderDialog.ShowDialog() == WinForms.DialogResult.OK ? folderDialog.SelectedPath : selectedPath;
        }

        void btnBrowse_Invoke(object obj)
        {
            if (obj is PreBatchViewModel vm)
                vm.SourceFamilyFolder = BrowseFolder(vm.SourceFamilyFolder);
        }

        void btnDestBrowse_Invoke(object obj)
        {
            if (obj is PreBatchViewModel vm)
                vm.TargetFamilyFolder = BrowseFolder(vm.TargetFamilyFolder);
        }

        static bool NeedsUpgrade(FamilyFilePreProcessedInfo file) =>
            file.CantProcessCause == CantBeProcessedCause.SavedInPreviousVersion || file.CantProcessCause == CantBeProcessedCause.FileVersionCouldntBeObtained;

        /// <summary>
        /// Families of an earlier version are processed (upgraded) only while the upgrade box is
        /// ticked; the lists and counts follow.
        /// </summary>
        void checkUpgrade_Invoke(object obj)
        {
            var vm = (PreBatchViewModel)obj;
            if (vm.FamilyFileInfoList == null)
                return;
            foreach (var file in vm.FamilyFileInfoList.Where(NeedsUpgrade))
                file.IsAllowed = vm.IsCheckUpgrade;
            vm.FamilyToProcess = new ObservableCollection<FamilyFilePreProcessedInfo>(vm.FamilyFileInfoList.Where(f => f.CanBeProcessed || NeedsUpgrade(f) && f.IsAllowed));
            vm.FamilyCantBeProcess = vm.FamilyFileInfoList.Except(vm.FamilyToProcess).ToList();
            vm.TxtCheckedFilesContent = $"To process ({vm.FamilyToProcess.Count})";
            vm.TxtReadyFilesContent = $"{vm.FamilyToProcess.Count} to process";
            vm.BtnNextIsEnabled = vm.FamilyToProcess.Any();
        }

        /// <summary>Lists the families of the chosen source, with the counts the dialog shows.</summary>
        void ListFamilies(PreBatchViewModel vm)
        {
            string[] files = vm.RadioBatchIsCheck
                ? (Directory.Exists(vm.SourceFamilyFolder) ? Directory.GetFiles(vm.SourceFamilyFolder, "*.rfa", SearchOption.AllDirectories) : new string[0])
                : vm.OpenedFamilyDocuments;
            // Read-only families can be processed when they are saved to a new folder.
            vm.FamilyFileInfoList = FamilyFilePreProcessedInfo.CreateFamilyFileInfoList(files, vm.CurrentRevitVersion, vm.RadioSaveNewLocationIsCheck);
            vm.NumberOfTotalFiles = vm.FamilyFileInfoList.Count;
            vm.LblTotalNumberOfFilesText = $"{vm.NumberOfTotalFiles} families";
            int readOnly = vm.FamilyFileInfoList.Count(f => f.CantProcessCause == CantBeProcessedCause.ReadOnlyFile);
            int earlier = vm.FamilyFileInfoList.Count(NeedsUpgrade);
            int later = vm.FamilyFileInfoList.Count(f => f.CantProcessCause == CantBeProcessedCause.SavedInLaterVersion);
            vm.TxtReadOnlyText = $"{readOnly} read-only";
            vm.TxtEarlierVersionText = $"{earlier} saved in an earlier version";
            vm.TxtLaterVersionText = $"{later} saved in a later version";
            vm.StackReadOnlyVisible = readOnly > 0;
            vm.StackEarlierVersionVisible = earlier > 0;
            vm.StackLaterVersionVisible = later > 0;
            checkUpgrade_Invoke(vm);
        }

        void ShowStep(PreBatchViewModel vm, BatchContext context)
        {
            vm.currentContext = context;
            vm.GridChooseVisible = context == BatchContext.ChooseMode;
            vm.GridPreviewFilesVisible = context == BatchContext.PreviewFiles;
            vm.GridProcessingFilesVisible = context == BatchContext.Processing;
            vm.BtnBackIsVisible = context != BatchContext.ChooseMode;
            // While processing, Back is the Cancel of the run.
            vm.BtnBackIsEnabled = context == BatchContext.PreviewFiles || context == BatchContext.Processing;
            vm.BtnBackContent = context == BatchContext.Processing ? "Cancel" : "Back";
            vm.BtnNextContent = context == BatchContext.PreviewFiles ? "Run" : "Next";
        }

        /// <summary>
        /// From choosing to the file list, from the list to processing, and after the summary it
        /// closes the dialog.
        /// </summary>
        void btnNext_Invoke(object obj)
        {
            var vm = (PreBatchViewModel)obj;
            switch (vm.currentContext)
            {
                case BatchContext.ChooseMode:
                    // Step 1 goes on only with the folders its choices need.
                    string missingFolder = vm.RadioBatchIsCheck && !Directory.Exists(vm.SourceFamilyFolder) ? Properties.Resources.DirectoryNotSelected
                        : vm.RadioSaveNewLocationIsCheck && !Directory.Exists(vm.TargetFamilyFolder) ? Properties.Resources.DestinationDirectoryInvalid
                        : null;
                    if (missingFolder != null)
                    {
                        MessageBox.Show(missingFolder, "Thumbnail Maker");
                        break;
                    }
                    ShowStep(vm, BatchContext.PreviewFiles);
                    ListFamilies(vm);
                    break;
                case BatchContext.PreviewFiles:
                    ShowStep(vm, BatchContext.Processing);
                    vm.BtnNextIsEnabled = false;
                    vm.TxtProcessingText = "Processing...";
                    vm.StopWatch = Stopwatch.StartNew();
                    // Only allowed files are handed on: the controller's progress counts every file it gets.
                    var controller = new BatchController(app, vm.FamilyFileInfoList.Where(f => f.IsAllowed).ToList(), dialog, vm, vm.OpenedFamilyDocuments);
                    vm.MaximumFiles = controller.FilesToUpgrade.Count + controller.FilesToRun.Count;
                    vm.ProgressBarMaximum = vm.MaximumFiles;
                    controller.UpgradeNecessaryFiles();
                    controller.ProcessRegularFiles();
                    vm.BatchController = controller;
                    vm.TxtProcessingText = vm.ProcessCancelled ? "Cancelled." : "Done.";
                    break;
                case BatchContext.Finished:
                    dialog.Close();
                    break;
            }
        }

        /// <summary>
        /// A step back from the file list, or a new batch after the summary. While processing it
        /// cancels: the click is taken between files, where the controller stops at ProcessCancelled.
        /// </summary>
        void GoBack_Invoke(object obj)
        {
            var vm = (PreBatchViewModel)obj;
            if (vm.currentContext == BatchContext.Processing)
            {
                vm.ProcessCancelled = true;
                return;
            }
            ShowStep(vm, BatchContext.ChooseMode);
            vm.BtnNextIsEnabled = true;
            vm.ProcessCancelled = false;
            vm.ProgressBarValue = 0;
            vm.TxtProcessingContent = string.Empty;
            vm.TxtOverrideSymbolIsVisible = vm.TxtOverrideLabelIsVisible = false;
            vm.BatchController = null;
        }
    }
}
