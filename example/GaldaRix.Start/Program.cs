// The start example: does Revit's part against the stand-in (stubs/) and no more. It starts the
// add-in as Revit does, prints the panels, buttons and panes it made, then runs the Family Browser
// button's command. Needs .NET Framework with WPF, so it runs on Windows.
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

        Console.WriteLine($"Ribbon.OnStartup: {new GaldaRix.Ribbon().OnStartup(controlled)}");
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
            Console.WriteLine($"{familyBrowserButton.ItemText}: {result}; pane \"{pane.Value.Title}\" shown: {new DockablePane(pane.Key).IsShown()}");
    }
}
