/*
 * Internal parameter kind tags with fixed integer values from 0 to 6.
 */
namespace TiltedEngine.Networking
{
    internal enum ParameterType
    {
        String = 0,
        Integer = 1,
        Float = 2,
        Vector2 = 3,
        SValue = 4,
        Boolean = 5,
        Bytes = 6
    }
}
