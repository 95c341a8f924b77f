using System.Globalization;

/// <summary>
/// Stands where the code hides its own strings. The hidden text is not decoded here: a lookup
/// returns the key it is given, as text.
/// </summary>
internal static class StringTable
{
    public static string Get(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
