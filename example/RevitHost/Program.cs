// Example host: does Revit's part and no more. It reads the .addin manifests beside it, starts their
// applications, prints the ribbon, opens a small model built with the Revit stand-in and runs every
// button's command and every "Command" add-in the way Revit would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

public static class RevitHost
{
    public static void Main(string[] args)
    {
        // Con e-mail y contraseña: primero el inicio de sesión en el servidor de licencias
        if (args.Length >= 2)
        {
            var (success, loginMessage) = valdaDor.Shared.LicenseManager.LoginAsync(args[0], args[1]).Result;
            Console.WriteLine($"LoginAsync: {success} {loginMessage}");
            foreach (string module in Enum.GetNames(typeof(valdaDor.Shared.ModuleCategory)))
                Console.WriteLine($"IsPremiumActive({module}): {valdaDor.Shared.LicenseManager.IsPremiumActive(module)}");
        }

        string dir = AppDomain.CurrentDomain.BaseDirectory;
        var application = new UIControlledApplication();
        var commands = new List<(string Assembly, string ClassName)>();

        foreach (var addIn in Directory.GetFiles(dir, "*.addin").SelectMany(f => XDocument.Load(f).Root.Elements("AddIn")))
        {
            string assembly = Path.Combine(dir, (string)addIn.Element("Assembly"));
            string className = (string)addIn.Element("FullClassName");
            if ((string)addIn.Attribute("Type") == "Application")
                Console.WriteLine($"{className}.OnStartup: {Create<IExternalApplication>(assembly, className).OnStartup(application)}");
            else
                commands.Add((assembly, className));
        }

        foreach (var tab in application.Tabs)
            foreach (var panel in tab.Value)
                foreach (var button in panel.GetItems())
                {
                    Console.WriteLine($"Cinta: {tab.Key} > {panel.Name} > {button.ItemText.Replace('\n', ' ')} ({button.ClassName})");
                    commands.Insert(0, (button.AssemblyName, button.ClassName));
                }

        var uiDocument = OpenModel();
        foreach (var (assembly, className) in commands)
        {
            Result result = Run(assembly, className, uiDocument, out string message);
            Console.WriteLine($"{className}: {result} {message}");
        }
    }

    /// <summary>Creates the class that a manifest or button names, as Revit does.</summary>
    static T Create<T>(string assembly, string className) => (T)Activator.CreateInstance(Assembly.LoadFrom(assembly).GetType(className, true));

    /// <summary>Runs a command on the active document; what it throws becomes Failed and its message.</summary>
    public static Result Run(string assembly, string className, UIDocument uiDocument, out string message)
    {
        message = "";
        try
        {
            var data = new ExternalCommandData { Application = new UIApplication { ActiveUIDocument = uiDocument } };
            return Create<IExternalCommand>(assembly, className).Execute(data, ref message, new ElementSet());
        }
        catch (Exception ex)
        {
            message = ex.Message;
            return Result.Failed;
        }
    }

    /// <summary>A level, a basic wall type, two walls with a DIMENSION parameter, a floor type and one slab, all selected.</summary>
    public static UIDocument OpenModel()
    {
        var doc = new Document();
        var level = Level.Create(doc, 0.0);
        var concrete = Material.Create(doc, "Concreto");
        var wallType = new WallType(doc, "Muro básico - 15cm");
        wallType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[] { new CompoundStructureLayer(15 / 30.48, MaterialFunctionAssignment.Structure, concrete) }));
        var floorType = new FloorType(doc, "Losa - 20cm");
        floorType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[] { new CompoundStructureLayer(20 / 30.48, MaterialFunctionAssignment.Structure, concrete) }));

        var corners = new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 15, 0), new XYZ(0, 15, 0) };
        var selected = new List<ElementId>();
        for (int i = 0; i < 2; i++)
        {
            var wall = Wall.Create(doc, Line.CreateBound(corners[i], corners[i + 1]), wallType.Id, level.Id, 10.0, 0.0, false, false);
            wall.AddParameter("DIMENSION", "");
            selected.Add(wall.Id);
        }
        var outline = CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4])).ToList());
        selected.Add(Floor.Create(doc, new List<CurveLoop> { outline }, floorType.Id, level.Id).Id);

        var uiDocument = new UIDocument(doc);
        uiDocument.Selection.SetElementIds(selected);
        return uiDocument;
    }
}
