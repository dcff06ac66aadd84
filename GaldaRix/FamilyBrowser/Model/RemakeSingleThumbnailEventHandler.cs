/*
 * Regenerates the thumbnail of the single family file selected in the browser, run by Revit as an
 * external event. Execute records which family documents are open and the running Revit version,
 * builds a FamilyFilePreProcessedInfo for the selected path, and marks files saved in older or
 * unreadable versions as processable. UpgradeFiles hooks the failure handler and hands that info
 * to ProcessFile. ProcessFile opens the family with auditing, lets ProcessDocument run
 * PreviewManager and read the new image back, then removes backup files next to it. Failures go
 * through ConvertToFailedFile, which stores the reason on the same info object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using GaldaRix.Controls;
using Filemanager;
using GaldaRix.ViewModel;
using Notification.Wpf;
using ricaun.Revit.UI.StatusBar;
using WT.Revit;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Document = Autodesk.Revit.DB.Document;

namespace GaldaRix.FamilyBrowser.Model
{
	#region MyRegion

	class RemakeSingleThumbnailEventHandler : Autodesk.Revit.UI.IExternalEventHandler
	{
		#region props

		/// <summary>
		/// Info for the file being remade. Execute sets it and UpgradeFiles reads it, so
		/// UpgradeFiles must only run after Execute has filled it.
		/// </summary>
		public FamilyFilePreProcessedInfo FamilyFileInfoToUpgrade;

		/// <summary>
		/// Paths of the family documents open in Revit when Execute starts. ProcessDocument
		/// compares against this list to tell PreviewManager that the file is already open.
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

			// Only family documents are listed and project documents are skipped. The list stays
			// empty when nothing is open.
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
			// If VersionNumber doesn't parse, TryParse writes 0 into revitVersion, and that 0 is
			// then stored and used in the comparisons below.
			int.TryParse(RevitApp.UiApp.Application.VersionNumber, out revitVersion);
			CurrentRevitVersion = revitVersion;

			string file = FamilyBrowserVM.ItemToUpgradeThumbnail.FilePath;
			FamilyFileInfoToUpgrade = FamilyFilePreProcessedInfo.CreateFamilyFileInfo(file, revitVersion, false);

			// A null info is the only case that reaches the failure message box below.
			if (FamilyFileInfoToUpgrade != null)
			{
				// Files with either of these causes would otherwise be refused. Setting both flags
				// keeps ProcessFile from routing them to ConvertToFailedFile. IsAllowed is raised
				// only when the saved version differs from the running one.
				if (FamilyFileInfoToUpgrade.CantProcessCause == CantBeProcessedCause.SavedInPreviousVersion ||
				    FamilyFileInfoToUpgrade.CantProcessCause == CantBeProcessedCause.FileVersionCouldntBeObtained)
				{
					FamilyFileInfoToUpgrade.CanBeProcessed = true;
					FamilyFileInfoToUpgrade.WillBeProcessed = true;
					if (FamilyFileInfoToUpgrade.RevitVersionThatFileWasSavedIn != CurrentRevitVersion)
					{
						FamilyFileInfoToUpgrade.IsAllowed = true;
					}
				}

				UpgradeFiles();

				// Raising the FamilyFilter change makes bindings on the ribbon's view model
				// re-read the filtered list after the thumbnail changed.
				Ribbon.FamilyBrowserVM.OnPropertyChanged("FamilyFilter");

				var notificationManager = new NotificationManager();

				// The success toast follows whenever an info object was created. A failure
				// recorded inside ProcessFile only lands in NotProcessedReason.
				notificationManager.Show(
					"GaldaRix",
					"Successfully remake family thumbnail.",
					NotificationType.Success);
			}
			else
			{
				System.Windows.MessageBox.Show($"Remade family thumbnail failed.");
			}
		}



		private void UpgradeFiles()
		{
			// The handler is subscribed only around the open, so warnings and errors raised while
			// the family is opened go to App_FailuresProcessing. It is removed again once
			// ProcessFile returns.
			RevitApp.UiApp.Application.FailuresProcessing += App_FailuresProcessing;

			using (var openOptions = new OpenOptions())
			{
				openOptions.Audit = true;
				openOptions.AllowOpeningLocalByWrongUser = true;

				ProcessFile(openOptions, FamilyFileInfoToUpgrade, true);
			}

			RevitApp.UiApp.Application.FailuresProcessing -= App_FailuresProcessing;
		}


		private void ProcessFile(OpenOptions openOptions, FamilyFilePreProcessedInfo currentFamilyFileInfo, bool showUpgraded = false)
		{
			// A file that no longer exists is skipped without recording any failure reason.
			if (!File.Exists(currentFamilyFileInfo.FileName))
				return;


			string currentPath = Path.GetDirectoryName(currentFamilyFileInfo.FileName);

			// The original path is kept for opening, because FileName is rewritten just below.
			var pathToOpen = currentFamilyFileInfo.FileName;


			using (PreviewManager previewManager = new PreviewManager(false))
			{
				// find out path details
				string additionSlash = @"\";

				// This avoids a doubled separator. "C:\Lib" plus "Door" gives "C:\Lib\Door.rfa",
				// while GetDirectoryName of a file at a drive root returns "C:\", giving
				// "C:\Door.rfa".
				if (currentPath.LastOrDefault() == '\\')
				{
					additionSlash = "";
				}

				currentFamilyFileInfo.FileName = currentPath + additionSlash + currentFamilyFileInfo.NameWithoutTrim + @".rfa";
				currentFamilyFileInfo.FileName.Replace("\\\\", "\\");

				using (var filePath = new FilePath(pathToOpen))
				{
					// Both flags must be true for the file to be opened. If either is false, the
					// stored CantBeProcessedReason is recorded as the failure.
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
							// The document is closed explicitly and then disposed by the using
							// block.
							using (var openedFamilyDoc =
							RevitApp.UiApp.Application.OpenDocumentFile(filePath, openOptions))
						{
							ProcessDocument(openedFamilyDoc, previewManager, showUpgraded, currentPath, currentFamilyFileInfo);
							openedFamilyDoc.Close();
						}

						// Backups are removed only after a successful open. This still runs when
						// ProcessDocument recorded a failure, because ProcessDocument catches its
						// own exceptions.
						DeleteBackUpFilesIfNeeded(currentFamilyFileInfo.NameWithoutTrim, currentPath);
						}
						catch (Exception ex)
						{
							// Any exception from opening or from backup deletion keeps its message
							// as the failure reason.
							currentFamilyFileInfo.CantBeProcessedReason = ex.Message;
							ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);
						}
					}
				}
			}
		}


		/// <summary>
		/// Skips read-only documents, then runs PreviewManager on the open family and reads the
		/// image from the file at FileName, the path ProcessFile rebuilt from the folder and
		/// NameWithoutTrim.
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

				// True when the same path was open in Revit before Execute ran. It is passed as
				// PreviewManager.Execute's last argument.
				bool isFileInUse = files != null && Array.Exists(files, a => a == currentFamilyDoc.PathName);

				previewManager.Execute(currentFamilyDoc, currentPath, true, true, isFileInUse);

				// The cast throws InvalidCastException if the info is not a
				// FamilyFileProcessedInfo at runtime.
				var currentFileInfo = (FamilyFileProcessedInfo)currentFamilyFileInfo;
				currentFileInfo.FileCategory = currentFamilyDoc.OwnerFamily.FamilyCategory.Name;

				Storage storage = new Storage(currentFileInfo.FileName);
				currentFileInfo.Image = Utils.Images.GetBitmapFromStorage(storage);
				currentFileInfo.Processed = true;

				// This is true only when settings exist and IsOverride is true; null settings give
				// false.
				currentFileInfo.IsOverriddernSettingUsed = previewManager.GaldarixSettings?.IsOverride == true;

				// Pushes the new image onto the selected browser item so its preview changes
				// without a folder reload.
				FamilyBrowserVM.ItemToUpgradeThumbnail.ImgSource = currentFileInfo.Image;
			}
			catch (Exception ex)
			{
				currentFamilyFileInfo.CantBeProcessedReason = ex.Message;
				ConvertToFailedFile(currentFamilyFileInfo, currentFamilyFileInfo.CantBeProcessedReason);
			}
		}


		private void DeleteBackUpFilesIfNeeded(Document currentFamilyDoc, string currentPath)
		{
			var filesToDelete = Directory.GetFiles(currentPath).Where(x => Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(x)) == Path.GetFileNameWithoutExtension(currentFamilyDoc.PathName) && FamilyFilePreProcessedInfo.IsBackUpFile(x));

			foreach (var file in filesToDelete)
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Deletes the family's own backups in the folder: files that IsBackUpFile accepts and
		/// whose name less its two suffixes ("Door.0001.rfa" gives "Door") is the family name.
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
					// Warnings are deleted, not resolved, and leave the processing result at
					// Continue.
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
			return "RemakeSingleThumbnailEventHandler";
		}

		#endregion
	}

	#endregion
}
