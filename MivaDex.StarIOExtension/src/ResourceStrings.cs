/// <summary>
/// The code's own strings are hidden behind ids and their table is not part of these sources.
/// Lookup returns a token made from the id alone, so two lookups of the same id still match.
/// </summary>
internal static class ResourceStrings
{
	public static string Lookup(int id)
	{
		return "_" + id;
	}
}
