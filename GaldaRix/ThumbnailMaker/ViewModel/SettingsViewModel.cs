/*
 * A bindable view model for a settings window. It holds the settings object, several enable and
 * visibility flags, a few file path strings, the current grid selection and six command slots.
 * Every setter returns early when the new value equals the stored one; otherwise it stores the
 * value and raises PropertyChanged with the property's own name. The commands are never created
 * here: they stay null until code outside this class assigns them. Setters marked internal can
 * only be called from within the same assembly, so bound views can read those values but cannot
 * write them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GaldaRix.Controls;

namespace GaldaRix.ThumbnailMaker.ViewModel
{
    public class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// This field starts as an empty string, while the other string fields start as null, so
        /// the first change check here compares against "" rather than null.
        /// </summary>
        private string _XMLSettingFile = string.Empty;
        private GaldaRixSettings _galdarixSettings;
        private bool _enabledControls;
        private bool _readOnlyControls;
        private bool _checkAutoSaveVisible;
        private bool _IsDesktopWarningVisible;
        private bool _stk2dviewscaleVisible;
        private bool _stk3dviewscaleVisible;
        private bool _gridColumnScaleVisible;
        private string _GaldaRixFolder;
        private string _GaldaRixConfigFile;
        private string _GaldaRixXMLFile;
        /// <summary>
        /// Typed as object so that any selection value from the grid can be stored.
        /// </summary>
        private object _Grid3DCustomSelectedItems;

        /// <summary>
        /// Raised by OnPropertyChanged once per actual change, never for a no-op assignment.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Command

        /// <summary>
        /// Each command backing field is null until assigned, so a button bound to it stays inert
        /// until then.
        /// </summary>
        private System.Windows.Input.ICommand _btn3DAdd_Click;

        public System.Windows.Input.ICommand btn3DAdd_Click
        {
            get { return _btn3DAdd_Click; }
            set
            {
                // The static Equals treats two nulls as equal and otherwise defers to the
                // instance's Equals, which is reference equality unless the command type overrides
                // it.
                if (Equals(_btn3DAdd_Click, value)) return;
                _btn3DAdd_Click = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _btn3DRemove_Click;

        public System.Windows.Input.ICommand btn3DRemove_Click
        {
            get { return _btn3DRemove_Click; }
            set
            {
                if (Equals(_btn3DRemove_Click, value)) return;
                _btn3DRemove_Click = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _btnOK_Click;

        public System.Windows.Input.ICommand btnOK_Click
        {
            get { return _btnOK_Click; }
            set
            {
                if (Equals(_btnOK_Click, value)) return;
                _btnOK_Click = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _btnCancel_Click;

        public System.Windows.Input.ICommand btnCancel_Click
        {
            get { return _btnCancel_Click; }
            set
            {
                if (Equals(_btnCancel_Click, value)) return;
                _btnCancel_Click = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _btn3DCategory_Click;

        public System.Windows.Input.ICommand btn3DCategory_Click
        {
            get { return _btn3DCategory_Click; }
            set
            {
                if (Equals(_btn3DCategory_Click, value)) return;
                _btn3DCategory_Click = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _btnSave_Click;

        public System.Windows.Input.ICommand btnSave_Click
        {
            get { return _btnSave_Click; }
            // Only code in this assembly can assign the save command, unlike the other five
            // commands, whose setters are public.
            internal set
            {
                if (Equals(_btnSave_Click, value)) return;
                _btnSave_Click = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public GaldaRixSettings GaldaRixSettings
        {
            get { return _galdarixSettings; }
            set
            {
                // If GaldaRixSettings does not override Equals, only assigning a different
                // instance raises a change. Mutating the existing object raises nothing.
                if (Equals(_galdarixSettings, value)) return;
                _galdarixSettings = value;
                OnPropertyChanged();
            }
        }

        public bool EnabledControls
        {
            get { return _enabledControls; }
            set
            {
                // Plain value comparison: re-assigning the same flag raises no event.
                if (_enabledControls == value) return;
                _enabledControls = value;
                OnPropertyChanged();
            }
        }

        public bool ReadOnlyControls
        {
            get { return _readOnlyControls; }
            set
            {
                if (_readOnlyControls == value) return;
                _readOnlyControls = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The lower-case name is exactly what CallerMemberName passes, so bindings must use
        /// "checkAutoSaveVisible" with this casing.
        /// </summary>
        public bool checkAutoSaveVisible
        {
            get { return _checkAutoSaveVisible; }
            set
            {
                if (_checkAutoSaveVisible == value) return;
                _checkAutoSaveVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The event name is "DesktopWarningVisible", taken from the property, not from the backing
        /// field's name.
        /// </summary>
        public bool DesktopWarningVisible
        {
            get { return _IsDesktopWarningVisible; }
            set
            {
                if (_IsDesktopWarningVisible == value) return;
                _IsDesktopWarningVisible = value;
                OnPropertyChanged();
            }
        }

        public bool stk2dviewscaleVisible
        {
            get { return _stk2dviewscaleVisible; }
            set
            {
                if (_stk2dviewscaleVisible == value) return;
                _stk2dviewscaleVisible = value;
                OnPropertyChanged();
            }
        }

        public bool stk3dviewscaleVisible
        {
            get { return _stk3dviewscaleVisible; }
            set
            {
                if (_stk3dviewscaleVisible == value) return;
                _stk3dviewscaleVisible = value;
                OnPropertyChanged();
            }
        }

        public bool gridColumnScaleVisible
        {
            get { return _gridColumnScaleVisible; }
            set
            {
                if (_gridColumnScaleVisible == value) return;
                _gridColumnScaleVisible = value;
                OnPropertyChanged();
            }
        }

        public string XMLSettingFile
        {
            get { return _XMLSettingFile; }
            set
            {
                // The comparison is ordinal and case-sensitive: changing "a.xml" to "A.xml" raises
                // an event, while null to null does not.
                if (string.Equals(_XMLSettingFile, value, System.StringComparison.Ordinal)) return;
                _XMLSettingFile = value;
                OnPropertyChanged();
            }
        }

        public string GaldaRixFolder
        {
            get { return _GaldaRixFolder; }
            // Internal set: views can bind to read this path but cannot write it.
            internal set
            {
                if (string.Equals(_GaldaRixFolder, value, System.StringComparison.Ordinal)) return;
                _GaldaRixFolder = value;
                OnPropertyChanged();
            }
        }

        public string GaldaRixConfigFile
        {
            get { return _GaldaRixConfigFile; }
            internal set
            {
                if (string.Equals(_GaldaRixConfigFile, value, System.StringComparison.Ordinal)) return;
                _GaldaRixConfigFile = value;
                OnPropertyChanged();
            }
        }


        public string GaldaRixXMLFile
        {
            get { return _GaldaRixXMLFile; }
            internal set
            {
                if (string.Equals(_GaldaRixXMLFile, value, System.StringComparison.Ordinal)) return;
                _GaldaRixXMLFile = value;
                OnPropertyChanged();
            }
        }

        public object Grid3DCustomSelectedItems
        {
            get { return _Grid3DCustomSelectedItems; }
            internal set
            {
                // For a reference-type selection, only assigning a different object raises an
                // event. A selection object whose contents changed without being replaced raises
                // nothing.
                if (Equals(_Grid3DCustomSelectedItems, value)) return;
                _Grid3DCustomSelectedItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member, so a call inside
        /// EnabledControls's setter raises "EnabledControls". Passing a name explicitly overrides
        /// it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local first means that if the last subscriber detaches
            // between the null check and the call, the invocation does not hit null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
