using System.Globalization;

/// <summary>
/// Stands where the service hides its own strings. The hidden text is not decoded here: a lookup
/// returns the key it is given, as text.
/// </summary>
internal static class ResourceLookup
{
    public static string et(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
