/*
 * Signs a user in against a Supabase backend and decides which plugin modules are unlocked for
 * this session. LoginAsync drives the flow: it gets an access token from AuthenticateUserAsync and
 * reads the license rows with FetchLicensesAsync. It then keeps each row that is active,
 * unexpired, and either unbound or bound to this machine's fingerprint from GetHardwareId. Unbound
 * rows are first bound through BindHardwareIdAsync. Unlocked module names go into a static set
 * that IsPremiumActive reads later, so no premium check returns true until a LoginAsync call has
 * succeeded.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Management;

namespace valdaDor.Shared
{
    public static class LicenseManager
    {
        // ⚙️ Reemplaza estos valores con los de tu proyecto en Supabase
        private static readonly string supabaseUrl = Environment.GetEnvironmentVariable("VALDADOR_SUPABASE_URL") ?? "https://licenses.example";
        private static readonly string supabaseKey = "YOUR_SUPABASE_ANON_KEY"; // Pega tu anon key aquí

        // Estado local del usuario en esta sesión de Revit
        private static bool _isAuthenticated = false;
        /// <summary>
        /// Case-insensitive, so IsPremiumActive("mep") matches a license whose plugin_name is
        /// "MEP".
        /// </summary>
        private static HashSet<string> _activeModules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Clases para parsear la respuesta JSON de Supabase
        private class LicenseData
        {
            /// <summary>
            /// Property names match the row's column names exactly, because FetchLicensesAsync
            /// deserializes with default JsonSerializer options, which compare names
            /// case-sensitively.
            /// </summary>
            public string id { get; set; } = string.Empty;
            public string plugin_name { get; set; } = string.Empty;
            public string status { get; set; } = string.Empty;
            /// <summary>
            /// Kept as text and parsed in LoginAsync; a value DateTime.Parse cannot read throws
            /// into LoginAsync's outer catch.
            /// </summary>
            public string expires_at { get; set; } = string.Empty;
            /// <summary>
            /// Null or empty means the license is not yet tied to any machine.
            /// </summary>
            public string? hardware_id { get; set; }
        }

        /// <summary>
        /// Returns (true, "") once at least one module is unlocked, otherwise false with a Spanish
        /// message for the user; exceptions, including HTTP and parse failures, become a failure
        /// result instead of propagating.
        /// </summary>
        public static async Task<(bool Success, string Message)> LoginAsync(string email, string password)
        {
            try
            {
                // 1. Autenticar con Supabase Auth
                string jwt = await AuthenticateUserAsync(email, password);
                if (string.IsNullOrEmpty(jwt))
                {
                    return (false, "Credenciales incorrectas.");
                }

                // 2. Obtener las licencias del usuario
                var licenses = await FetchLicensesAsync(jwt);
                if (licenses == null || licenses.Length == 0)
                {
                    return (false, "No tienes licencias activas asignadas.");
                }

                // 3. Validar Hardware ID y Expiración
                string currentHardwareId = GetHardwareId();
                // Clearing first means a later login replaces the earlier module set instead of
                // adding to it.
                _activeModules.Clear();

                int validModulesCount = 0;

                foreach (var license in licenses)
                {
                    // A row is skipped unless its status is exactly "active" and its expiry has
                    // not passed.
                    if (license.status != "active" || DateTime.Parse(license.expires_at) < DateTime.UtcNow)
                        continue; // Expirado

                    // Si es un acceso nuevo, vinculamos el HardwareID
                    if (string.IsNullOrEmpty(license.hardware_id))
                    {
                        try
                        {
                            // Binding comes before the module is added, so a failed PATCH leaves
                            // that module locked for this session.
                            await BindHardwareIdAsync(license.id, currentHardwareId, jwt);
                        }
                        catch (HttpRequestException)
                        {
                            continue; // No se pudo vincular el HardwareID
                        }
                        _activeModules.Add(license.plugin_name);
                        validModulesCount++;
                    }
                    else if (license.hardware_id == currentHardwareId)
                    {
                        // A row bound to a different fingerprint matches neither branch and stays
                        // locked.
                        _activeModules.Add(license.plugin_name);
                        validModulesCount++;
                    }
                }

                if (validModulesCount == 0)
                {
                    return (false, "Tus licencias han expirado o están en uso en otra computadora.");
                }

                _isAuthenticated = true;
                return (true, "");
            }
            catch (Exception ex)
            {
                return (false, "Error de red o servidor: " + ex.Message);
            }
        }

        public static bool IsPremiumActive(string moduleName)
        {
            // Both checks are needed, since module names only count after a successful login.
            return _isAuthenticated && _activeModules.Contains(moduleName);
        }

        // --- Métodos Internos de Red (Supabase API) ---
        private static async Task<string?> AuthenticateUserAsync(string email, string password)
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("apikey", supabaseKey);
            var body = new { email = email, password = password };
            var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

            var response = await client.PostAsync($"{supabaseUrl}/auth/v1/token?grant_type=password", content);
            // A non-success status, such as rejected credentials, yields null, which LoginAsync
            // reports as wrong credentials.
            if (!response.IsSuccessStatusCode) return null;

            var result = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(result);
            // GetProperty throws if access_token is absent; LoginAsync's catch turns that into an
            // error result.
            return doc.RootElement.GetProperty("access_token").GetString();
        }

        private static async Task<LicenseData[]?> FetchLicensesAsync(string jwt)
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("apikey", supabaseKey);
            client.DefaultRequestHeaders.Add("Authorization", $"Bearer {jwt}");

            // No user filter is sent; only the bearer token identifies the caller.
            var response = await client.GetAsync($"{supabaseUrl}/rest/v1/plugin_licenses?select=*");
            if (!response.IsSuccessStatusCode) return null;

            var result = await response.Content.ReadAsStringAsync();
            // A JSON null body gives null, which LoginAsync treats the same as an empty list.
            return JsonSerializer.Deserialize<LicenseData[]>(result);
        }

        private static async Task BindHardwareIdAsync(string licenseId, string hardwareId, string jwt)
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("apikey", supabaseKey);
            client.DefaultRequestHeaders.Add("Authorization", $"Bearer {jwt}");
            // Asks the endpoint to return no body; only the status code is checked.
            client.DefaultRequestHeaders.Add("Prefer", "return=minimal");

            var body = new { hardware_id = hardwareId };
            var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

            // The id=eq. filter limits the update to the row with this id.
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), $"{supabaseUrl}/rest/v1/plugin_licenses?id=eq.{licenseId}")
            {
                Content = content
            };
            using var response = await client.SendAsync(request);
            // Throws HttpRequestException on a non-success status, which LoginAsync catches to
            // skip that license.
            response.EnsureSuccessStatusCode();
        }

        // --- Método para generar el ID único del dispositivo ---
        public static string GetHardwareId()
        {
            // Fingerprint text is the first processor's ProcessorId followed by the first
            // baseboard SerialNumber, with "CPU" or "MB" in place of a null value.
            string cpuId = "Unknown";
            try
            {
                // Obtener CPU ID
                using var cpuSearcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
                foreach (ManagementObject obj in cpuSearcher.Get())
                {
                    cpuId = obj["ProcessorId"]?.ToString() ?? "CPU";
                    break;
                }
                
                // Obtener Placa Base
                using var boardSearcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
                foreach (ManagementObject obj in boardSearcher.Get())
                {
                    cpuId += (obj["SerialNumber"]?.ToString() ?? "MB");
                    break;
                }
            }
            catch { cpuId = Environment.MachineName; } // Fallback en caso de error de permisos WMI
            
            // Only the hash is stored in hardware_id and compared, not the raw serials.
            return GenerateHash(cpuId);
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as 64 lowercase hex characters, two per byte.
        /// </summary>
        private static string GenerateHash(string input)
        {
            using var sha256 = SHA256.Create();
            var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
            var builder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append(bytes[i].ToString("x2")); // Convierte a Hexadecimal
            }
            return builder.ToString();
        }
    }
}
