/*
 * Lazily builds one specify-types window and its view model, and shares them through the static
 * Instance property. The view model gets an ExternalEvent wrapping SpecifyTypesEventHandler, so it
 * can ask Revit to run the handler in API context. Show reuses the open window instead of stacking
 * copies.
 */
using GaldaRix.FamilyBrowser.Model;
using GaldaRix.FamilyBrowser.UIView;
using GaldaRix.FamilyBrowser.ViewModel;

namespace GaldaRix.FamilyBrowser
{
    internal class SpecifyTypesSingleton
    {
        private static SpecifyTypesSingleton _instance;

        public SpecifyTypesSingleton()
        {
            //Create ViewModel
            ViewModel = new SpecifyTypesVM();
            //Create ViewModel Request
            ViewModel.LoadFamilyTypesEvent = ExternalEvent.Create(new SpecifyTypesEventHandler());
            //Create view and set DataContext
            View = new SpecifyTypesUI() { DataContext = ViewModel };
            // A closed WPF window cannot be shown again, so clearing the instance makes the next
            // Instance access build a new pair.
            View.Closed += (s, e) =>
            {
                _instance = null;
            };
        }

        public static SpecifyTypesSingleton Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SpecifyTypesSingleton();
                }
                return _instance;
            }
        }

        public SpecifyTypesUI View { get; set; }

        public SpecifyTypesVM ViewModel { get; set; }

        // activates the window if it is already open, otherwise shows it.
        public static void Show()
        {
            // Instance builds the pair on first use, so this check always has a window.
            if (Instance.View.IsLoaded)
            {
                Instance.View.Activate();
            }
            else
            {
                Instance.View.Show();
                Instance.View.Focus();
            }
        }
    }
}
