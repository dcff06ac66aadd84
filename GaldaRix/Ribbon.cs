using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

using Autodesk.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using GaldaRix.FamilyBrowser;
using GaldaRix.FamilyBrowser.UIView;
using GaldaRix.ViewModel;

using Notification.Wpf;
using ricaun.Revit.UI.StatusBar;

using Nice3point.Revit.Extensions;


namespace GaldaRix
{
    /// <summary>
    /// Revit entry point: at startup it loads UI libraries, adds the Family Browser button and
    /// registers the dockable pane; shutdown saves the pane's folders and favourites.
    /// </summary>
    public class Ribbon : IExternalApplication
    {
        public static FamilyBrowserUI DockPanel;
        public static FamilyBrowserVM FamilyBrowserVM;

        public Result OnShutdown(UIControlledApplication application)
        {
            // The pane is not unloaded when Revit closes, so its folders and favourites are saved here.
            FamilyBrowserVM?.CloseWindow();
            return Result.Succeeded;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            // Revit initial

            WT.Revit.RevitApp.Init(application);

            // Tool Path

            ToolPath.DllPath = Assembly.GetExecutingAssembly().Location;
            // VersionPath is the folder holding the add-in dll, used as the base for the library
            // paths below.
            ToolPath.VersionPath = Directory.GetParent(ToolPath.DllPath).ToString();

            // Load Asembly

            try
            {
                // These libraries are loaded from the add-in's own folder before any view using
                // them is created; a missing file shows the exception text and startup goes on.
                Assembly.LoadFile(ToolPath.VersionPath + @"\MaterialDesignThemes.Wpf.dll");
                Assembly.LoadFile(ToolPath.VersionPath + @"\MaterialDesignColors.dll");
                Assembly.LoadFile(ToolPath.VersionPath + @"\Ookii.Dialogs.Wpf.dll");
                Assembly.LoadFile(ToolPath.VersionPath + @"\GaldaRixUI.dll");
            }
            catch (Exception e) { MessageBox.Show(e.ToString()); }

            //Create ribbon panel.
            RibbonPanel familyBrowserPanel = application.CreateRibbonPanel("Family Browser");

            //Create new PushButtonData and add to panel.
            PushButton familyBrowserButton = familyBrowserPanel.AddPushButton<FamilyBrowserCmd>("Family Browser");
            // The icon is an embedded resource named "GaldaRix.Icons." plus the file name, e.g.
            // "GaldaRix.Icons.familyBrowser.png".
            familyBrowserButton.LargeImage = NewBitmapImage("familyBrowser.png");

            // The Thumbnail Maker's panel; of its buttons only Batch has a command in this add-in.
            var thumbnailMakerRibbon = new GaldaRixRibbonContainer { GaldaRixPanel = application.CreateRibbonPanel("Thumbnail Maker") };
            thumbnailMakerRibbon.Batch = thumbnailMakerRibbon.GaldaRixPanel.AddPushButton<ThumbnailMaker.Actions.BatchAction>("Batch");

            // ThemeManager
            var themeManager = ThemeManager.ThemeManager.Instance;
            
            // FamilyBrowserUI Docking Panel INIT VALUE
            FamilyBrowserVM = new FamilyBrowserVM();
            DockPanel = new FamilyBrowserUI
            {
                DataContext = FamilyBrowserVM
            };


            // The pane id must stay constant and unique to this pane, since Revit tracks the pane
            // by this Guid between sessions.
            DockablePaneId paneId =
               new DockablePaneId(new Guid("2CDBDA01-3EF3-485E-A56E-B400E4CD71D8"));// specify a unique guid per dockable panel

            // Pane registration is done during startup, so the view and its view model are built
            // here and kept in static fields for other code to use.
            application.RegisterDockablePane(paneId, "Family Browser", DockPanel);

            return Result.Succeeded;
        }

        /// <summary>
        /// If no resource has that name the stream is null and the image has no source.
        /// </summary>
        private static BitmapImage NewBitmapImage(string imageName)
        {
            string nsp = "GaldaRix";
            Stream iconStream = Assembly.GetExecutingAssembly().
                        GetManifestResourceStream(nsp + ".Icons." + imageName);

            BitmapImage im = new BitmapImage();
            im.BeginInit();
            im.StreamSource = iconStream;
            im.EndInit();
            return im;
        }
    }
}
