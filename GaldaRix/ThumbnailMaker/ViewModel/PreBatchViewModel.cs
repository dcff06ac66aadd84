/*
 * Holds the bindable state of a multi-step batch dialog: family file lists, progress numbers,
 * show/hide and enable flags, label texts, radio choices and commands. Every setter compares the
 * new value with the stored one and raises PropertyChanged only on a change. IsCheckUpgrade runs
 * checkUpgrade_Click from its setter, and checking RadioOpenedIsCheck switches the save choice to
 * overwrite. During a run, UpdateFamilyFileStatus pushes progress and makes the dialog refresh on
 * its own thread. At the end, JobCompleted moves to the Finished context, relabels the buttons and
 * writes a "Processed X of Y" summary whose time text comes from ConfigureElapsedTime.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GaldaRix.Controls;
using GaldaRix.Managers;
using GaldaRix.ThumbnailMaker.View;
using CommunityToolkit.Mvvm.ComponentModel;

#pragma warning disable CS8625

namespace GaldaRix.ThumbnailMaker.ViewModel;

public partial class PreBatchViewModel : ObservableObject
{
	private IList<FamilyFilePreProcessedInfo> _FamilyFileInfoList;

	public IList<FamilyFilePreProcessedInfo> FamilyFileInfoList
	{
		get => _FamilyFileInfoList;
		set
		{
			// Equals(a, b) is object.Equals: true when both are null or are the same instance,
			// otherwise a.Equals(b) decides, so a different list with the same items still raises
			// a notification.
			if (Equals(_FamilyFileInfoList, value)) return;
			_FamilyFileInfoList = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Families queued for the run. JobCompleted counts the entries that have both IsAllowed and
	/// WillBeProcessed, so this must be non-null by then.
	/// </summary>
	private ObservableCollection<FamilyFilePreProcessedInfo> _FamilyToProcess;
	public ObservableCollection<FamilyFilePreProcessedInfo> FamilyToProcess
	{
		get
		{
			return _FamilyToProcess;
		}
		set
		{
			// Only replacing the whole collection goes through here; adding or removing items
			// raises the collection's own CollectionChanged instead.
			if (_FamilyToProcess != value)
			{
				_FamilyToProcess = value;
				// The name is passed as a string, so renaming the property means updating this
				// literal too. The setters that call OnPropertyChanged() with no argument get the
				// caller's name filled in.
				OnPropertyChanged("FamilyToProcess");
			}
		}
	}

	private IList<FamilyFilePreProcessedInfo> _FamilyCantBeProcess;

	public IList<FamilyFilePreProcessedInfo> FamilyCantBeProcess
	{
		get => _FamilyCantBeProcess;
		set
		{
			if (Equals(_FamilyCantBeProcess, value)) return;
			_FamilyCantBeProcess = value;
			OnPropertyChanged();
		}
	}

	private ObservableCollection<FamilyFilePreProcessedInfo>? _SelectedFilesToProcess;

	public ObservableCollection<FamilyFilePreProcessedInfo>? SelectedFilesToProcess
	{
		get => _SelectedFilesToProcess;
		set
		{
			if (Equals(_SelectedFilesToProcess, value)) return;
			_SelectedFilesToProcess = value;
			OnPropertyChanged();
		}
	}

	private BatchController? _BatchController;

	public BatchController? BatchController
	{
		get => _BatchController;
		set
		{
			if (Equals(_BatchController, value)) return;
			_BatchController = value;
			OnPropertyChanged();
		}
	}
	
	/// <summary>
	/// Timing source for the summary. It can be null when JobCompleted runs, in which case
	/// ConfigureElapsedTime creates one.
	/// </summary>
	private Stopwatch? _StopWatch;

	public Stopwatch? StopWatch
	{
		get => _StopWatch;
		set
		{
			if (Equals(_StopWatch, value)) return;
			_StopWatch = value;
			OnPropertyChanged();
		}
	}
	
	/// <summary>
	/// JobCompleted copies this into ProgressBarValue when the run was not cancelled, so it should
	/// equal the number of files the run covers.
	/// </summary>
	private int _MaximumFiles;

	public int MaximumFiles
	{
		get => _MaximumFiles;
		set
		{
			if (_MaximumFiles == value) return;
			_MaximumFiles = value;
			OnPropertyChanged();
		}
	}
	
	private int _NumberOfTotalFiles;

	public int NumberOfTotalFiles
	{
		get => _NumberOfTotalFiles;
		set
		{
			if (_NumberOfTotalFiles == value) return;
			_NumberOfTotalFiles = value;
			OnPropertyChanged();
		}
	}
	
	private int _CurrentRevitVersion;

	public int CurrentRevitVersion
	{
		get => _CurrentRevitVersion;
		set
		{
			if (_CurrentRevitVersion == value) return;
			_CurrentRevitVersion = value;
			OnPropertyChanged();
		}
	}
	
	private string[]? _OpenedFamilyDocuments;

	public string[]? OpenedFamilyDocuments
	{
		get => _OpenedFamilyDocuments;
		set
		{
			// For arrays, Equals compares references, so assigning a new array with the same paths
			// still notifies.
			if (Equals(_OpenedFamilyDocuments, value)) return;
			_OpenedFamilyDocuments = value;
			OnPropertyChanged();
		}
	}

	private string _SourceFamilyFolder = string.Empty;
	public string SourceFamilyFolder
	{
		get
		{
			return _SourceFamilyFolder;
		}
		set
		{
			// String != compares text, so assigning the same folder path again raises nothing.
			if (_SourceFamilyFolder != value)
			{
				_SourceFamilyFolder = value;
				OnPropertyChanged("SourceFamilyFolder");
			}
		}
	}

	private string _TargetFamilyFolder = string.Empty;
	public string TargetFamilyFolder
	{
		get
		{
			return _TargetFamilyFolder;
		}
		set
		{
			if (_TargetFamilyFolder != value)
			{
				_TargetFamilyFolder = value;
				OnPropertyChanged("TargetFamilyFolder");
			}
		}
	}
	
	/// <summary>
	/// JobCompleted sets this to BatchContext.Finished before it changes any button or text.
	/// </summary>
	private BatchContext _currentContext;

	public BatchContext currentContext
	{
		get => _currentContext;
		set
		{
			if (_currentContext == value) return;
			_currentContext = value;
			OnPropertyChanged();
		}
	}
	
	/// <summary>
	/// JobCompleted reads this to decide whether the summary reports the progress actually reached
	/// or the full MaximumFiles.
	/// </summary>
	private bool _ProcessCancelled = false;
	public bool ProcessCancelled
	{
		get
		{
			return _ProcessCancelled;
		}
		set
		{
			if (_ProcessCancelled != value)
			{
				_ProcessCancelled = value;
				OnPropertyChanged("ProcessCancelled");
			}
		}
	}

	private bool _IsCheckAudit = false;
	public bool IsCheckAudit
	{
		get
		{
			return _IsCheckAudit;
		}
		set
		{
			if (_IsCheckAudit != value)
			{
				_IsCheckAudit = value;
				OnPropertyChanged("IsCheckAudit");
			}
		}
	}

	private bool _IsCheckUpgrade = false;
	public bool IsCheckUpgrade
	{
		get
		{
			return _IsCheckUpgrade;
		}
		set
		{
			// Both checking and unchecking run the command below.
			if (_IsCheckUpgrade != value)
			{
				_IsCheckUpgrade = value;
				OnPropertyChanged("IsCheckUpgrade");
				// Runs after the field and notification are updated, so the command sees the new
				// value. Execute is called directly with the view model as parameter and without a
				// CanExecute check. If no command is assigned, the null-conditional call skips it.
				this.checkUpgrade_Click?.Execute(this);
			}
		}
	}

	/// <summary>
	/// Starting state: the choose grid is shown, while the preview and processing grids start
	/// hidden.
	/// </summary>
	private bool _GridChooseVisible = true;
	public bool GridChooseVisible
	{
		get
		{
			return _GridChooseVisible;
		}
		set
		{
			if (_GridChooseVisible != value)
			{
				_GridChooseVisible = value;
				OnPropertyChanged("GridChooseVisible");
			}
		}
	}

	private bool _GridPreviewFilesVisible = false;
	public bool GridPreviewFilesVisible
	{
		get
		{
			return _GridPreviewFilesVisible;
		}
		set
		{
			if (_GridPreviewFilesVisible != value)
			{
				_GridPreviewFilesVisible = value;
				OnPropertyChanged("GridPreviewFilesVisible");
			}
		}
	}

	private bool _GridProcessingFilesVisible = false;
	public bool GridProcessingFilesVisible
	{
		get
		{
			return _GridProcessingFilesVisible;
		}
		set
		{
			if (_GridProcessingFilesVisible != value)
			{
				_GridProcessingFilesVisible = value;
				OnPropertyChanged("GridProcessingFilesVisible");
			}
		}
	}

	private bool _BtnCheckProcessFilesVisible = false;
	public bool BtnCheckProcessFilesVisible
	{
		get
		{
			return _BtnCheckProcessFilesVisible;
		}
		set
		{
			if (_BtnCheckProcessFilesVisible != value)
			{
				_BtnCheckProcessFilesVisible = value;
				OnPropertyChanged("BtnCheckProcessFilesVisible");
			}
		}
	}

	private bool _BtnCheckNotProcessFilesVisible = false;
	public bool BtnCheckNotProcessFilesVisible
	{
		get
		{
			return _BtnCheckNotProcessFilesVisible;
		}
		set
		{
			if (_BtnCheckNotProcessFilesVisible != value)
			{
				_BtnCheckNotProcessFilesVisible = value;
				OnPropertyChanged("BtnCheckNotProcessFilesVisible");
			}
		}
	}

	private bool _BtnBackIsVisible = false;
	public bool BtnBackIsVisible
	{
		get
		{
			return _BtnBackIsVisible;
		}
		set
		{
			if (_BtnBackIsVisible != value)
			{
				_BtnBackIsVisible = value;
				OnPropertyChanged("BtnBackIsVisible");
			}
		}
	}

	private bool _BtnSettingOverridesVisible = false;
	public bool BtnSettingOverridesVisible
	{
		get
		{
			return _BtnSettingOverridesVisible;
		}
		set
		{
			if (_BtnSettingOverridesVisible != value)
			{
				_BtnSettingOverridesVisible = value;
				OnPropertyChanged("BtnSettingOverridesVisible");
			}
		}
	}

	private bool _BtnSettingOverridesIsEnabled = false;
	public bool BtnSettingOverridesIsEnabled
	{
		get
		{
			return _BtnSettingOverridesIsEnabled;
		}
		set
		{
			if (_BtnSettingOverridesIsEnabled != value)
			{
				_BtnSettingOverridesIsEnabled = value;
				OnPropertyChanged("BtnSettingOverridesIsEnabled");
			}
		}
	}

	private bool _BtnBackIsEnabled = false;
	public bool BtnBackIsEnabled
	{
		get
		{
			return _BtnBackIsEnabled;
		}
		set
		{
			if (_BtnBackIsEnabled != value)
			{
				_BtnBackIsEnabled = value;
				OnPropertyChanged("BtnBackIsEnabled");
			}
		}
	}

	private bool _BtnCheckProcessFilesIsEnabled = false;
	public bool BtnCheckProcessFilesIsEnabled
	{
		get
		{
			return _BtnCheckProcessFilesIsEnabled;
		}
		set
		{
			if (_BtnCheckProcessFilesIsEnabled != value)
			{
				_BtnCheckProcessFilesIsEnabled = value;
				OnPropertyChanged("BtnCheckProcessFilesIsEnabled");
			}
		}
	}

	private bool _BtnCheckNotProcessFilesIsEnabled = false;
	public bool BtnCheckNotProcessFilesIsEnabled
	{
		get
		{
			return _BtnCheckNotProcessFilesIsEnabled;
		}
		set
		{
			if (_BtnCheckNotProcessFilesIsEnabled != value)
			{
				_BtnCheckNotProcessFilesIsEnabled = value;
				OnPropertyChanged("BtnCheckNotProcessFilesIsEnabled");
			}
		}
	}

	/// <summary>
	/// Held as a double for progress-bar binding. UpdateFamilyFileStatus fills it from an int, and
	/// JobCompleted prints it, so whole numbers show without decimals, e.g. "12".
	/// </summary>
	private double _ProgressBarValue;

	public double ProgressBarValue
	{
		get
		{
			return _ProgressBarValue;
		}
		set
		{
			if (_ProgressBarValue != value)
			{
				_ProgressBarValue = value;
				OnPropertyChanged("ProgressBarValue");
			}
		}
	}

	private double _ProgressBarMaximum;

	public double ProgressBarMaximum
	{
		get
		{
			return _ProgressBarMaximum;
		}
		set
		{
			if (_ProgressBarMaximum != value)
			{
				_ProgressBarMaximum = value;
				OnPropertyChanged("ProgressBarMaximum");
			}
		}
	}

	/// <summary>
	/// JobCompleted changes this to "New Batch" and makes the button visible.
	/// </summary>
	private string _BtnBackContent = "Back";
	public string BtnBackContent
	{
		get
		{
			return _BtnBackContent;
		}
		set
		{
			if (_BtnBackContent != value)
			{
				_BtnBackContent = value;
				OnPropertyChanged("BtnBackContent");
			}
		}
	}

	/// <summary>
	/// JobCompleted changes this to "OK" and enables the button.
	/// </summary>
	private string _BtnNextContent = "Next";
	public string BtnNextContent
	{
		get
		{
			return _BtnNextContent;
		}
		set
		{
			if (_BtnNextContent != value)
			{
				_BtnNextContent = value;
				OnPropertyChanged("BtnNextContent");
			}
		}
	}

	private bool _BtnNextIsEnabled = false;
	public bool BtnNextIsEnabled
	{
		get
		{
			return _BtnNextIsEnabled;
		}
		set
		{
			if (_BtnNextIsEnabled != value)
			{
				_BtnNextIsEnabled = value;
				OnPropertyChanged("BtnNextIsEnabled");
			}
		}
	}

	/// <summary>
	/// JobCompleted sets this flag and TxtOverrideLabelIsVisible to true. The similarly named
	/// TxtOverrideSymbolVisible and TxtOverrideLabelVisible are separate properties that it leaves
	/// unchanged.
	/// </summary>
	private bool _TxtOverrideSymbolIsVisible = false;

	public bool TxtOverrideSymbolIsVisible
	{
		get
		{
			return _TxtOverrideSymbolIsVisible;
		}
		set
		{
			if (_TxtOverrideSymbolIsVisible != value)
			{
				_TxtOverrideSymbolIsVisible = value;
				OnPropertyChanged("TxtOverrideSymbolIsVisible");
			}
		}
	}

	private bool _TxtOverrideLabelIsVisible = false;

	public bool TxtOverrideLabelIsVisible
	{
		get
		{
			return _TxtOverrideLabelIsVisible;
		}
		set
		{
			if (_TxtOverrideLabelIsVisible != value)
			{
				_TxtOverrideLabelIsVisible = value;
				OnPropertyChanged("TxtOverrideLabelIsVisible");
			}
		}
	}

	private bool _TxtOverrideSymbolVisible = false;

	public bool TxtOverrideSymbolVisible
	{
		get
		{
			return _TxtOverrideSymbolVisible;
		}
		set
		{
			if (_TxtOverrideSymbolVisible != value)
			{
				_TxtOverrideSymbolVisible = value;
				OnPropertyChanged("TxtOverrideSymbolVisible");
			}
		}
	}

	private bool _TxtOverrideLabelVisible = false;

	public bool TxtOverrideLabelVisible
	{
		get
		{
			return _TxtOverrideLabelVisible;
		}
		set
		{
			if (_TxtOverrideLabelVisible != value)
			{
				_TxtOverrideLabelVisible = value;
				OnPropertyChanged("TxtOverrideLabelVisible");
			}
		}
	}

	/// <summary>
	/// Receives the final summary built in JobCompleted, e.g. "Processed 12 of 40 in 01:05
	/// minutes".
	/// </summary>
	private string _TxtProcessingContent = string.Empty;
	public string TxtProcessingContent
	{
		get
		{
			return _TxtProcessingContent;
		}
		set
		{
			if (_TxtProcessingContent != value)
			{
				_TxtProcessingContent = value;
				OnPropertyChanged("TxtProcessingContent");
			}
		}
	}

	private string _TxtCheckedFilesContent = string.Empty;
	public string TxtCheckedFilesContent
	{
		get
		{
			return _TxtCheckedFilesContent;
		}
		set
		{
			if (_TxtCheckedFilesContent != value)
			{
				_TxtCheckedFilesContent = value;
				OnPropertyChanged("TxtCheckedFilesContent");
			}
		}
	}

	private string _TxtReadyFilesContent = string.Empty;
	public string TxtReadyFilesContent
	{
		get
		{
			return _TxtReadyFilesContent;
		}
		set
		{
			if (_TxtReadyFilesContent != value)
			{
				_TxtReadyFilesContent = value;
				OnPropertyChanged("TxtReadyFilesContent");
			}
		}
	}

	private string _TxtReadyFilesCompText = string.Empty;
	public string TxtReadyFilesCompText
	{
		get
		{
			return _TxtReadyFilesCompText;
		}
		set
		{
			if (_TxtReadyFilesCompText != value)
			{
				_TxtReadyFilesCompText = value;
				OnPropertyChanged("TxtReadyFilesCompText");
			}
		}
	}

	private string _TxtReadyFilesCompContent = string.Empty;
	public string TxtReadyFilesCompContent
	{
		get
		{
			return _TxtReadyFilesCompContent;
		}
		set
		{
			if (_TxtReadyFilesCompContent != value)
			{
				_TxtReadyFilesCompContent = value;
				OnPropertyChanged("TxtReadyFilesCompContent");
			}
		}
	}

	private string _LblTotalNumberOfFilesText = string.Empty;
	public string LblTotalNumberOfFilesText
	{
		get
		{
			return _LblTotalNumberOfFilesText;
		}
		set
		{
			if (_LblTotalNumberOfFilesText != value)
			{
				_LblTotalNumberOfFilesText = value;
				OnPropertyChanged("LblTotalNumberOfFilesText");
			}
		}
	}

	private string _TxtReadOnlyCompText = string.Empty;
	public string TxtReadOnlyCompText
	{
		get
		{
			return _TxtReadOnlyCompText;
		}
		set
		{
			if (_TxtReadOnlyCompText != value)
			{
				_TxtReadOnlyCompText = value;
				OnPropertyChanged("TxtReadOnlyCompText");
			}
		}
	}

	private string _TxtReadOnlyText = string.Empty;

	public string TxtReadOnlyText
	{
		get
		{
			return _TxtReadOnlyText;
		}
		set
		{
			if (_TxtReadOnlyText != value)
			{
				_TxtReadOnlyText = value;
				OnPropertyChanged("TxtReadOnlyText");
			}
		}
	}

	private string _TxtEarlierVersionCompText = string.Empty;
	public string TxtEarlierVersionCompText
	{
		get
		{
			return _TxtEarlierVersionCompText;
		}
		set
		{
			if (_TxtEarlierVersionCompText != value)
			{
				_TxtEarlierVersionCompText = value;
				OnPropertyChanged("TxtEarlierVersionCompText");
			}
		}
	}

	private string _CheckUpgradeContent = string.Empty;

	public string CheckUpgradeContent
	{
		get
		{
			return _CheckUpgradeContent;
		}
		set
		{
			if (_CheckUpgradeContent != value)
			{
				_CheckUpgradeContent = value;
				OnPropertyChanged("CheckUpgradeContent");
			}
		}
	}

	private string _TxtEarlierVersionText = string.Empty;
	public string TxtEarlierVersionText
	{
		get
		{
			return _TxtEarlierVersionText;
		}
		set
		{
			if (_TxtEarlierVersionText != value)
			{
				_TxtEarlierVersionText = value;
				OnPropertyChanged("TxtEarlierVersionText");
			}
		}
	}

	private string _TxtLaterVersionText = string.Empty;
	public string TxtLaterVersionText
	{
		get
		{
			return _TxtLaterVersionText;
		}
		set
		{
			if (_TxtLaterVersionText != value)
			{
				_TxtLaterVersionText = value;
				OnPropertyChanged("TxtLaterVersionText");
			}
		}
	}

	private string _TxtLaterVersionCompText = string.Empty;
	public string TxtLaterVersionCompText
	{
		get
		{
			return _TxtLaterVersionCompText;
		}
		set
		{
			if (_TxtLaterVersionCompText != value)
			{
				_TxtLaterVersionCompText = value;
				OnPropertyChanged("TxtLaterVersionCompText");
			}
		}
	}

	private string _TxtProcessingText = string.Empty;
	public string TxtProcessingText
	{
		get
		{
			return _TxtProcessingText;
		}
		set
		{
			if (_TxtProcessingText != value)
			{
				_TxtProcessingText = value;
				OnPropertyChanged("TxtProcessingText");
			}
		}
	}

	private bool _StackReadOnlyVisible = true;
	public bool StackReadOnlyVisible
	{
		get
		{
			return _StackReadOnlyVisible;
		}
		set
		{
			if (_StackReadOnlyVisible != value)
			{
				_StackReadOnlyVisible = value;
				OnPropertyChanged("StackReadOnlyVisible");
			}
		}
	}

	private bool _StackEarlierVersionVisible = true;
	public bool StackEarlierVersionVisible
	{
		get
		{
			return _StackEarlierVersionVisible;
		}
		set
		{
			if (_StackEarlierVersionVisible != value)
			{
				_StackEarlierVersionVisible = value;
				OnPropertyChanged("StackEarlierVersionVisible");
			}
		}
	}

	private bool _StackLaterVersionVisible = true;

	public bool StackLaterVersionVisible
	{
		get
		{
			return _StackLaterVersionVisible;
		}
		set
		{
			if (_StackLaterVersionVisible != value)
			{
				_StackLaterVersionVisible = value;
				OnPropertyChanged("StackLaterVersionVisible");
			}
		}
	}

	private bool _RadioOpenedIsCheck = true;

	public bool RadioOpenedIsCheck
	{
		get
		{
			return _RadioOpenedIsCheck;
		}
		set
		{
			if (_RadioOpenedIsCheck != value)
			{
				_RadioOpenedIsCheck = value;
				// Families open in Revit are saved in place: the new-folder choice goes with the
				// folder source only.
				if (value)
				{
					// These go through the other properties' setters, so both raise their own
					// notifications, and they do so before this property's notification.
					// Unchecking this radio leaves the save choices unchanged.
					RadioSaveNewLocationIsCheck = false;
					RadioSaveOverWriteIsCheck = true;
				}
				OnPropertyChanged("RadioOpenedIsCheck");
			}
		}
	}

	private bool _RadioBatchIsCheck = false;
	/// <summary>
	/// Its setter has no side effects, so checking it does not clear RadioOpenedIsCheck here.
	/// </summary>
	public bool RadioBatchIsCheck
	{
		get
		{
			return _RadioBatchIsCheck;
		}
		set
		{
			if (_RadioBatchIsCheck != value)
			{
				_RadioBatchIsCheck = value;
				OnPropertyChanged("RadioBatchIsCheck");
			}
		}
	}

	private bool _RadioSaveOverWriteIsCheck = true;

	/// <summary>
	/// Starts as true to match RadioOpenedIsCheck, which is also true at start and implies saving
	/// in place.
	/// </summary>
	public bool RadioSaveOverWriteIsCheck
	{
		get
		{
			return _RadioSaveOverWriteIsCheck;
		}
		set
		{
			if (_RadioSaveOverWriteIsCheck != value)
			{
				_RadioSaveOverWriteIsCheck = value;
				OnPropertyChanged("RadioSaveOverWriteIsCheck");
			}
		}
	}

	private bool _IsBackUp = false;
	public bool IsBackUp
	{
		get
		{
			return _IsBackUp;
		}
		set
		{
			if (_IsBackUp != value)
			{
				_IsBackUp = value;
				OnPropertyChanged("IsBackUp");
			}
		}
	}

	private bool _RadioSaveNewLocationIsCheck = false;

	public bool RadioSaveNewLocationIsCheck
	{
		get
		{
			return _RadioSaveNewLocationIsCheck;
		}
		set
		{
			if (_RadioSaveNewLocationIsCheck != value)
			{
				_RadioSaveNewLocationIsCheck = value;
				OnPropertyChanged("RadioSaveNewLocationIsCheck");
			}
		}
	}

	private bool _IsShowGridChoose = true;

	public bool IsShowGridChoose
	{
		get
		{
			return _IsShowGridChoose;
		}
		set
		{
			if (_IsShowGridChoose != value)
			{
				_IsShowGridChoose = value;
				OnPropertyChanged("IsShowGridChoose");
			}
		}
	}

	private bool _IsShowGridPreviewFiles = false;

	public bool IsShowGridPreviewFiles
	{
		get
		{
			return _IsShowGridPreviewFiles;
		}
		set
		{
			if (_IsShowGridPreviewFiles != value)
			{
				_IsShowGridPreviewFiles = value;
				OnPropertyChanged("IsShowGridPreviewFiles");
			}
		}
	}

	private bool _IsShowGridProcessing = false;

	public bool IsShowGridProcessing
	{
		get
		{
			return _IsShowGridProcessing;
		}
		set
		{
			if (_IsShowGridProcessing != value)
			{
				_IsShowGridProcessing = value;
				OnPropertyChanged("IsShowGridProcessing");
			}
		}
	}

	private string _BtnBrowseContent = "Browse ...";

	public string BtnBrowseContent
	{
		get
		{
			return _BtnBrowseContent;
		}
		set
		{
			if (_BtnBrowseContent != value)
			{
				_BtnBrowseContent = value;
				OnPropertyChanged("BtnBrowseContent");
			}
		}
	}

	private string _BtnDestBrowseContent = "Browse ...";

	public string BtnDestBrowseContent
	{
		get
		{
			return _BtnDestBrowseContent;
		}
		set
		{
			if (_BtnDestBrowseContent != value)
			{
				_BtnDestBrowseContent = value;
				OnPropertyChanged("BtnDestBrowseContent");
			}
		}
	}

	private BitmapSource _ImgReadyFilesSource;
	public BitmapSource ImgReadyFilesSource
	{
		get
		{
			return _ImgReadyFilesSource;
		}
		set
		{
			if (!Equals(_ImgReadyFilesSource, value))
			{
				_ImgReadyFilesSource = value;
				OnPropertyChanged("ImgReadyFilesSource");
			}
		}
	}
	
	private ICommand? _btnBrowse_Click;

	/// <summary>
	/// All commands have internal setters, so only code in this assembly can assign them; views
	/// bind to the getters.
	/// </summary>
	public ICommand? btnBrowse_Click
	{
		get => _btnBrowse_Click;
		internal set
		{
			if (Equals(_btnBrowse_Click, value)) return;
			_btnBrowse_Click = value;
			OnPropertyChanged();
		}
	}

	private ICommand? _btnDestBrowse_Click;

	public ICommand? btnDestBrowse_Click
	{
		get => _btnDestBrowse_Click;
		internal set
		{
			if (Equals(_btnDestBrowse_Click, value)) return;
			_btnDestBrowse_Click = value;
			OnPropertyChanged();
		}
	}

	private ICommand? _btnNext_Click;

	public ICommand? btnNext_Click
	{
		get => _btnNext_Click;
		internal set
		{
			if (Equals(_btnNext_Click, value)) return;
			_btnNext_Click = value;
			OnPropertyChanged();
		}
	}

	private ICommand? _GoBackCmd;

	public ICommand? GoBackCmd
	{
		get => _GoBackCmd;
		internal set
		{
			if (Equals(_GoBackCmd, value)) return;
			_GoBackCmd = value;
			OnPropertyChanged();
		}
	}
	
	private ICommand? _checkUpgrade_Click;

	/// <summary>
	/// Besides being bindable, this is run from the IsCheckUpgrade setter whenever that flag
	/// changes.
	/// </summary>
	public ICommand? checkUpgrade_Click
	{
		get => _checkUpgrade_Click;
		internal set
		{
			if (Equals(_checkUpgrade_Click, value)) return;
			_checkUpgrade_Click = value;
			OnPropertyChanged();
		}
	}

	#region Methods

	/// <summary>
	/// Sets the progress value, then blocks until dialog.UpdateStatus has run on the dialog's
	/// dispatcher thread. Background priority is lower than WPF's Render priority, so pending
	/// layout and render work for the new value is processed before UpdateStatus runs.
	/// </summary>
	public void UpdateFamilyFileStatus(int progress, BatchDialog dialog)
	{
		ProgressBarValue = progress;
		dialog.Dispatcher.Invoke(new BatchDialog.ProgressGaldaRixDelegate(dialog.UpdateStatus), DispatcherPriority.Background);
	}

	/// <summary>
	/// Switches the dialog to its finished state and writes the summary line. It is meant to run
	/// once after the batch loop ends, cancelled or not.
	/// </summary>
	internal void JobCompleted()
	{
		currentContext = BatchContext.Finished;

		BtnBackIsVisible = true;
		BtnBackContent = "New Batch";
		BtnNextContent = "OK";
		BtnNextIsEnabled = true;

		TxtOverrideSymbolIsVisible = true;
		TxtOverrideLabelIsVisible = true;

		// Computed before the branch because it stops the stopwatch, which fixes the reported time
		// at this point.
		string text = ConfigureElapsedTime();

		if (ProcessCancelled)
		{
			// After a cancel, the first number is the progress reached and the second is the count
			// of FamilyToProcess entries with IsAllowed and WillBeProcessed. For example, 12 done
			// of 40 eligible after 65 seconds gives "Processed 12 of 40 in 01:05 minutes".
			TxtProcessingContent = string.Format("Processed {0} of {1} {2}", ProgressBarValue,
				FamilyToProcess.Where(f => f.IsAllowed && f.WillBeProcessed).Count(), text);
		}
		else
		{
			// Without a cancel, the bar is forced to MaximumFiles. The second number still comes
			// from the filtered FamilyToProcess count, so the two numbers differ if MaximumFiles
			// was set to another total. If the time text is empty, the summary ends with a
			// trailing space, e.g. "Processed 40 of 40 ".
			ProgressBarValue = MaximumFiles;
			TxtProcessingContent = string.Format("Processed {0} of {1} {2}", ProgressBarValue,
				FamilyToProcess.Where(f => f.IsAllowed && f.WillBeProcessed).Count(), text);
		}
	}

	/// <summary>
	/// Stops StopWatch and turns its elapsed time into a phrase. Only the largest non-zero unit
	/// decides the format, and short runs give an empty string.
	/// </summary>
	private string ConfigureElapsedTime()
	{
		// With no stopwatch set, one is created, started and stopped at once, so the elapsed time
		// is near zero and the result is an empty string.
		if (StopWatch == null)
		{
			StopWatch = new Stopwatch();
			StopWatch.Start();
		}

		// Stopping a Stopwatch that is already stopped has no effect, so calling this twice does
		// not add time between the calls.
		StopWatch.Stop();

		TimeSpan ts = StopWatch.Elapsed;

		// Format the TimeSpan value. 
		string elapsedTime = string.Empty;

		// Hours is the hour component, 0 to 23, not TotalHours, so whole days are not shown. One
		// hour and five seconds gives "in 01:00:05 hours".
		if (ts.Hours != 0)
		{
			elapsedTime = string.Format("in {0:00}:{1:00}:{2:00} hours",
				ts.Hours, ts.Minutes, ts.Seconds);
		}
		else if (ts.Minutes != 0)
		{
			// Reached only when the hour component is 0. Three minutes exactly gives "in 03:00
			// minutes".
			elapsedTime = string.Format("in {0:00}:{1:00} minutes",
				ts.Minutes, ts.Seconds);
		}
		else if (ts.Seconds > 1)
		{
			// Requires at least 2 whole seconds. A run of 1.8 s has Seconds = 1 and leaves the
			// text empty, while 2.4 s gives "in 02 seconds".
			elapsedTime = string.Format("in {0:00} seconds", ts.Seconds);
		}

		return elapsedTime;
	}

	#endregion
}
