using System.Collections.Generic;
using MivaDex.StarIOExtension;

/// <summary>
/// Top margin writers of the builders. No top margin command is known for these dialects, so each
/// writes nothing, like the hold print and paper-present writers.
/// </summary>
internal static class TopMarginCommands
{
	public static void AppendTopMargin(List<byte> commands, int margin)
	{
	}

	public static void WriteTopMargin(List<byte> commands, int margin)
	{
	}

	public static void WriteTopMarginAlt(List<byte> commands, int margin)
	{
	}

	public static void AppendTopMarginTSP(List<byte> commands, int margin)
	{
	}
}
