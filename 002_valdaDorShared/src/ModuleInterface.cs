using System;
using System.Collections.Generic;
using System.Reflection;

namespace valdaDor.Shared
{
    // Interfaz para la información de cada comando
    public interface IRevitCommandInfo
    {
        string CommandName { get; }      // El nombre del método (ej: "Render_SelectedItems")
        string ButtonText { get; }       // El nombre en la interfaz de Revit
        string ToolTip { get; }          // Texto de ayuda al hacer pasar el mouse
        string IconPath { get; }         // Ruta al nombre del icono .png/.ico (ej: "segmentar_icon.png")
        /// <summary>
        /// Together with FullClassName, this identifies which type in which .dll runs the command.
        /// </summary>
        string AssemblyName { get; }     // El nombre del archivo .dll donde está el comando
        string FullClassName { get; }    // Ruta de la clase en el DLL (ej: "dxlRender.Seccion.Segmentar")
    }

    // Interfaz para el Módulo principal
    public interface IRevitModule
    {
        string Name { get; }             // Por ejemplo: "Arquitectura"
        string Description { get; }      // Lo que verán en la tienda
        string Version { get; }
        bool IsFree { get; }             // Para tu modelo SaaS
        /// <summary>
        /// Chooses the ribbon tab this module's commands are placed under.
        /// </summary>
        ModuleCategory Category { get; }
        IEnumerable<IRevitCommandInfo> Commands { get; }
    }
}
