/*
 * Declares an empty class with no members in the licensing namespace.
 */
namespace ValdaDor.Licensing;

public class LicenseModule
{
}
