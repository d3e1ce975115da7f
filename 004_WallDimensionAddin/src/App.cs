/*
 * Registers a ribbon tab and panel when Revit starts and puts one push button on them. The button
 * runs the wall-dimension command from this same assembly. Tab and panel creation tolerate entries
 * that already exist, so the button still gets a place if they were made earlier.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace WallDimensionAddin
{
    /// <summary>
    /// Punto de entrada del Complemento. Se ejecuta al abrir Revit.
    /// </summary>
    public class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            string tabName = "valdaDor";
            string panelName = "Dimensiones";

            // 1. Crear Pestaña
            try { application.CreateRibbonTab(tabName); } catch (Exception) { }

            // 2. Crear Panel
            RibbonPanel ribbonPanel = null;
            // Creating a panel that already exists throws, so the catch looks the panel up by name
            // in the tab instead. If neither step yields a panel, startup reports failure.
            try
            {
                ribbonPanel = application.CreateRibbonPanel(tabName, panelName);
            }
            catch (Exception)
            {
                List<RibbonPanel> panels = application.GetRibbonPanels(tabName);
                foreach (RibbonPanel p in panels)
                {
                    if (p.Name == panelName)
                    {
                        ribbonPanel = p;
                        break;
                    }
                }
            }

            if (ribbonPanel == null) return Result.Failed;

            // 3. Crear Botón apuntando a la clase GetWallDimensions
            string thisAssemblyPath = Assembly.GetExecutingAssembly().Location;
            // The last argument must be the full type name of the command class, and the assembly
            // path points Revit to this loaded file.
            PushButtonData btnData = new PushButtonData(
                "BtnDimensionesMuro",
                "Dimensión\nMuros",
                thisAssemblyPath,
                "WallDimensionAddin.GetWallDimensions"
            );

            PushButton pbDimension = ribbonPanel.AddItem(btnData) as PushButton;
            pbDimension.ToolTip = "Calcula y llena el parámetro DIMENSION de TODOS los muros del modelo automáticamente.";

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
