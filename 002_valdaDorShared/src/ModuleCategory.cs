using System;

namespace valdaDor.Shared
{
    // Enum para identificar programáticamente la pestaña de la cinta
    public enum ModuleCategory
    {
        /// <summary>
        /// FreeTools is 0, so an unset category defaults to it.
        /// </summary>
        FreeTools,
        Arquitectura,
        MEP,
        Estructuras,
        Productividad
    }
}
