using System;
using System.Security.Cryptography;
using System.Text;

namespace ValdaDor.Licensing;

public static class LicenseCrypto
{
    private const string SecretSalt = "<LICENSE_SECRET_SALT>";

    /// <summary>
    /// Generuje klucz licencyjny na podstawie MachineID i daty wygaśnięcia.
    /// </summary>
    /// <param name="machineId">ID maszyny klienta w formacie XXXX-XXXX.</param>
    /// <param name="expiration">Data wygaśnięcia licencji. Jeśli null, licencja bezterminowa.</param>
    /// <returns>Klucz w formacie [RRMMDD]-[HASH], lub [999999]-[HASH] dla bezterminowej.</returns>
    public static string GenerateKey(string machineId, DateTime? expiration)
    {
        string dateCode = expiration.HasValue ? expiration.Value.ToString("yyMMdd") : "999999";
        // The date code is hashed together with the machine ID, so changing a key's date prefix
        // breaks its hash. This layout must match ValidateKey exactly.
        string payload = $"{machineId}|{dateCode}|{SecretSalt}";
        
        string shortHash = ComputeShortHash(payload);
        return $"{dateCode}-{shortHash}";
    }

    /// <summary>
    /// Sprawdza czy klucz jest prawidłowy dla podanej maszyny, autentyczny i nie przeterminowany.
    /// </summary>
    /// <param name="machineId">ID bieżącej maszyny w formacie XXXX-XXXX.</param>
    /// <param name="key">Klucz do weryfikacji w formacie [RRMMDD]-[HASH].</param>
    /// <returns>Nullable DateTime: zwraca null jeśli nieprawidłowy, MaxValue jeśli bezterminowy, lub datę wygaśnięcia.</returns>
    public static DateTime? ValidateKey(string machineId, string key)
    {
        if (string.IsNullOrWhiteSpace(key)) return null;

        // A key with more than one hyphen splits into more than two parts and is rejected.
        string[] parts = key.Split('-');
        if (parts.Length != 2) return null;

        string dateCode = parts[0];
        string providedHash = parts[1];

        string payload = $"{machineId}|{dateCode}|{SecretSalt}";
        string expectedHash = ComputeShortHash(payload);

        // Only the provided hash is uppercased, since ComputeShortHash already returns uppercase;
        // lowercase keys are therefore accepted.
        if (providedHash.ToUpper() != expectedHash)
        {
            return null; // Nieprawidłowy hash (klucz podrobiony lub przypisany do innego MachineID)
        }

        // Checked before parsing because month 99 would never parse as a date.
        if (dateCode == "999999")
        {
            return DateTime.MaxValue; // Licencja bezterminowa
        }

        // The century is fixed to 2000, so "261231" becomes 2026-12-31. A matching hash with an
        // impossible date still returns null.
        if (DateTime.TryParseExact("20" + dateCode, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out DateTime expirationDate))
        {
            return expirationDate;
        }

        return null;
    }

    private static string ComputeShortHash(string input)
    {
        using var sha256 = SHA256.Create();
        byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
        // Keeps the first 4 of 32 bytes as 8 hex characters; bytes 0A 1B 2C 3D give "0A1B2C3D".
        return BitConverter.ToString(bytes, 0, 4).Replace("-", "").ToUpper();
    }
}
