/*
 * Builds a short machine identifier from WMI hardware data: it reads the processor ID and
 * baseboard serial number, joins them with a dash, hashes the result with SHA-256 and formats the
 * first four bytes as two groups of four hex digits. If the hardware path throws, it hashes the
 * machine name and OS version string instead, so the result has the same shape.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace ValdaDor.Licensing;

public static class MachineIdGenerator
{
    /// <summary>
    /// Generuje unikalny identyfikator maszyny bazujący na ID procesora i płyty głównej.
    /// </summary>
    /// <returns>Identyfikator w formacie XXXX-XXXX</returns>
    public static string GetMachineId()
    {
        try
        {
            string cpuId = GetWmiValue("Win32_Processor", "ProcessorId");
            string boardId = GetWmiValue("Win32_BaseBoard", "SerialNumber");

            string hardwareString = $"{cpuId}-{boardId}";
            return HashAndFormat(hardwareString);
        }
        catch
        {
            string fallbackString = Environment.MachineName + "-" + Environment.OSVersion.VersionString + "-Fallback";
            return HashAndFormat(fallbackString);
        }
    }

    private static string GetWmiValue(string wmiClass, string wmiProperty)
    {
        string value = "";
        try
        {
            using ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (value == "")
                {
                    try
                    {
                        // The loop stops at the first instance whose property read doesn't throw,
                        // even if that value is null and becomes empty.
                        value = mo[wmiProperty]?.ToString() ?? "";
                        break;
                    }
                    catch { }
                }
            }
        }
        catch
        {
        }
        return value.Trim();
    }

    private static string HashAndFormat(string input)
    {
        using var sha256 = SHA256.Create();
        byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
        
        // Four bytes give eight hex digits, so bytes 1A 2B 3C 4D become 1A2B3C4D, then 1A2B-3C4D.
        string hashString = BitConverter.ToString(bytes, 0, 4).Replace("-", "").ToUpper();
        return $"{hashString.Substring(0, 4)}-{hashString.Substring(4, 4)}";
    }
}
