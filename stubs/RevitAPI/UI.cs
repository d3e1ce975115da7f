// Stand-in for Revit's API (Autodesk.Revit.UI): Revit can't run here.
// Holds only the members that this project, its example and its tests call; dialogs print to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> ids = new List<ElementId>();
        public ICollection<ElementId> GetElementIds() => ids.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) { ids = elementIds.ToList(); }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Cancelled, Failed }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }

    public static class TaskDialog
    {
        public static void Show(string title, string mainInstruction) => Console.WriteLine($"[{title}] {mainInstruction}");
    }

    public class UIControlledApplication
    {
        /// <summary>The ribbon's tabs and their panels, in the order they were created.</summary>
        public Dictionary<string, List<RibbonPanel>> Tabs { get; } = new Dictionary<string, List<RibbonPanel>>();

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.ContainsKey(tabName)) throw new ArgumentException("La pestaña ya existe: " + tabName);
            Tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (GetRibbonPanels(tabName).Any(p => p.Name == panelName)) throw new ArgumentException("El panel ya existe: " + panelName);
            var panel = new RibbonPanel(panelName);
            Tabs[tabName].Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => Tabs[tabName].ToList();
    }

    public class RibbonPanel
    {
        private readonly List<PushButton> items = new List<PushButton>();
        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }
        public PushButton AddItem(PushButtonData itemData)
        {
            var button = new PushButton(itemData);
            items.Add(button);
            return button;
        }
        public IList<PushButton> GetItems() => items.ToList();
    }

    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Text = text; AssemblyName = assemblyName; ClassName = className;
        }
        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class PushButton
    {
        private readonly PushButtonData data;
        internal PushButton(PushButtonData data) { this.data = data; }
        public string ItemText => data.Text;
        public string AssemblyName => data.AssemblyName;
        public string ClassName => data.ClassName;
        public string ToolTip { get; set; }
    }
}
