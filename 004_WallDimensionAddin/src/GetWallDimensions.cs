/*
 * Writes each wall instance's length, height and thickness in meters into its text parameter named
 * DIMENSION. A license gate runs first: on failure the user sees the machine code and is asked for
 * a key, which is saved and checked again before anything else happens. The walls are then
 * collected, read and written inside one manual transaction, and a dialog reports how many were
 * updated and how many were skipped. Errors after the license step become a failed result carrying
 * the exception message.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValdaDor.Licensing;

namespace WallDimensionAddin
{
    /// <summary>
    /// Manual mode leaves transaction handling to the command, which is why the write loop opens
    /// and commits its own transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class GetWallDimensions : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // ==========================================
            // 0. VALIDACIÓN DE LICENCIA LIGADA AL EQUIPO
            // ==========================================
            if (!LicenseManager.IsLicenseValid())
            {
                // Obtiene el ID de la máquina y muestra un cuadro para ingresar la clave
                string myMachineId = LicenseManager.GetCurrentMachineId();

                // Usa Microsoft.VisualBasic.Interaction.InputBox para capturar la Key rápido sin construir toda la ventana de WPF
                string inputKey = Microsoft.VisualBasic.Interaction.InputBox(
                    $"Licencia NO encontrada o expirada.\n" +
                    $"Tu Código de Máquina es: {myMachineId}\n\n" +
                    $"Envía este código por WhatsApp a valdaDor para recibir tu Clave de Activación e ingrésala abajo:",
                    "Activación Requerida - valdaDor Muros",
                    ""
                );

                // An empty or whitespace entry, including closing the input box, cancels the
                // command without saving anything.
                if (!string.IsNullOrWhiteSpace(inputKey))
                {
                    // Guarda y prueba la clave ingresada
                    LicenseManager.SaveLicenseKey(inputKey);

                    // The validity check runs again after saving. Only a passing result lets the
                    // command go on to the walls; otherwise it stops with Cancelled.
                    if (!LicenseManager.IsLicenseValid())
                    {
                        TaskDialog.Show("Error de Activación", "La clave ingresada es inválida o corresponde a otra máquina.");
                        return Result.Cancelled;
                    }
                    else
                    {
                        TaskDialog.Show("Activación Exitosa", "¡Gracias por activar valdaDor! El plugin se ha desbloqueado correctamente.");
                    }
                }
                else
                {
                    return Result.Cancelled; 
                }
            }


            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;


            try
            {
                // 1. RECOLECTAR TODOS LOS MUROS DEL PROYECTO
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                // Excluding element types keeps only placed walls in the collection.
                ICollection<Element> allWalls = collector.OfClass(typeof(Wall))
                                                      .WhereElementIsNotElementType()
                                                      .ToElements();

                // With no walls, the command ends as a success before any transaction is opened.
                if (allWalls.Count == 0)
                {
                    TaskDialog.Show("Aviso", "No se encontraron muros en este proyecto.");
                    return Result.Succeeded;
                }

                int updatedCount = 0;
                int missingParamCount = 0;

                // 2. TRANSACCIÓN DE COLECTA DE DATOS Y ACTUALIZACIÓN
                using (Transaction trans = new Transaction(doc, "Asignar Dimensiones Globales a Muros"))
                {
                    // All walls are written in this single transaction, so the whole update is one
                    // undo step. An exception before Commit leaves the using block without
                    // committing, and the changes are not kept.
                    trans.Start();

                    foreach (Element elem in allWalls)
                    {
                        Wall wall = elem as Wall;
                        if (wall == null) continue;

                        // A) Obtener Espesor nativo (Width) en pies internos
                        double widthInternal = wall.Width;

                        // B) Obtener Altura y Longitud en pies internos
                        Parameter paramHeight = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM);
                        // A wall without this height parameter is reported with height 0, printed
                        // as A: 0.00m.
                        double heightInternal = paramHeight != null ? paramHeight.AsDouble() : 0.0;

                        Parameter paramLength = wall.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);
                        double lengthInternal = paramLength != null ? paramLength.AsDouble() : 0.0;

                        // =========================================================
                        // C) CONVERSIÓN A METROS
                        // =========================================================
                        double wMeters = UnitUtils.ConvertFromInternalUnits(widthInternal, UnitTypeId.Meters);
                        // Revit stores lengths internally in feet. For example, a 10 ft wall gives
                        // 3.048 m and prints as L: 3.05m, and a 0.5 ft width gives 0.1524 m,
                        // printed as E: 0.152m.
                        double hMeters = UnitUtils.ConvertFromInternalUnits(heightInternal, UnitTypeId.Meters);
                        double lMeters = UnitUtils.ConvertFromInternalUnits(lengthInternal, UnitTypeId.Meters);

                        // Formatear el texto (2 decimales para Largo/Alto, 3 para Espesor)
                        string formattedDim = $"L: {lMeters:F2}m | A: {hMeters:F2}m | E: {wMeters:F3}m";

                        // D) Buscar y escribir el parámetro 'DIMENSION'
                        Parameter paramDimension = wall.LookupParameter("DIMENSION");

                        // A parameter that is absent or read-only is not written, and both cases
                        // add to the skipped total.
                        if (paramDimension != null && !paramDimension.IsReadOnly)
                        {
                            paramDimension.Set(formattedDim);
                            updatedCount++;
                        }
                        else
                        {
                            missingParamCount++;
                        }
                    }

                    trans.Commit();
                }

                // 3. MENSAJE DE REPORTE FINAL
                string summary = $"Proceso completado con éxito.\n\nMuros actualizados: {updatedCount}";
                // The skipped line appears only when at least one wall was not written.
                if (missingParamCount > 0)
                {
                    summary += $"\nMuros omitidos (Falta parámetro 'DIMENSION'): {missingParamCount}";
                }

                TaskDialog.Show("ValdaDor - Reporte Automatizado", summary);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Revit shows the text returned through this ref argument when the command reports
                // failure.
                message = ex.Message;
                return Result.Failed;
            }
        }
    }
}
