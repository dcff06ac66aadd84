/*
 * Drives a WPF pane that browses Revit family (.rfa) and project (.rvt) files kept in disk
 * folders. Loading a folder builds a tree of WTFolderInfo nodes from the directory structure.
 * Selecting a folder starts a background scan of its ticked folders that reads thumbnails and file
 * versions, caches each result by path in MemoryCache, and hands each accepted file to
 * FamilyFilter through the UI dispatcher. ApplyFilter later rebuilds FamilyFilter from those
 * scanned lists by name text, tick state and grouping mode without touching disk. A run of either
 * kind still in progress is cancelled and awaited before the next one of that kind starts. The
 * Favorites folder exists only in memory and in settings, and LoadedWindow must run before
 * CloseWindow will save anything.
 */
using Autodesk.Revit.UI;

using GaldaRix.FamilyBrowser.Model;
using GaldaRix.Controls;
using GaldaRix.FamilyBrowser.Model.PreviewImageModel;
using Filemanager;
using GaldaRix.FamilyBrowser.Resource;
using GaldaRix.ThemeManager;

using CommunityToolkit.Mvvm.Input;

using MaterialDesignThemes.Wpf;

using Microsoft.Win32;

using Newtonsoft.Json;

using Nice3point.Revit.Extensions;

using Ookii.Dialogs.Wpf;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Linq;

using System.Runtime.Caching;

