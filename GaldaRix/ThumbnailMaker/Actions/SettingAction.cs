/*
 * Builds and shows the thumbnail settings dialog. The constructor wires relay commands into a
 * SettingsViewModel, sets initial control flags and loads or creates the settings before binding
 * the view model and showing the dialog modally, so creating the object runs the whole dialog. A
 * config file in the roaming application data folder holds, on its first line, the path of the XML
 * file with the settings. Commands receive either the dialog or the view model as their parameter
 * and return quietly when the cast fails. Saving writes the XML through XMLSaveManager and
 * rewrites the config pointer.
 */
using GaldaRix.Settings;
using GaldaRix.ThumbnailMaker.View;
using GaldaRix.ThumbnailMaker.ViewModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using System.Windows;

namespace GaldaRix.ThumbnailMaker.Actions
{
    public class SettingAction
    {
        public SettingAction()
        {
            var vm = new SettingsViewModel
            {
                btn3DAdd_Click = new RelayCommand<object>(btn3DAdd_Invoke),
                btn3DCategory_Click = new RelayCommand<object>(btn3DCategory_Invoke),
                btn3DRemove_Click = new RelayCommand<object>(btn3DRemove_Invoke),
                btnOK_Click = new RelayCommand<object>(btnOK_Invoke),
                btnSave_Click = new RelayCommand<object>(btnSave_Invoke)

            };

            // Flags and settings are set before DataContext is assigned, so the dialog binds to a
            // filled view model.
            settingsWindow_Loaded(vm);
            InitSettingsViewModel(vm);
            var settingsDialog = new SettingsDialog();
            settingsDialog.DataContext = vm;
            // Blocks until the dialog closes, so the constructor returns only after that.
            settingsDialog.ShowDialog();

        }
        /// <summary>
        /// Expects the dialog as parameter and lets the user pick a new XML location.
        /// </summary>
        void btnSave_Invoke(object obj)
        {
            var settingsDialog = obj as SettingsDialog;

            var vm = settingsDialog?.DataContext as SettingsViewModel;
            if (vm is null) return;
            SaveSettingsXMLFileDialog(vm: vm);
        }

        /// <summary>
        /// Opens the custom category dialog on the current settings and selected 3D row, then takes
        /// its settings back.
        /// </summary>
        void btn3DCategory_Invoke(object obj)
        {
            var settingsDialog = obj as SettingsDialog;

            var vm = settingsDialog?.DataContext as SettingsViewModel;
            if (vm is null) return;

            var dialog = new AddCustomCategoriesDialog(
                vm.GaldaRixSettings,
                vm.GaldaRixSettings.Grid3DCustomSelectedIndex,
                true,
                vm.EnabledControls);
            dialog.ShowDialog();
            vm.GaldaRixSettings = dialog.GaldaRixSettings;
            UpdateWindowBindings(settingsDialog, vm);

        }
        /// <summary>
        /// Recomputes each override's AppliedCategoriesLabel so the grid shows the edited
        /// categories.
        /// </summary>
        void UpdateWindowBindings(SettingsDialog window, SettingsViewModel vm)
        {
            foreach (var setting in vm.GaldaRixSettings.GaldaRix3DoverrideSettingsList)
            {
                setting.AppliedCategoriesLabel = setting.GetAppliedCategoriesLabel();
            }
        }

