/*
 * Regenerates thumbnails for the .rfa files under the folder selected in the family browser, run
 * by Revit as an external event. Execute lists the open family documents and the Revit version,
 * collects the family paths and builds info objects for them. LoadFiles and
 * ConfigureReadyFilesCount then pick the candidates and mark files from older or unreadable
 * versions as processable. UpgradeFiles walks the IsAllowed candidates under a Revit progress bar,
 * and ProcessFile and ProcessDocument open each family, run PreviewManager and read the image
 * back. Afterwards the browser folder is reloaded and a toast reports the candidate count.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using GaldaRix.Controls;
using Filemanager;
using Notification.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using static GaldaRix.FamilyBrowser.Model.Utils;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Document = Autodesk.Revit.DB.Document;
using Path = System.IO.Path;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ricaun.Revit.UI.StatusBar;
using WT.Revit;

namespace GaldaRix.FamilyBrowser.Model
{
	#region MyRegion

	class RemakeThumbnailEventHandler : Autodesk.Revit.UI.IExternalEventHandler
	{
		#region props

		/// <summary>
		/// Candidates left after ConfigureReadyFilesCount. Its Count is what the success toast
		/// reports, including entries later filtered out by IsAllowed and entries that failed.
		/// </summary>
		public ObservableCollection<FamilyFilePreProcessedInfo> FamilyToProcess { get; set; }
		/// <summary>
		/// Infos refused by CreateFamilyFileInfoList. Those refused for a version cause are merged
		/// back into FamilyToProcess.
		/// </summary>
		public List<FamilyFilePreProcessedInfo> FamilyCantBeProcess { get; set; }

		public IList<FamilyFilePreProcessedInfo> FamilyFileInfoList { get; set; }

		/// <summary>
		/// Paths of the family documents open when Execute starts. ProcessDocument reads this list,
		/// so Execute must fill it before any file is processed.
		/// </summary>
		public List<string> OpenedFamilyDocuments { get; set; }

		public int CurrentRevitVersion { get; set; }

		#endregion

		#region IExternalEventHandler Members

		void Autodesk.Revit.UI.IExternalEventHandler.Execute(Autodesk.Revit.UI.UIApplication app)
		{
			// Init must come first, because every later call reaches the application through
			// RevitApp.UiApp.
			RevitApp.Init(app);

			DocumentSet openedDocuments = RevitApp.UiApp.Application.Documents;
			OpenedFamilyDocuments = new List<string>();

			if (openedDocuments != null && openedDocuments.Size > 0)
			{
				foreach (var item in openedDocuments)
				{
					Document doc = (Document)item;

					if (doc.IsFamilyDocument)
					{
						OpenedFamilyDocuments.Add(doc.PathName);
					}
				}
			}

			//get revit version
			int revitVersion = -1;
			// If VersionNumber doesn't parse, TryParse writes 0 into revitVersion, and that 0
			// becomes CurrentRevitVersion.
			int.TryParse(RevitApp.UiApp.Application.VersionNumber, out revitVersion);
			CurrentRevitVersion = revitVersion;

			var familyFiles = new string[] { };
			// Show-all mode searches every depth; otherwise only the folder itself and its direct
			// subfolders are searched. For Root\A.rfa, Root\Sub\B.rfa and Root\Sub\Deep\C.rfa,
			// show-all mode finds all three and the other mode finds only A and B.
			if (Ribbon.FamilyBrowserVM.IsShowAllMode)
			{
				familyFiles = Directory.GetFiles(Ribbon.FamilyBrowserVM.SelectedFolder.FolderPath, "*.rfa", SearchOption.AllDirectories);
			}
			else
			{
				var files = new List<string>();

				files.AddRange(Directory.GetFiles(Ribbon.FamilyBrowserVM.SelectedFolder.FolderPath, "*.rfa", SearchOption.TopDirectoryOnly));

				var subFolders = Directory.GetDirectories(Ribbon.FamilyBrowserVM.SelectedFolder.FolderPath);

				foreach (var item in subFolders)
				{
					files.AddRange(Directory.GetFiles(item, "*.rfa", SearchOption.TopDirectoryOnly));
				}

				familyFiles = files.ToArray();
			}


			FamilyFileInfoList = FamilyFilePreProcessedInfo.CreateFamilyFileInfoList(familyFiles, revitVersion, false);

			// LoadFiles must follow CreateFamilyFileInfoList, since it splits FamilyFileInfoList.
			LoadFiles();


			// Dispatcher.Invoke is synchronous, so ReloadFolder and the toast run only after
			// UpgradeFiles has finished on the dock panel's dispatcher.
			Ribbon.DockPanel.Dispatcher.Invoke(new Action(() =>
			{
				UpgradeFiles();
			}), DispatcherPriority.Background);

			Ribbon.FamilyBrowserVM.ReloadFolder();

			var notificationManager = new NotificationManager();

			// FamilyToProcess is not null here, because LoadFiles assigns a collection before
			// anything else.
			notificationManager.Show(
				"GaldaRix",
				$"Successfully remake {FamilyToProcess.Count} family thumbnails.",
				NotificationType.Success);
		}

		private void LoadFiles()
		{
			// The empty collection keeps FamilyToProcess non-null when FamilyFileInfoList is null.
			// In that case FamilyCantBeProcess keeps its earlier value.
			FamilyToProcess = new ObservableCollection<FamilyFilePreProcessedInfo>();

			if (FamilyFileInfoList != null)
			{
				FamilyToProcess = new ObservableCollection<FamilyFilePreProcessedInfo>(FamilyFileInfoList.Where(f => f.CanBeProcessed).ToList());
				FamilyCantBeProcess = FamilyFileInfoList.Where(f => !f.CanBeProcessed).ToList();

				ConfigureReadyFilesCount();
			}
		}

		/// <summary>
		/// Merges the refused infos that have a version cause into the candidates and marks every
		/// candidate as processable.
		/// </summary>
		private void ConfigureReadyFilesCount()
		{
			// Union removes duplicates by default equality, but the two lists split
			// FamilyFileInfoList by CanBeProcessed, so no item sits in both. For example, 5
			// processable infos plus 3 refused, 2 of them for a version cause, give 7 candidates.
			var items = FamilyToProcess.Union(FamilyCantBeProcess.Where(f => f.CantProcessCause == CantBeProcessedCause.SavedInPreviousVersion || f.CantProcessCause == CantBeProcessedCause.FileVersionCouldntBeObtained)).ToList();
			FamilyToProcess = new ObservableCollection<FamilyFilePreProcessedInfo>(items);

			foreach (var item in FamilyToProcess)
			{
				// Every candidate gets both flags, including ones that were already processable.
				// IsAllowed is raised only when the saved version differs from
				// CurrentRevitVersion; otherwise it keeps the value it came with.
				item.CanBeProcessed = true;
				item.WillBeProcessed = true;

				if (item.RevitVersionThatFileWasSavedIn != CurrentRevitVersion)
				{
					item.IsAllowed = true;
				}
			}
		}


		private void UpgradeFiles()
		{
			// The handler is subscribed only around the batch, so failures raised while families
			// open go to App_FailuresProcessing. It is removed after the progress bar is disposed.
			RevitApp.UiApp.Application.FailuresProcessing += App_FailuresProcessing;

			using (var openOptions = new OpenOptions())
			{
				openOptions.Audit = true;
				openOptions.AllowOpeningLocalByWrongUser = true;

				int numOfProcessedFiles = 0;

				if (FamilyToProcess != null)
				{
					// Only IsAllowed candidates are opened; the others stay in FamilyToProcess
					// untouched.
					var familyFileInfoToProcessAllowed =
							FamilyToProcess.Where(f => f.IsAllowed).ToList();

					using (var statusBarForm = new RevitProgressBar(false))
					{
						var watch = Stopwatch.StartNew();

						// i is the 1-based position of the file about to be processed, so the
						// first label reads 1/N.
						int i = 1;
						statusBarForm.SetHasCancelButton(true);

						statusBarForm.Run("Remaking thumbnail", familyFileInfoToProcessAllowed, (familyFile) =>
						{
							double time = watch.Elapsed.TotalSeconds;
							// The elapsed time is divided by i rather than by the number of
							// finished files. With 10 files, i = 3 and 20 s elapsed, 20 / 3 * 10 -
							// 20 is about 46.7, and the label shows 46 seconds. The first file
							// shows 0, since almost no time has passed.
							double estimated = time / i * familyFileInfoToProcessAllowed.Count - time;
							statusBarForm.SetCurrentOperation($"Remaking thumbnail - {i}/{familyFileInfoToProcessAllowed.Count} - {(int)estimated} seconds left");

							ProcessFile(openOptions, familyFile, true);

							i++;
						});
					}
				}
			}

			RevitApp.UiApp.Application.FailuresProcessing -= App_FailuresProcessing;
		}


		private void ProcessFile(OpenOptions openOptions, FamilyFilePreProcessedInfo currentFamilyFileInfo, bool showUpgraded = false)
		{
			// A file that no longer exists is skipped without recording a failure reason.
			if (!File.Exists(currentFamilyFileInfo.FileName))
				return;


			string currentPath = Path.GetDirectoryName(currentFamilyFileInfo.FileName);

			// The original path is kept for opening, because FileName is rewritten below to folder
			// plus NameWithoutTrim plus ".rfa".
			var pathToOpen = currentFamilyFileInfo.FileName;


			using (PreviewManager previewManager = new PreviewManager(false))
			{
				// find out path details
				string additionSlash = @"\";

				// A drive root such as "C:\" already ends in a separator, so none is added and the
				// result is "C:\Door.rfa" rather than "C:\\Door.rfa".
				if (currentPath.LastOrDefault() == '\\')
				{
					additionSlash = "";
				}

				currentFamilyFileInfo.FileName = currentPath + additionSlash + currentFamilyFileInfo.NameWithoutTrim + @".rfa";
				currentFamilyFileInfo.FileName.Replace("\\\\", "\\");

				using (var filePath = new FilePath(pathToOpen))
				{
					// The file is opened only when both flags are true. If either is false, the
					// stored CantBeProcessedReason is recorded.
					if (!currentFamilyFileInfo.CanBeProcessed)
					{
						ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);
					}
					else if (!currentFamilyFileInfo.WillBeProcessed)
					{
						ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);
					}
					else
					{
						try
						{
							using (var openedFamilyDoc =
							RevitApp.UiApp.Application.OpenDocumentFile(filePath, openOptions))
						{
							ProcessDocument(openedFamilyDoc, previewManager, showUpgraded, currentPath, currentFamilyFileInfo);
							openedFamilyDoc.Close();
						}

						// This runs after any successful open, even if ProcessDocument recorded a
						// failure, because that method catches its own exceptions.
						DeleteBackUpFilesIfNeeded(currentFamilyFileInfo.NameWithoutTrim, currentPath);
						}
						catch (Exception ex)
						{
							// Exceptions from opening or from backup deletion end here, with their
							// message as the reason.
							currentFamilyFileInfo.CantBeProcessedReason = ex.Message;
							ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);
						}
					}
				}
			}
		}


		/// <summary>
		/// Refuses read-only documents, runs PreviewManager on the open family, then reads the
		/// image from the file at FileName and stores its category and override flag.
		/// </summary>
		private void ProcessDocument(Document currentFamilyDoc, PreviewManager previewManager, bool showUpgraded, string currentPath, FamilyFilePreProcessedInfo currentFamilyFileInfo)
		{
			try
			{
				if (currentFamilyDoc.IsReadOnly || currentFamilyDoc.IsReadOnlyFile)
				{
					ConvertToFailedFile(currentFamilyFileInfo, Properties.Resources.FileReadOnly);
					return;
				}

				var files = OpenedFamilyDocuments.ToArray();

				// True when this path was among the family documents open before Execute ran.
				bool isFileInUse = files != null && Array.Exists(files, a => a == currentFamilyDoc.PathName);

				previewManager.Execute(currentFamilyDoc, currentPath, true, true, isFileInUse);

				// The cast throws InvalidCastException if the info is not a
				// FamilyFileProcessedInfo at runtime; the catch below receives it.
				var currentFileInfo = (FamilyFileProcessedInfo)currentFamilyFileInfo;
				currentFileInfo.FileCategory = currentFamilyDoc.OwnerFamily.FamilyCategory.Name;

				Storage storage = new Storage(currentFileInfo.FileName);
				currentFileInfo.Image = Images.GetBitmapFromStorage(storage);
				currentFileInfo.Processed = true;

				// This is true only when settings exist and IsOverride is true.
				currentFileInfo.IsOverriddernSettingUsed = previewManager.GaldarixSettings?.IsOverride == true;
			}
			catch (Exception ex)
			{
				currentFamilyFileInfo.CantBeProcessedReason = ex.Message;
				ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);
			}
		}


		/// <summary>
		/// Uses the same backup match as the string overload, keyed by the document's PathName.
		/// </summary>
		private void DeleteBackUpFilesIfNeeded(Document currentFamilyDoc, string currentPath)
		{
			var filesToDelete = Directory.GetFiles(currentPath).Where(x => Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(x)) == Path.GetFileNameWithoutExtension(currentFamilyDoc.PathName) && FamilyFilePreProcessedInfo.IsBackUpFile(x));

			foreach (var file in filesToDelete)
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Deletes the files in currentPath that IsBackUpFile accepts and whose name, stripped of
		/// two extensions, equals pathName stripped of one. For example, "Door.0001.rfa" matches
		/// "Door".
		/// </summary>
		private void DeleteBackUpFilesIfNeeded(string pathName, string currentPath)
		{
			var filesToDelete = Directory.GetFiles(currentPath).Where(x => Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(x)) == Path.GetFileNameWithoutExtension(pathName) && FamilyFilePreProcessedInfo.IsBackUpFile(x));

			foreach (var file in filesToDelete)
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Marks the info as not processed and stores the reason. The cast throws if the info is
		/// not a FamilyFileProcessedInfo, and nothing here catches that.
		/// </summary>
		private void ConvertToFailedFile(FamilyFilePreProcessedInfo currentFamilyFileInfo, string failedReason)
		{
			FamilyFileProcessedInfo familyInfo = (FamilyFileProcessedInfo)currentFamilyFileInfo;

			familyInfo.Processed = false;
			familyInfo.NotProcessedReason = failedReason;
		}

		/// <summary>
		/// Deletes warnings and resolves errors during upgrade; a resolved error asks for the
		/// commit, otherwise the result is Continue.
		/// </summary>
		private void App_FailuresProcessing(object sender, FailuresProcessingEventArgs e)
		{
			FailuresAccessor failuresAccessor = e.GetFailuresAccessor();
			IList<FailureMessageAccessor> failureMessages = failuresAccessor.GetFailureMessages();

			// Continue stands unless an error below is resolved, which asks for the commit.
			e.SetProcessingResult(FailureProcessingResult.Continue);
			foreach (FailureMessageAccessor failureMessageAccessor in failureMessages)
			{
				if (failureMessageAccessor.GetSeverity() == FailureSeverity.Warning)
				{
					failuresAccessor.DeleteWarning(failureMessageAccessor);
				}
				else
				{
					failuresAccessor.ResolveFailure(failureMessageAccessor);
					e.SetProcessingResult(FailureProcessingResult.ProceedWithCommit);
				}
			}
		}



		/// <summary>
		/// Revit uses this name to identify the handler.
		/// </summary>
		string Autodesk.Revit.UI.IExternalEventHandler.GetName()
		{
			return "RemakeThumbnailEventHandler";
		}

		#endregion
	}

	#endregion
}
