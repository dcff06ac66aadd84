/*
 * Lazily builds one import-views window and its view model, and shares them through the static
 * Instance property. The view model gets an ExternalEvent wrapping LoadViewsEventHandler, so it
 * can ask Revit to run the handler in API context. Show reuses the window, and Reset swaps in a
 * fresh pair.
 */
using GaldaRix.FamilyBrowser.Model;
using GaldaRix.FamilyBrowser.UIView;
using GaldaRix.FamilyBrowser.ViewModel;

namespace GaldaRix.FamilyBrowser
{
    internal class ImportViewsSingleton
    {
        private static ImportViewsSingleton _instance;

        public ImportViewsSingleton()
        {
            //Create ViewModel
            ViewModel = new ImportViewsVM();
            //Create ViewModel Request
            ViewModel.LoadViewsEvent = ExternalEvent.Create(new LoadViewsEventHandler());
            //Create view and set DataContext
            View = new ImportViewsUI { DataContext = ViewModel };
            // A closed WPF window cannot be shown again, so clearing the instance makes the next
            // Instance access build a new window and view model.
            View.Closed += (s, e) =>
            {
                _instance = null;
            };
        }

        public static ImportViewsSingleton Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ImportViewsSingleton();
                }
                return _instance;
            }
        }

        public ImportViewsUI View { get; set; }
        public ImportViewsVM ViewModel { get; set; }

        // activates the window if it is already open, otherwise shows it.
        public static void Show()
        {
            // IsLoaded separates a window already on screen, which only needs activating, from a
            // new one that must be shown first.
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

        // To reset the open window if it is already open
        public static void Reset()
        {
            if (Instance != null)
            {
                Instance.View.Close();
                // Close raises the Closed handler, which sets _instance to null first; this line
                // then installs the new pair.
                _instance = new ImportViewsSingleton();
            }
        }
    }
}
