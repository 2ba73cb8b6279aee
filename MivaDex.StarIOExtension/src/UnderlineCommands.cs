using System.Collections.Generic;
using MivaDex.StarIOExtension;

/// <summary>
/// Underline on or off: ESC - 1 / ESC - 0, the same in the Star and ESC/POS dialects. The
/// raster-only StarGraphic builder writes nothing, as for its other text styles.
/// </summary>
internal static class UnderlineCommands
{
	public static void AppendUnderline(List<byte> commands, bool underLine)
	{
		commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x2D, (byte)(underLine ? 1 : 0) });
	}

	public static void WriteUnderline(List<byte> commands, bool underLine)
	{
		AppendUnderline(commands, underLine);
	}

	public static void WriteUnderlineAlt(List<byte> commands, bool underLine)
	{
	}

	public static void AppendUnderLineSCII(List<byte> commands, bool underLine)
	{
		AppendUnderline(commands, underLine);
	}

	public static void AppendUnderLineTSP(List<byte> commands, bool underLine)
	{
		AppendUnderline(commands, underLine);
	}
}
