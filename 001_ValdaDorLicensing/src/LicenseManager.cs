using System;
using System.IO;

namespace ValdaDor.Licensing;

public static class LicenseManager
{
    /// <summary>
    /// ApplicationData is per user profile, so each Windows user needs their own saved key.
    /// </summary>
    private static readonly string LicenseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "valdaDor");
    private static readonly string LicenseFile = Path.Combine(LicenseDirectory, "license.key");

    /// <summary>
    /// Zapisuje klucz licencyjny w pliku %appdata%\valdaDor\license.key.
    /// </summary>
    /// <param name="key">Klucz do zapisania.</param>
    public static void SaveLicenseKey(string key)
    {
        if (!Directory.Exists(LicenseDirectory))
        {
            Directory.CreateDirectory(LicenseDirectory);
        }
        // Replaces any existing key file.
        File.WriteAllText(LicenseFile, key);
    }

    /// <summary>
    /// Wczytuje klucz licencyjny z pliku.
    /// </summary>
    /// <returns>Klucz z pliku lub pusty ciąg jeśli nie istnieje.</returns>
    public static string LoadLicenseKey()
    {
        if (File.Exists(LicenseFile))
        {
            // Trimming drops a trailing newline from a hand-edited file, which would otherwise
            // make the hash part mismatch.
            return File.ReadAllText(LicenseFile).Trim();
        }
        return string.Empty;
    }

    /// <summary>
    /// Weryfikuje czy bieżąca maszyna posiada ważną, niewygasłą licencję.
    /// </summary>
    /// <returns>True jeśli licencja prawidłowa, False w przeciwnym razie.</returns>
    public static bool IsLicenseValid()
    {
        string key = LoadLicenseKey();
        if (string.IsNullOrEmpty(key)) return false;

        string machineId = MachineIdGenerator.GetMachineId();
        DateTime? expiry = LicenseCrypto.ValidateKey(machineId, key);

        // Null covers malformed, forged and other-machine keys. Only dates are compared below, so
        // a key works through its whole expiration day, and MaxValue never expires.
        if (!expiry.HasValue) return false;
        
        // Sprawdzenie daty (czy nie wygasła)
        if (DateTime.Now.Date > expiry.Value.Date)
        {
            return false; // Wygasła
        }

        return true;
    }

    /// <summary>
    /// Zwraca ID bieżącej maszyny.
    /// </summary>
    public static string GetCurrentMachineId()
    {
        return MachineIdGenerator.GetMachineId();
    }
}
