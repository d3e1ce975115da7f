/*
 * Declares an empty public class in the shared namespace.
 */
namespace valdaDor.Shared;

public class SharedPlaceholder
{

}