using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace GaldaRix.ViewModel
{
	/// <summary>
	/// Holds the pane's folder tree, the visible family list and the background tasks that fill it;
	/// a setter that changes a value raises PropertyChanged under its own name and sometimes under
	/// command names.
	/// </summary>
	public class FamilyBrowserVM : INotifyPropertyChanged
	{
		/// <summary>
		/// Parsed from the running application's version number; int.Parse throws in the
		/// constructor if that text is not a plain integer. Files whose read version is higher are
		/// left out of the scan.
		/// </summary>
		private int AppVersion;
		/// <summary>
		/// Set on the first LoadedWindow call; it blocks any later read of the settings and lets
		/// CloseWindow save.
		/// </summary>
		private bool isFolderListRead;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isDarkMode = true;
		public bool IsDarkMode
		{
			get => _isDarkMode;
			set
			{
				if (_isDarkMode == value)
				{
					return;
				}

				_isDarkMode = value;
				OnIsDarkModeChanged();
				OnPropertyChanged("IsDarkMode");
			}
		}

		private void OnIsDarkModeChanged()
		{
			if (IsDarkMode)
			{
				ThemeManager.ThemeManager.ChangeTheme(theme => theme.SetBaseTheme(BaseTheme.Dark));

			}
			else
			{
				ThemeManager.ThemeManager.ChangeTheme(theme => theme.SetBaseTheme(BaseTheme.Light));
			}
		}
		/// <summary>
		/// The collections are created before anything can bind to them. ExternalEvent.Create has
		/// to be called from a valid Revit API context, so the view model must be built inside one.
		/// </summary>
		public FamilyBrowserVM()
		{
			FamilyFilter = new ObservableCollection<WTFamilyInfo>();
			FolderPaths = new ObservableCollection<WTFolderInfo>();
			ListSubFoldersSelected = new ObservableCollection<WTFolderInfo>();
			var versionNumberStr = WT.Revit.RevitApp.App.VersionNumber;
			AppVersion = int.Parse(versionNumberStr);
			Cache = MemoryCache.Default;
			RemakeThumbnailEvent = ExternalEvent.Create(new RemakeThumbnailEventHandler());
			RemakeSingleThumbnailEvent = ExternalEvent.Create(new RemakeSingleThumbnailEventHandler());
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isOpenPopup;
		public bool IsOpenPopup
		{
			get => _isOpenPopup;
			set
			{
				if (_isOpenPopup == value)
				{
					return;
				}

				_isOpenPopup = value;
				OnPropertyChanged("IsOpenPopup");
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _filterText;
		/// <summary>
		/// The ordinal check means a change of case alone, such as "Door" to "door", still reruns
		/// ApplyFilter, even though matching ignores case.
		/// </summary>
		public string FilterText
		{
			get => _filterText;
			set
			{
				if (string.Equals(_filterText, value, StringComparison.Ordinal))
				{
					return;
				}

				_filterText = value;
				OnPropertyChanged("DeleteFolderInfoCmd");
				OnFilterTextChanged();
				OnPropertyChanged("FilterText");
			}
		}

		private void OnFilterTextChanged()
		{
			ApplyFilter();
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CancellationTokenSource _filterCancellationTokenSource;
		/// <summary>
		/// Shared by ApplyFilter and AddItemInSubFolder, which poll it between items; each run
		/// replaces it with a fresh source.
		/// </summary>
		private CancellationTokenSource FilterCancellationTokenSource
		{
			get => _filterCancellationTokenSource;
			set
			{
				if (object.Equals(_filterCancellationTokenSource, value))
				{
					return;
				}

				_filterCancellationTokenSource = value;
				OnPropertyChanged("DeleteFolderInfoCmd");
				OnPropertyChanged("FilterCancellationTokenSource");
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Task _filterTask;
		/// <summary>
		/// The running filter pass, kept so the next ApplyFilter can cancel and wait for it.
		/// </summary>
		private Task FilterTask
		{
			get => _filterTask;
			set
			{
				if (object.Equals(_filterTask, value))
				{
					return;
				}

				_filterTask = value;
				OnPropertyChanged("DeleteFolderInfoCmd");
				OnPropertyChanged("FilterTask");
			}
		}

		/// <summary>
		/// Rebuilds FamilyFilter only from FilePaths lists that a folder scan has already filled,
		/// so nothing is read from disk here. FamilyFilter is cleared before the null check, so
		/// having no selected folder leaves the list empty.
		/// </summary>
		private void ApplyFilter()
		{
			FamilyFilter.Clear();
			if (SelectedFolder == null) return;

			// A run still queued or running is cancelled and waited for. Waiting on a cancelled
			// task throws AggregateException, which is swallowed here because cancellation is
			// expected.
			if (FilterTask != null && !FilterTask.IsCompleted)
			{
				FilterCancellationTokenSource.Cancel();
				try
				{
					FilterTask.Wait();
				}
				catch (AggregateException)
				{
				}
			}

			FilterCancellationTokenSource = new CancellationTokenSource();

			FilterTask = Task.Run(() =>
			{
				// Whitespace-only text counts as no filter, so "  " shows every family of the
				// ticked folders.
				if (!String.IsNullOrWhiteSpace(FilterText))
				{
					if (SelectedFolder.IsChecked)
					{
						foreach (WTFamilyInfo item in SelectedFolder.FilePaths)
						{
							if (FilterCancellationTokenSource.IsCancellationRequested)
							{
								return;
							}

							// Matching is a case-insensitive substring test: "door" matches both
							// "Door_Single.rfa" and "Garage Door.rfa".
							if (item.Name.ToLower().Contains(FilterText.ToLower()))
							{
								// The Category value drives grouping in the view: every item gets
								// "Ungroup" when grouping is off, or its folder's name when it is
								// on.
								if (!IsFilterByCategory)
								{
									item.Category = "Ungroup";
								}
								else
								{
									item.Category = SelectedFolder.FolderName;
								}
								// Invoke is synchronous, so the worker waits until the UI thread
								// has added each item, and items appear in scan order.
								Ribbon.DockPanel.Dispatcher.Invoke(() =>
								{
									FamilyFilter.Add(item);
								}
								, DispatcherPriority.Background, FilterCancellationTokenSource.Token);
							}
						}
					}

					foreach (WTFolderInfo folder in SelectedFolder.Subfolders)
					{
						if (FilterCancellationTokenSource.IsCancellationRequested)
						{
							return;
						}

						if (folder.IsChecked == false) { continue; }

						// In show-all mode every nested level below a ticked sub-folder is
						// included; otherwise only the files of direct sub-folders are.
						if (IsShowAllMode)
						{
							AddItemInSubFolder(folder, CheckFilterText: true);
						}
						else
						{
							if (folder.IsChecked == false) { continue; }
							foreach (WTFamilyInfo item in folder.FilePaths)
							{
								if (item.Name.ToLower().Contains(FilterText.ToLower()))
								{
									if (!IsFilterByCategory)
									{
										item.Category = "Ungroup";
									}
									else
									{
										item.Category = folder.FolderName;
									}
									Ribbon.DockPanel.Dispatcher.Invoke(() =>
									{
										FamilyFilter.Add(item);
									}
									, DispatcherPriority.Background, FilterCancellationTokenSource.Token);
								}
							}
						}
					}
				}
				else
				{
					if (SelectedFolder.IsChecked)
					{
						foreach (WTFamilyInfo item in SelectedFolder.FilePaths)
						{
							if (FilterCancellationTokenSource.IsCancellationRequested)
							{
								return;
							}
							if (!IsFilterByCategory)
							{
								item.Category = "Ungroup";
							}
							else
							{
								item.Category = SelectedFolder.FolderName;
							}
							Ribbon.DockPanel.Dispatcher.Invoke(() =>
							{
								FamilyFilter.Add(item);
							}
							, DispatcherPriority.Background, FilterCancellationTokenSource.Token);
						}
					}

					foreach (WTFolderInfo folder in SelectedFolder.Subfolders)
					{
						if (FilterCancellationTokenSource.IsCancellationRequested)
						{
							return;
						}

						if (folder.IsChecked == false) { continue; }

						if (IsShowAllMode)
						{
							AddItemInSubFolder(folder);
						}
						else
						{
							if (folder.IsChecked == false) { continue; }
							foreach (WTFamilyInfo item in folder.FilePaths)
							{
								if (FilterCancellationTokenSource.IsCancellationRequested)
								{
									return;
								}
								if (!IsFilterByCategory)
								{
									item.Category = "Ungroup";
								}
								else
								{
									item.Category = folder.FolderName;
								}
								Ribbon.DockPanel.Dispatcher.Invoke(() =>
								{
									FamilyFilter.Add(item);
								}
								, DispatcherPriority.Background, FilterCancellationTokenSource.Token);
							}
						}
					}
				}

			}, FilterCancellationTokenSource.Token);
		}

		/// <summary>
		/// Adds a folder's files and then recurses into its sub-folders, applying the name test
		/// only when CheckFilterText is true. It checks the same cancellation source as
		/// ApplyFilter, so cancelling that run also stops this recursion.
		/// </summary>
		private void AddItemInSubFolder(WTFolderInfo folder, bool CheckFilterText = false)
		{
			if (folder.IsChecked)
			{

				foreach (WTFamilyInfo item in folder.FilePaths)
				{
					if (FilterCancellationTokenSource.IsCancellationRequested)
					{
						return;
					}
					if (CheckFilterText && !item.Name.ToLower().Contains(FilterText.ToLower())) { continue; }
					if (!IsFilterByCategory)
					{
						item.Category = "Ungroup";
					}
					else
					{
						item.Category = folder.FolderName;
					}
					Ribbon.DockPanel.Dispatcher.Invoke(() =>
					{
						FamilyFilter.Add(item);
					}
					, DispatcherPriority.Background, FilterCancellationTokenSource.Token);
				}
			}


			// Here an unticked folder only loses its own files; its sub-folders are still visited,
			// and any ticked ones among them are added.
			foreach (WTFolderInfo i in folder.Subfolders)
			{
				if (FilterCancellationTokenSource.IsCancellationRequested)
				{
					return;
				}
				AddItemInSubFolder(i, CheckFilterText);
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _filterFolder;
		public string FilterFolder
		{
			get => _filterFolder;
			set
			{
				if (string.Equals(_filterFolder, value, StringComparison.Ordinal))
				{
					return;
				}

				_filterFolder = value;
				OnFilterFolderChanged();
				OnPropertyChanged("FilterFolder");
			}
		}

		private void OnFilterFolderChanged()
		{
			ApplyFolderFilter();
		}

		/// <summary>
		/// Shows or hides only the top-level entries of FolderPaths, by a case-insensitive
		/// substring test on the name; nested folders keep their visibility. An empty or
		/// whitespace-only filter shows every entry.
		/// </summary>
		private void ApplyFolderFilter()
		{
			foreach (WTFolderInfo item in FolderPaths)
			{
				if (!String.IsNullOrWhiteSpace(FilterFolder))
				{
					if (item.FolderName.ToLower().Contains(FilterFolder.ToLower()))
					{
						item.Visibility = Visibility.Visible;
					}
					else
					{
						item.Visibility = Visibility.Collapsed;
					}

				}
				else
				{
					item.Visibility = Visibility.Visible;
				}
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isFilterByCategory = true;
		/// <summary>
		/// A change reruns ApplyFilter, which assigns Category again to every listed item.
		/// </summary>
		public bool IsFilterByCategory
		{
			get => _isFilterByCategory;
			set
			{
				if (_isFilterByCategory == value)
				{
					return;
				}

				_isFilterByCategory = value;
				OnPropertyChanged("DeleteFolderInfoCmd");
				OnPropertyChanged("ToggleCheckBoxCmd");
				OnIsFilterByCategoryChanged();
				OnPropertyChanged("IsFilterByCategory");
			}
		}

		private void OnIsFilterByCategoryChanged()
		{
			ApplyFilter();
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isShowAllMode = true;
		/// <summary>
		/// The mode decides how deep the disk scan goes, so a change goes through
		/// OnSelectedFolderChanged and rescans the folder rather than only refiltering.
		/// </summary>
		public bool IsShowAllMode
		{
			get => _isShowAllMode;
			set
			{
				if (_isShowAllMode == value)
				{
					return;
				}

				_isShowAllMode = value;
				OnPropertyChanged("DeleteFolderInfoCmd");
				OnIsShowAllModeChanged();
				OnPropertyChanged("IsShowAllMode");
			}
		}

		private void OnIsShowAllModeChanged()
		{
			OnSelectedFolderChanged();
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isShowAsGrid;
		/// <summary>
		/// Only raises a change notification; the layout switch itself is left to the view.
		/// </summary>
		public bool IsShowAsGrid
		{
			get => _isShowAsGrid;
			set
			{
				if (_isShowAsGrid == value)
				{
					return;
				}

				_isShowAsGrid = value;
				OnPropertyChanged("IsShowAsGrid");
			}
		}
		/// <summary>
		/// Raising one of these events asks Revit to run its handler later, in a valid API context.
		/// </summary>
		public ExternalEvent RemakeThumbnailEvent;
		public ExternalEvent RemakeSingleThumbnailEvent;
		/// <summary>
		/// Static, so it is shared by every instance; RemakeSingleThumbnail sets it just before
		/// raising its event.
		/// </summary>
		public static WTFamilyInfo ItemToUpgradeThumbnail { get; set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<WTFamilyInfo> _familyFilter;
		/// <summary>
		/// Raising PropertyChanged under a command's name makes bindings read that property again,
		/// and because each command getter builds a new RelayCommand, the binding gets a fresh
		/// instance.
		/// </summary>
		public ObservableCollection<WTFamilyInfo> FamilyFilter
		{
			get => _familyFilter;
			set
			{
				if (object.Equals(_familyFilter, value))
				{
					return;
				}

				_familyFilter = value;
				OnPropertyChanged("DeleteFolderInfoCmd");
				OnPropertyChanged("ToggleCheckBoxCmd");
				OnPropertyChanged("AddFavoriteItemCmd");
				OnPropertyChanged("FilterSubFolderCmd");
				OnPropertyChanged("FamilyFilter");
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<WTFolderInfo> _folderPaths;
		public ObservableCollection<WTFolderInfo> FolderPaths
		{
			get => _folderPaths;
			set
			{
				if (object.Equals(_folderPaths, value))
				{
					return;
				}

				_folderPaths = value;
				OnPropertyChanged("FavoriteFolder");
				OnPropertyChanged("LoadFolderFamilyCmd");
				OnPropertyChanged("ReLoadFolderFamilyCmd");
				OnPropertyChanged("DeleteFolderInfoCmd");
				OnPropertyChanged("AddFavoriteItemCmd");
				OnPropertyChanged("FolderPaths");
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<WTFolderInfo> _listSubFoldersSelected;
		/// <summary>
		/// The folders of the current selection that have at least one scanned file, filled by
		/// GetSubFolders and finally replaced by a copy sorted by hierarchy path.
		/// </summary>
		public ObservableCollection<WTFolderInfo> ListSubFoldersSelected
		{
			get => _listSubFoldersSelected;
			set
			{
				if (object.Equals(_listSubFoldersSelected, value))
				{
					return;
				}

				_listSubFoldersSelected = value;
				OnPropertyChanged("ListSubFoldersSelected");
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private WTFolderInfo _selectedFolder;
		/// <summary>
		/// Setting a different folder starts a disk scan through OnSelectedFolderChanged; setting
		/// the same reference does nothing.
		/// </summary>
		public WTFolderInfo SelectedFolder
		{
			get => _selectedFolder;
			set
			{
				if (object.Equals(_selectedFolder, value))
				{
					return;
				}

				_selectedFolder = value;
				OnPropertyChanged("DeleteFolderInfoCmd");
				OnPropertyChanged("AddFavoriteItemCmd");
				OnSelectedFolderChanged();
				OnPropertyChanged("SelectedFolder");
			}
		}

		/// <summary>
		/// Found by name on every read, so it is null until an entry named "Favorites" is in
		/// FolderPaths, and only the first such entry is used.
		/// </summary>
		public WTFolderInfo FavoriteFolder
		{
			get
			{
				return FolderPaths.FirstOrDefault(x => x.FolderName == "Favorites");
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CancellationTokenSource _selectFolderCancellationTokenSource;
		private CancellationTokenSource SelectFolderCancellationTokenSource
		{
			get => _selectFolderCancellationTokenSource;
			set
			{
				if (object.Equals(_selectFolderCancellationTokenSource, value))
				{
					return;
				}

				_selectFolderCancellationTokenSource = value;
				OnPropertyChanged("SelectFolderCancellationTokenSource");
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Task _selectFolderTask;
		private Task SelectFolderTask
		{
			get => _selectFolderTask;
			set
			{
				if (object.Equals(_selectFolderTask, value))
				{
					return;
				}

				_selectFolderTask = value;
				OnPropertyChanged("SelectFolderTask");
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private MemoryCache _cache;
		/// <summary>
		/// Set to MemoryCache.Default, which is shared across the process; entries are keyed by
		/// full file path.
		/// </summary>
		private MemoryCache Cache
		{
			get => _cache;
			set
			{
				if (object.Equals(_cache, value))
				{
					return;
				}

				_cache = value;
				OnPropertyChanged("Cache");
			}
		}

		/// <summary>
		/// Favorites has no folder on disk, so it is filtered in memory instead of being scanned.
		/// Any scan still queued or running is cancelled and awaited first, so two tasks never fill
		/// FamilyFilter at once.
		/// </summary>
		private void OnSelectedFolderChanged()
		{
			if (SelectedFolder != null)
			{
				if (SelectFolderTask != null && !SelectFolderTask.IsCompleted)
				{
					SelectFolderCancellationTokenSource.Cancel();
					try
					{
						SelectFolderTask.Wait();
					}
					catch (AggregateException)
					{

					}
				}

				// Compared by reference with whatever FavoriteFolder returns at this moment.
				if (SelectedFolder != FavoriteFolder)
				{
					if (FilterTask != null && !FilterTask.IsCompleted)
					{
						FilterCancellationTokenSource.Cancel();
						try
						{
							FilterTask.Wait();
						}
						catch (AggregateException)
						{

						}
					}
					// Both lists are cleared on the UI thread before the worker starts, so the new
					// scan starts from empty lists.
					FamilyFilter.Clear();
					ListSubFoldersSelected.Clear();
					SelectFolderCancellationTokenSource = new CancellationTokenSource();

					// Files are scanned first because GetSubFolders keeps only folders whose
					// FilePaths is already non-empty.
					SelectFolderTask = Task.Run(() =>
					{
						GetFileInFoldersByPath(SelectedFolder, isMainFolder: true);
						GetSubFolders(SelectedFolder);
					}, SelectFolderCancellationTokenSource.Token);
				}
				else
				{
					ApplyFilter();
				}
			}
		}
		/// <summary>
		/// Collects the folders that have files into ListSubFoldersSelected. In show-all mode it
		/// walks the whole tree; otherwise it adds the folder itself and its direct sub-folders
		/// with files. Additions go through the dispatcher because the list is bound to the view.
		/// </summary>
		private void GetSubFolders(WTFolderInfo folder)
		{
			if (folder.FilePaths.Count() > 0)
			{
				Ribbon.DockPanel.Dispatcher.Invoke(() =>
				{
					ListSubFoldersSelected.Add(folder);
				}, DispatcherPriority.Background, SelectFolderCancellationTokenSource.Token);
			}

			if (IsShowAllMode)
			{
				foreach (WTFolderInfo item in folder.Subfolders)
				{
					GetSubFolders(item);
				}
			}
			else
			{
				Ribbon.DockPanel.Dispatcher.Invoke(() =>
				{
					foreach (WTFolderInfo item in folder.Subfolders)
					{
						if (item.FilePaths.Count() > 0)
						{
							ListSubFoldersSelected.Add(item);
						}
					}
				}, DispatcherPriority.Background, SelectFolderCancellationTokenSource.Token);
			}
			// OrderBy puts a null hierarchy path first, so the loaded root comes before "Doors",
			// and "Doors" before "Doors\Single".
			ListSubFoldersSelected = new ObservableCollection<WTFolderInfo>(ListSubFoldersSelected.OrderBy(item => item.HierarchyPath));
		}
		public ICommand LoadFolderFamilyCmd
		{
			get => new RelayCommand(LoadFolderFamily);
		}
		public ICommand ReLoadFolderFamilyCmd
		{
			// The method group resolves to the ReloadFolder overload that takes a folder.
			get => new RelayCommand<WTFolderInfo>(ReloadFolder);
		}
		public ICommand DeleteFolderInfoCmd
		{
			get => new RelayCommand<WTFolderInfo>(DeleteFolderInfo);
		}
		public ICommand ExpandAllCmd
		{
			get => new RelayCommand<WTFolderInfo>(ExpandAll);
		}
		public ICommand CollapseAllCmd
		{
			get => new RelayCommand<WTFolderInfo>(CollapseAll);
		}

		public ICommand RemakeThumbnailCmd
		{
			get => new RelayCommand<WTFolderInfo>(RemakeThumbnail);
		}
		public ICommand TestCmd
		{
			get => new RelayCommand(Test);
		}
		public ICommand OpenPopupCmd
		{
			get => new RelayCommand(OpenPopup);
		}
		public ICommand ToggleCheckBoxCmd
		{
			get => new RelayCommand<WTFolderInfo>(ToggleCheckBox);
		}
		public ICommand AddFavoriteItemCmd
		{
			get => new RelayCommand<WTFamilyInfo>(AddFavoriteItem);
		}
		public ICommand RemakeSingleThumbnailCmd
		{
			get => new RelayCommand<WTFamilyInfo>(RemakeSingleThumbnail);
		}
		public ICommand FilterSubFolderCmd
		{
			get => new RelayCommand<WTFolderInfo>(FilterSubFolder);
		}
		/// <summary>
		/// The command only constructs a ThumbnailMaker.Actions.SettingAction and keeps no
		/// reference to it.
		/// </summary>
		public ICommand ThumnailMakerSettingCmd
		{
			get => new RelayCommand(() =>
				  {
					  new ThumbnailMaker.Actions.SettingAction();
				  });
		}
		/// <summary>
		/// Unlike ToggleCheckBox, this leaves the tick state alone and applies neither the name
		/// filter nor Category; it adds or removes every file of the folder according to the
		/// current IsChecked.
		/// </summary>
		private void FilterSubFolder(WTFolderInfo selectedItem)
		{
			if (selectedItem.IsChecked)
			{
				foreach (var item in selectedItem.FilePaths)
				{
					FamilyFilter.Add(item);
				}
			}
			else
			{
				foreach (var item in selectedItem.FilePaths)
				{
					FamilyFilter.Remove(item);
				}
			}
		}
		/// <summary>
		/// Raise carries no arguments, so the item is stored in the static property first, where
		/// code outside this instance can read it when the event runs.
		/// </summary>
		private void RemakeSingleThumbnail(WTFamilyInfo item)
		{
			ItemToUpgradeThumbnail = item;
			RemakeSingleThumbnailEvent.Raise();
		}
		/// <summary>
		/// Reads item.IsFavorite as the new state: true adds the item, false removes the entry with
		/// its path. The Favorites folder is created on first use at index 0, and a path already
		/// listed is not added twice.
		/// </summary>
		private void AddFavoriteItem(WTFamilyInfo item)
		{
			if (item.IsFavorite)
			{
				if (FavoriteFolder == null)
				{
					WTFolderInfo favorite = new WTFolderInfo("Favorites", null, null, new List<WTFamilyInfo>(), null);
					FolderPaths.Insert(0, favorite);
					favorite.FilePaths.Add(item);
				}
				else
				{
					if (!FavoriteFolder.FilePaths.Any(x => x.FilePath == item.FilePath))
					{
						FavoriteFolder.FilePaths.Add(item);
					}
				}
			}
			else
			{
				// Favourites read back from the settings are other objects than the ones shown in
				// their own folder, so the entry is found by its path.
				var favoriteItem = FavoriteFolder.FilePaths.FirstOrDefault(x => x.FilePath == item.FilePath);
				FavoriteFolder.FilePaths.Remove(favoriteItem);
				if (SelectedFolder == FavoriteFolder)
				{
					FamilyFilter.Remove(favoriteItem);
				}
			}
		}
		/// <summary>
		/// The check state is flipped before branching, so the branches act on the new state. A
		/// ticked folder adds only the families that the name filter lets through.
		/// </summary>
		private void ToggleCheckBox(WTFolderInfo selectedItem)
		{

			selectedItem.IsChecked = !selectedItem.IsChecked;

			if (selectedItem.IsChecked)
			{
				foreach (var item in selectedItem.FilePaths)
				{
					if (!String.IsNullOrWhiteSpace(FilterText) && !item.Name.ToLower().Contains(FilterText.ToLower())) { continue; }
					if (!IsFilterByCategory)
					{
						item.Category = "Ungroup";
					}
					else
					{
						item.Category = selectedItem.FolderName;
					}
					FamilyFilter.Add(item);
				}
			}
			else
			{
				// A family's FolderPath holds its folder's hierarchy path from the scan, so this
				// picks the families listed from that folder; for the root both values are null
				// and still match.
				var removeItems = FamilyFilter.Where(x => x.FolderPath == selectedItem.HierarchyPath).ToList();
				foreach (var item in removeItems)
				{
					FamilyFilter.Remove(item);
				}
			}
		}

		private void OpenPopup()
		{
			IsOpenPopup = true;
		}

		private void Test()
		{
		}
		/// <summary>
		/// Builds a fresh tree for the path and either replaces the entry with the same FolderPath
		/// in place or inserts it in name order. The match is an exact string comparison, so "C:\A"
		/// and "C:\A\" count as different folders. Selecting the new node then starts its file
		/// scan.
		/// </summary>
		public void LoadFolder(string selectedFolderPath)
		{
			var newFolder = GetSubfoldersByPath(selectedFolderPath, isMainFolder: true);
			var existingFolder = FolderPaths.FirstOrDefault(x => x.FolderPath == selectedFolderPath);
			if (existingFolder != null)
			{
				var index = FolderPaths.IndexOf(existingFolder);
				FolderPaths[index] = newFolder;
			}
			else
			{
				// The insert index counts the leading entries whose name sorts before the new one,
				// ignoring case, with Favorites always counted. With [Favorites, Doors, Walls],
				// adding "Zeta" gives 3, "Eagles" 2 and "Anchors" 1, so Favorites stays first.
				var index = FolderPaths.TakeWhile(f => f == FavoriteFolder || String.Compare(f.FolderName, newFolder.FolderName, StringComparison.OrdinalIgnoreCase) < 0).Count();
				// Whenever Favorites exists, position 0 is never given to a newly loaded folder.
				if (FavoriteFolder != null)
				{
					if (index == 0)
					{
						index += 1;
					}
				}
				FolderPaths.Insert(index, newFolder);
			}

			// The new node is always a different reference, so this assignment always starts a
			// scan, even on a reload.
			SelectedFolder = newFolder;
		}
		/// <summary>
		/// Recursively mirrors the directory tree without reading any files; each node gets an
		/// empty file list that GetFileInFoldersByPath fills later. Hierarchy paths follow the same
		/// scheme as the scan: null for the root, "Doors" for a child, "Doors\Single" below that.
		/// </summary>
		public WTFolderInfo GetSubfoldersByPath(string selectedFolderPath, bool isMainFolder = false, string parentPath = null)
		{
			string folderName = Path.GetFileName(selectedFolderPath);

			if (isMainFolder)
			{
				parentPath = null;
			}
			else
			{
				parentPath = (parentPath == null ? "" : parentPath + @"\") + folderName;
			}

			var filePaths = new List<WTFamilyInfo>();
			var subfolders = new ObservableCollection<WTFolderInfo>();

			var selectedFolderInfo = new DirectoryInfo(selectedFolderPath);
			var selectedSubfolders = selectedFolderInfo.GetDirectories();

			foreach (var subfolder in selectedSubfolders)
			{
				subfolders.Add(GetSubfoldersByPath(subfolder.FullName, false, parentPath));
			}


			// Sub-folders are ordered by FolderName with the default string comparer, so the tree
			// lists them alphabetically regardless of the order the disk returns them in.
			WTFolderInfo mainNode = new(
				 folderName: folderName,
				 folderPath: selectedFolderPath,
				 hierarchyPath: parentPath,
				 filePathsInFolder: filePaths,
				 subfolders: new ObservableCollection<WTFolderInfo>(subfolders.OrderBy(x => x.FolderName)));

			return mainNode;

		}
		/// <summary>
		/// Runs on the scan task. For each ticked folder it lists .rfa and .rvt files, reuses
		/// cached entries, otherwise reads the thumbnail and version, and adds accepted files both
		/// to the folder's FilePaths and, if they pass the name filter, to FamilyFilter. An
		/// unticked folder adds nothing itself but can still be recursed into.
		/// </summary>
		public void GetFileInFoldersByPath(WTFolderInfo selectedFolder, bool isMainFolder = false, string parentFolderPath = null)
		{
			if (selectedFolder.IsChecked == true)
			{
				var familyFiles = Directory.GetFiles(selectedFolder.FolderPath, "*.rfa");
				var projectFiles = Directory.GetFiles(selectedFolder.FolderPath, "*.rvt");
				var allFolderFiles = familyFiles.Concat(projectFiles).ToArray();

				// Drops Revit's backup files, whose name without extension ends in a dot and four
				// digits: "Door.0003" is excluded, "Panel1234" is kept.
				allFolderFiles = allFolderFiles.Where(filePath => !System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileNameWithoutExtension(filePath), @"\.\d{4}$")).ToArray();

				var folderName = Path.GetFileName(selectedFolder.FolderPath);

				// Hierarchy paths are relative to the loaded root: the root gives null, its child
				// "Doors" gives "Doors", and a grandchild "Single" gives "Doors\Single". The folder
				// the scan starts from keeps its own path from the tree, so a sub-folder's files
				// match its chips.
				if (isMainFolder)
				{
					parentFolderPath = selectedFolder.HierarchyPath;
				}
				else
				{
					parentFolderPath = (parentFolderPath == default ? "" : parentFolderPath + @"\") + folderName;
				}

				// The folder's list is rebuilt from scratch on every scan, so files deleted from
				// disk drop out.
				selectedFolder.FilePaths.Clear();

				foreach (string filePath in allFolderFiles)
				{
					if (SelectFolderCancellationTokenSource.IsCancellationRequested)
					{
						return;
					}
					// A cache hit skips opening the file, so thumbnail and version are not read
					// again until a change monitor evicts the entry.
					var cachedData = Cache.Get(filePath) as WTFamilyInfo;
					if (cachedData != null)
					{
						// A cached object is reused across scans, so its FolderPath and Category
						// are overwritten with this scan's hierarchy path and grouping.
						cachedData.FolderPath = parentFolderPath;
						cachedData.Category = !IsFilterByCategory ? "Ungroup" : selectedFolder.FolderName;
						selectedFolder.FilePaths.Add(cachedData);
						Ribbon.DockPanel.Dispatcher.Invoke(() =>
						{
							if (!string.IsNullOrWhiteSpace(FilterText))
							{
								if (cachedData.Name.ToLower().Contains(FilterText.ToLower()))
								{
									FamilyFilter.Add(cachedData);
								}
							}
							else
							{
								FamilyFilter.Add(cachedData);
							}
						}, DispatcherPriority.Background, SelectFolderCancellationTokenSource.Token);
						continue;
					}

					// Files that fail the IsFileStructuredStorage check are skipped before Storage
					// opens them.
					if (!StructuredStorageUtils.IsFileStructuredStorage(filePath))
					{
						continue;
					}
					Storage modelStorageHelper = new Storage(filePath);
					var previewImage = modelStorageHelper.ThumbnailImage?.GetPreviewAsImage();
					var bitmapObject = previewImage as Bitmap;
					// A missing or non-Bitmap preview leaves the image source null rather than
					// failing the file.
					var imgSource = bitmapObject == null ? null : ToBitmapSource(bitmapObject);

					var versionFileNumber = GetRevitVersion(filePath);
					var fileName = Path.GetFileName(filePath);
					// Files directly in the loaded root are labelled "<Root>"; files deeper down
					// are labelled with their own folder's name only.
					var relativeFolderPath = isMainFolder == true ? "<Root>" : folderName;

					// A file whose version reads higher than AppVersion is left out entirely. An
					// unreadable version comes back as 9999, so such files are left out too unless
					// AppVersion is at least 9999.
					if (versionFileNumber <= AppVersion)
					{
						WTFamilyInfo newFamilyInfo = new WTFamilyInfo(fileName, filePath, imgSource, true, relativeFolderPath, parentFolderPath);
						var favorite = FavoriteFolder;
						// A rescanned file is a new object, so its favourite flag is copied from
						// any Favorites entry with the same path.
						if (favorite?.FilePaths.Any(x => x.IsFavorite && x.FilePath == filePath) == true)
						{
							newFamilyInfo.IsFavorite = true;
						}
						if (!IsFilterByCategory)
						{
							newFamilyInfo.Category = "Ungroup";
						}
						else
						{
							newFamilyInfo.Category = selectedFolder.FolderName;
						}
						selectedFolder.FilePaths.Add(newFamilyInfo);

						Ribbon.DockPanel.Dispatcher.Invoke(() =>
						{
							if (!string.IsNullOrWhiteSpace(FilterText))
							{
								if (newFamilyInfo.Name.ToLower().Contains(FilterText.ToLower()))
								{
									FamilyFilter.Add(newFamilyInfo);
								}
							}
							else
							{
								FamilyFilter.Add(newFamilyInfo);
							}

							// The HostFileChangeMonitor evicts the entry when the file on disk
							// changes, so the next scan reads it again.
							CacheItemPolicy policy = new CacheItemPolicy();
							List<string> filePathsCache = new List<string> { filePath };
							policy.ChangeMonitors.Add(new HostFileChangeMonitor(filePathsCache));
							Cache.Set(filePath, newFamilyInfo, policy);
						}, DispatcherPriority.Background, SelectFolderCancellationTokenSource.Token);
					}
				}
			}
			// Recursion continues below the starting folder only in show-all mode; otherwise the
			// scan stops at the root's direct sub-folders, whose own children are not visited.
			if (isMainFolder || IsShowAllMode)
			{
				foreach (WTFolderInfo subfolder in selectedFolder.Subfolders)
				{
					if (SelectFolderCancellationTokenSource.IsCancellationRequested)
					{
						return;
					}
					GetFileInFoldersByPath(subfolder, false, parentFolderPath);
				}
			}
		}
		/// <summary>
		/// Reads the BasicFileInfo stream, decodes it as UTF-16 and returns the first standalone
		/// four-digit number. If none is found, it tries once more with big-endian decoding. Any
		/// exception, or a second miss, yields 9999.
		/// </summary>
		int GetRevitVersion(string filePath, bool firstTime = true)
		{
			try
			{
				byte[] fileInfo = GetRawBasicFileInfo(filePath);
				string fileInfoVersionString = Encoding.Unicode.GetString(fileInfo);
				// On the second call this decoding replaces the little-endian one above, so the
				// retry sees the bytes in the other order.
				if (!firstTime) fileInfoVersionString = Encoding.BigEndianUnicode.GetString(fileInfo);
				string pattern = @"\b\d{4}\b";
				Regex regex = new Regex(pattern);
				Match match = regex.Match(fileInfoVersionString);
				int version = 9999;
				if (match.Success)
				{
					string numberStr = match.Groups[0].Value;
					version = int.Parse(numberStr);
				}
				else
				{
					if (firstTime) version = GetRevitVersion(filePath, firstTime: false);
				}
				return version;
			}
			catch (Exception)
			{
				return 9999;
			}
		}
		/// <summary>
		/// Throws NotSupportedException when the file is not a compound file or has no
		/// BasicFileInfo stream; GetRevitVersion catches this and falls back to 9999.
		/// </summary>
		private static byte[] GetRawBasicFileInfo(string revitFileName)
		{
			const string BasicFileInfoStreamName = @"BasicFileInfo";
			if (!StructuredStorageUtils.IsFileStructuredStorage(revitFileName))
				throw new NotSupportedException("File is not a structured storage file");
			using (var structured = new StructuredStorageRoot(revitFileName))
			{
				if (!structured.BaseRoot.StreamExists(BasicFileInfoStreamName))
					throw new NotSupportedException(string.Format("File doesn't contain {0} stream", BasicFileInfoStreamName));
				var sinfo = structured.BaseRoot.GetStreamInfo(BasicFileInfoStreamName);
				using (var s = sinfo.GetStream(FileMode.Open, FileAccess.Read))
				{
					byte[] b = new byte[s.Length];
					s.Read(b, 0, b.Length);
					return b;
				}
			}
		}
		private void LoadFolderFamily()
		{
			var folderBrowser = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
			folderBrowser.Description = "Select a folder to load family file";
			folderBrowser.RootFolder = Environment.SpecialFolder.Recent;

			// A cancelled dialog returns false and nothing is loaded.
			if (folderBrowser.ShowDialog() == true)
			{
				var selectedPath = folderBrowser.SelectedPath;
				LoadFolder(selectedPath);
			}
		}
		/// <summary>
		/// Works on the current selection and throws if no folder is selected. A folder that no
		/// longer exists is removed and the selection moves to the first remaining entry, or to
		/// null when the list is empty.
		/// </summary>
		public void ReloadFolder()
		{
			string selectedFolderPath = SelectedFolder.FolderPath;
			if (Directory.Exists(selectedFolderPath))
			{
				LoadFolder(selectedFolderPath);
			}
			else
			{
				MessageBox.Show("Folder path has been changed, we will proceed to delete the information folder");
				FolderPaths.Remove(SelectedFolder);
				SelectedFolder = FolderPaths.FirstOrDefault();
			}
		}
		/// <summary>
		/// Favorites has no disk path to reread, so it is skipped.
		/// </summary>
		public void ReloadFolder(WTFolderInfo item)
		{
			if (item == FavoriteFolder)
			{
				return;
			}
			string selectedFolderPath = item.FolderPath;
			if (Directory.Exists(selectedFolderPath))
			{
				LoadFolder(selectedFolderPath);
			}
			else
			{
				MessageBox.Show("Folder path has been changed, we will proceed to delete the information folder");
				FolderPaths.Remove(item);
				SelectedFolder = FolderPaths.FirstOrDefault();
			}
		}
		/// <summary>
		/// When the removed folder is also the selected Favorites, both checks pass: the second
		/// Remove finds nothing and returns false, and the selection moves to the first remaining
		/// folder.
		/// </summary>
		private void DeleteFolderInfo(WTFolderInfo item)
		{
			if (item == FavoriteFolder)
			{
				FolderPaths.Remove(item);
				ApplyFilter();
			}
			if (item == SelectedFolder)
			{
				FolderPaths.Remove(item);
				SelectedFolder = FolderPaths.FirstOrDefault();
			}
			else
			{
				FolderPaths.Remove(item);
			}
		}
		/// <summary>
		/// Sets the flag on the whole subtree depth-first; CollapseAll is its mirror.
		/// </summary>
		private void ExpandAll(WTFolderInfo item)
		{
			item.IsEnableOnTreeView = true;
			foreach (var i in item.Subfolders)
			{
				ExpandAll(i);
			}
		}
		private void CollapseAll(WTFolderInfo item)
		{
			item.IsEnableOnTreeView = false;
			foreach (var i in item.Subfolders)
			{
				CollapseAll(i);
			}
		}
		/// <summary>
		/// Raises the folder-wide external event; the folder argument is not passed on.
		/// </summary>
		private void RemakeThumbnail(WTFolderInfo item)
		{
			RemakeThumbnailEvent.Raise();
		}
		/// <summary>
		/// Folders are saved as JSON in one setting, while the files in Favorites are saved
		/// separately in FavoriteFiles. Nothing is saved before LoadedWindow has read them, so an
		/// unread list never overwrites the saved one.
		/// </summary>
		public void CloseWindow()
		{
			if (!isFolderListRead) return;
			var allFolderInfo = new List<WTSaveFolderInfo>();
			foreach (var item in FolderPaths)
			{
				allFolderInfo.Add(new WTSaveFolderInfo(item));
			}
			string allFolderInfoJson = JsonConvert.SerializeObject(allFolderInfo);
			FamilyBrowserSettings.Default.FolderInfomations = allFolderInfoJson;

			// If Favorites was deleted, FavoriteFiles keeps its last saved value, but the folder
			// list no longer has a Favorites entry, so those files are not read back.
			if (FavoriteFolder != null)
			{
				string allFavoriteItemInfoJson = JsonConvert.SerializeObject(FavoriteFolder.FilePaths);
				FamilyBrowserSettings.Default.FavoriteFiles = allFavoriteItemInfoJson;
			}
			FamilyBrowserSettings.Default.Save();
		}
		/// <summary>
		/// Rebuilds the folder list from settings, keeping saved order. Saved folders that no
		/// longer exist on disk are left out, and the trees are built without file lists. The pane
		/// is loaded again each time Revit shows it, but the settings are read only the first time.
		/// </summary>
		public void LoadedWindow()
		{
			if (isFolderListRead) return;
			isFolderListRead = true;
			FolderPaths.Clear();
			string json = FamilyBrowserSettings.Default.FolderInfomations;
			ObservableCollection<WTSaveFolderInfo> allFolderInfoSaved = new ObservableCollection<WTSaveFolderInfo>();
			if (!string.IsNullOrEmpty(json))
			{
				allFolderInfoSaved = JsonConvert.DeserializeObject<ObservableCollection<WTSaveFolderInfo>>(json);
			}

			foreach (var folder in allFolderInfoSaved)
			{
				// A saved Favorites entry with an empty FavoriteFiles setting yields no Favorites
				// folder. Favourite files that no longer exist are dropped, and the rest get their
				// thumbnails read again.
				if (folder.FolderName == "Favorites")
				{
					string jsonFavorite = FamilyBrowserSettings.Default.FavoriteFiles;
					if (!string.IsNullOrEmpty(jsonFavorite))
					{
						var favoriteItems = JsonConvert.DeserializeObject<ObservableCollection<WTFamilyInfo>>(jsonFavorite);
						var itemsToRemove = new List<WTFamilyInfo>();
						foreach (var item in favoriteItems)
						{
							if (File.Exists(item.FilePath))
							{
								var filePath = item.FilePath;
								var modelStorageHelper = new Storage(filePath);
								var previewImage = modelStorageHelper.ThumbnailImage?.GetPreviewAsImage();
								var bitmapObject = previewImage as Bitmap;
								var imgSource = bitmapObject == null ? null : ToBitmapSource(bitmapObject);
								item.ImgSource = imgSource;
							}
							else
							{
								itemsToRemove.Add(item);
							}
						}
						foreach (var item in itemsToRemove)
						{
							favoriteItems.Remove(item);
						}
						WTFolderInfo favorite = new WTFolderInfo("Favorites", null, null, favoriteItems.ToList(), null);

						FolderPaths.Insert(0, favorite);
					}
				}
				// Directory.Exists returns false for a null or missing path, so folders gone from
				// disk are left out.
				if (System.IO.Directory.Exists(folder.FolderPath))
				{
					var selectedFolder = GetSubfoldersByPath(folder.FolderPath, isMainFolder: true);
					FolderPaths.Add(selectedFolder);
				}
			}
		}

		/// <summary>
		/// Converts a GDI+ bitmap to a WPF image, or returns null if the conversion raises
		/// Win32Exception.
		/// </summary>
		private BitmapSource ToBitmapSource(Bitmap source)
		{
			BitmapSource bitSrc = null;
			var hBitmap = source.GetHbitmap();
			try
			{
				bitSrc = Imaging.CreateBitmapSourceFromHBitmap(
				hBitmap,
				IntPtr.Zero,
				Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());
				// Freezing lets the image built on the scan thread be used by the UI thread.
				bitSrc.Freeze();
			}
			catch (Win32Exception)
			{
				bitSrc = null;
			}
			finally
			{
				// The handle from GetHbitmap is a GDI object that the garbage collector does not
				// free, so it is deleted in finally even when the conversion fails.
				NativeMethods.DeleteObject(hBitmap);
			}

			return bitSrc;
		}
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName fills in the caller's name only when no name is passed; the setters
		/// here always pass one.
		/// </summary>
		public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
		private ObservableCollection<FamilyFilePreProcessedInfo> LoadFiles(IList<FamilyFilePreProcessedInfo> familyFileInfoList)
		{
			ObservableCollection<FamilyFilePreProcessedInfo> result = new ObservableCollection<FamilyFilePreProcessedInfo>();
			if (familyFileInfoList != null)
			{
				result = new ObservableCollection<FamilyFilePreProcessedInfo>(familyFileInfoList.Where(f => f.CanBeProcessed).ToList()); 
			}
			return result;
		}
	}
}
