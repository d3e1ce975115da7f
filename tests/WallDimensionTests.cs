/*
 * Tests the ribbon setup of the wall-dimension add-in and its activation flow. With no key file
 * present, running the command opens an activation dialog. A background thread answers that dialog
 * while RevitHost runs the command on the calling thread and console output is captured. The tests
 * then check the result, the printed output, the key file and the walls' DIMENSION values.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WallDimensionAddin;
using Xunit;

namespace ValdaDor.Tests;

public class WallDimensionTests
{
    /// <summary>
    /// Each test starts with no saved key, so the command always opens the activation dialog.
    /// </summary>
    public WallDimensionTests() => KeyFile.Delete();

    [Fact]
    public void OnStartupAddsTheButtonToTheDimensionesPanelEvenWhenThePanelExists()
    {
        var application = new UIControlledApplication();
        Assert.Equal(Result.Succeeded, new App().OnStartup(application));

        var panel = Assert.Single(application.GetRibbonPanels("valdaDor"));
        Assert.Equal("Dimensiones", panel.Name);
        var button = Assert.Single(panel.GetItems());
        Assert.Equal(typeof(GetWallDimensions), Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName));

        // A second startup must reuse the existing "Dimensiones" panel and add a second button to
        // it, not a second panel.
        Assert.Equal(Result.Succeeded, new App().OnStartup(application));
        Assert.Equal(2, Assert.Single(application.GetRibbonPanels("valdaDor")).GetItems().Count);
    }

    [Fact]
    public void AWrongKeyIsSavedThenRefusedAndTheModelIsUntouched()
    {
        var (result, output, document) = RunAnsweringTheActivationDialog("999999-00000000");

        Assert.Equal(Result.Cancelled, result);
        Assert.Contains("[Error de Activación]", output);
        // The key typed by the user is written to the file even though it fails validation.
        Assert.Equal("999999-00000000", File.ReadAllText(KeyFile.Location));
        // The refused command must leave every wall's DIMENSION parameter empty.
        Assert.All(new FilteredElementCollector(document).OfClass(typeof(Wall)), w => Assert.Equal("", w.LookupParameter("DIMENSION").AsString()));
    }

    [Fact]
    public void CancellingTheActivationDialogSavesNoKey()
    {
        var (result, _, _) = RunAnsweringTheActivationDialog(null);

        Assert.Equal(Result.Cancelled, result);
        Assert.False(File.Exists(KeyFile.Location));
    }

    /// <summary>Runs the button's command as the example host does; a user types the key and presses OK, or presses Cancel (key null).</summary>
    static (Result, string, Document) RunAnsweringTheActivationDialog(string key)
    {
        // A background thread, so it cannot keep the test process alive if no dialog ever appears.
        var user = new Thread(() =>
        {
            Form dialog;
            while ((dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible)) == null) Thread.Sleep(50);
            // Controls must be changed on the thread that owns the form, so the answer is
            // marshalled there with Invoke.
            dialog.Invoke(new Action(() =>
            {
                if (key != null) dialog.Controls.OfType<TextBox>().Single().Text = key;
                (key != null ? dialog.AcceptButton : dialog.CancelButton).PerformClick();
            }));
        }) { IsBackground = true };
        user.Start();

        var document = RevitHost.OpenModel();
        var output = new StringWriter();
        // The console writer is kept so the finally block can restore it even if the command
        // throws.
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Result result = RevitHost.Run(typeof(GetWallDimensions).Assembly.Location, "WallDimensionAddin.GetWallDimensions", document, out _);
            return (result, output.ToString(), document.Document);
        }
        finally
        {
            Console.SetOut(console);
        }
    }
}
