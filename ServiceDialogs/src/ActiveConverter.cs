/// <summary>
/// Stands where the code hides some of its own strings. The hidden text is not decoded here: the
/// argument is returned unchanged.
/// </summary>
internal static class ActiveConverter
{
	public static string ConvertHexToString(string hex)
	{
		return hex;
	}
}
