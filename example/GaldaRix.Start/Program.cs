// The start example: does Revit's part against the stand-in (stubs/) and no more. It starts the
// add-in as Revit does, prints the panels, buttons and panes it made, runs the Family Browser
// button's command and shows the pane's page in a window, as Revit docks it; closing the window
// shuts the add-in down. Needs .NET Framework with WPF, so it runs on Windows.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        var uiApplication = new UIApplication(new Application("2024"));
        UIApplication.Current = uiApplication;
        var controlled = new UIControlledApplication(uiApplication);

        var ribbon = new GaldaRix.Ribbon();
        Console.WriteLine($"Ribbon.OnStartup: {ribbon.OnStartup(controlled)}");
        foreach (var panel in controlled.Panels)
        {
            Console.WriteLine($"Panel \"{panel.Name}\"");
            foreach (PushButton button in panel.GetItems())
                Console.WriteLine($"  Button \"{button.ItemText}\" runs {button.ClassName}");
        }
        foreach (var pane in controlled.Panes)
            Console.WriteLine($"Pane \"{pane.Value.Title}\" ({pane.Key.Guid})");

        var familyBrowserButton = (PushButton)controlled.Panels[0].GetItems()[0];
        var command = (IExternalCommand)typeof(GaldaRix.Ribbon).Assembly.CreateInstance(familyBrowserButton.ClassName);
        string message = "";
        var result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
        foreach (var pane in controlled.Panes)
        {
            var shown = new DockablePane(pane.Key).IsShown();
            Console.WriteLine($"{familyBrowserButton.ItemText}: {result}; pane \"{pane.Value.Title}\" shown: {shown}");
            if (!shown)
                continue;
            // Revit docks the element that the pane's provider gives; here it goes into a window.
            var data = new DockablePaneProviderData();
            pane.Value.Provider.SetupDockablePane(data);
            new System.Windows.Window { Title = pane.Value.Title, Content = data.FrameworkElement, Width = 420, Height = 760 }.ShowDialog();
        }
        Console.WriteLine($"Ribbon.OnShutdown: {ribbon.OnShutdown(controlled)}");
    }
}