        /// <summary>
        /// Resolves paths and fills vm.GaldaRixSettings. For example, with %APPDATA% as the roaming
        /// folder the config file is %APPDATA%\GaldaRix\GaldaRix.config.
        /// </summary>
        void InitSettingsViewModel(SettingsViewModel vm)
        {
            vm.GaldaRixFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GaldaRix";
            vm.GaldaRixConfigFile = vm.GaldaRixFolder + @"\GaldaRix.config";
            vm.GaldaRixXMLFile = vm.GaldaRixFolder + @"\GaldaRixSettings.xml";
            vm.GaldaRixSettings = new GaldaRixSettings();
            // Errors creating the folder are ignored here.
            try
            {
                if (!Directory.Exists(vm.GaldaRixFolder))
                {
                    Directory.CreateDirectory(vm.GaldaRixFolder);
                }
            }
            catch (Exception)
            {
            }

            // On first run, answering No returns with default settings and XMLSettingFile left
            // unset.
            if (!File.Exists(vm.GaldaRixConfigFile))
            {
                if (MessageBox.Show("Settings file not found. Use default settings?", "Thumbnail Maker", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                // false overwrites the file, so the config holds exactly one line with the XML
                // path.
                using (StreamWriter writer = new StreamWriter(vm.GaldaRixConfigFile, false))
                {
                    writer.WriteLine(vm.GaldaRixXMLFile);
                }

                try
                {
                    XMLSaveManager.SaveXmlSettings(vm.GaldaRixSettings, vm.GaldaRixXMLFile);
                    // Set only when the default save succeeds.
                    vm.XMLSettingFile = vm.GaldaRixXMLFile;
                }
                catch (Exception)
                {
                    MessageBox.Show("Settings file is corrupt.");
                }
            }
            else
            {
                using (StreamReader reader = new StreamReader(vm.GaldaRixConfigFile))
                {
                    // Only the first line is read. An empty file gives null, which File.Exists
                    // treats as missing.
                    vm.XMLSettingFile = reader.ReadLine();
                }
            }

            // A config pointing to a missing XML file asks again, then lets the user choose where
            // to save defaults.
            if (!File.Exists(vm.XMLSettingFile))
            {
                if (MessageBox.Show("Settings file not found. Use default settings?", "Thumbnail Maker", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                SaveSettingsXMLFileDialog(vm);
            }
            else
                vm.GaldaRixSettings = XMLLoadManager.LoadLocalSettings();
        }

        /// <summary>
        /// Starts in the current XML file's folder if that file exists, otherwise in the GaldaRix
        /// folder. Cancel changes nothing.
        /// </summary>
        void SaveSettingsXMLFileDialog(SettingsViewModel vm)
        {
            var dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = "XML Files | *.xml";

            if (File.Exists(vm.XMLSettingFile))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(vm.XMLSettingFile);
            }
            else
            {
                dialog.InitialDirectory = vm.GaldaRixFolder;
            }
            dialog.Title = "Choose a location to save the file";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The path is assigned before writing, and the config pointer is rewritten
                    // only after the XML save returns.
                    vm.XMLSettingFile = dialog.FileName;
                    XMLSaveManager.SaveXmlSettings(vm.GaldaRixSettings, vm.XMLSettingFile);
                    using (StreamWriter writer = new StreamWriter(vm.GaldaRixConfigFile, false))
                    {
                        writer.WriteLine(vm.XMLSettingFile);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Settings file is corrupt.");
                }
            }
        }

        /// <summary>
        /// When the XML file exists, saves and closes. A save error shows its message and keeps the
        /// dialog open.
        /// </summary>
        void btnOK_Invoke(object obj)
        {
            var settingsDialog = obj as SettingsDialog;

            var vm = settingsDialog?.DataContext as SettingsViewModel;
            if (vm is null) return;
            if (File.Exists(vm.XMLSettingFile))
            {
                try
                {
                    XMLSaveManager.SaveXmlSettings(vm.GaldaRixSettings, vm.XMLSettingFile);
                    settingsDialog.DialogResult = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                // With no valid path the dialog closes without saving, and only on Yes.
                if (MessageBox.Show("Error with setting file path.", "Thumbnail Maker", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    settingsDialog.DialogResult = true;
                }
            }
        }
        /// <summary>
        /// Expects the view model as parameter and appends a default override entry to the 3D list.
        /// </summary>
        void btn3DAdd_Invoke(object obj)
        {
            var vm = obj as SettingsViewModel;
            if (vm is null) return;
            vm.GaldaRixSettings.GaldaRix3DoverrideSettingsList.Add(new GaldaRixOverrideSettings());
        }
        /// <summary>
        /// Removes the selected 3D entry after a Yes confirmation, or prompts when no entry is
        /// selected.
        /// </summary>
        void btn3DRemove_Invoke(object obj)
        {
            var vm = obj as SettingsViewModel;
            if (vm is null) return;
            if (vm.GaldaRixSettings.Grid3DCustomSelectedItem != null)
            {
                var result = MessageBox.Show("Are you sure you want to delete these appearances?", "Thumbnail Maker", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                if (result == true)
                {
                    vm.GaldaRixSettings.GaldaRix3DoverrideSettingsList.Remove(vm.GaldaRixSettings.Grid3DCustomSelectedItem);
                }
            }
            else
            {
                MessageBox.Show("Please select an item to remove.");
            }
        }
        /// <summary>
        /// Enables controls and hides the auto-save option, the desktop warning and the scale
        /// panels.
        /// </summary>
        void settingsWindow_Loaded(SettingsViewModel vm)
        {
            vm.EnabledControls = true;
            vm.checkAutoSaveVisible = false;
            vm.DesktopWarningVisible = false;
            vm.stk2dviewscaleVisible = false;
            vm.stk3dviewscaleVisible = false;
            vm.gridColumnScaleVisible = false;
        }

    }
}
