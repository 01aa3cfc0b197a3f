/*
 * Holds an extension that uppercases a string's first letter, and a shared counter issuing ids
 * shifted by IdOffset.
 */
namespace GalmeRix;

internal static class Functions
{

    private static ushort _currentId;

    public static ushort IdOffset { get; set; }

    internal static string Capitalize(this string name)
    {
        return char.ToUpper(name[0]) + name.Substring(1);
    }

    internal static ushort NewId()
    {
        return (ushort) (++_currentId + IdOffset);
    }
}
