using System.Collections.Generic;
using MivaDex.StarIOExtension;

/// <summary>
/// Feeds the paper by a number of dots, with the same feed commands the raster writers use
/// between image rows: ESC I n (StarPRNT), ESC J n (StarLine and ESC/POS), ESC * r Y ddd NUL
/// (StarGraphic). Counts above 255 go out in several ESC I / ESC J commands, above 100 in several
/// ESC * r Y commands; 0 writes nothing.
/// </summary>
internal static class UnitFeedCommands
{
	public static void AppendUnitFeed(List<byte> commands, int unit)
	{
		RasterEncoder.FlushRasterFeed(commands, ref unit);
	}

	public static void WriteUnitFeed(List<byte> commands, int unit)
	{
		RasterEncoder.FlushBitImageFeed(commands, ref unit);
	}

	public static void WriteUnitFeedAlt(List<byte> commands, int unit)
	{
		RasterEncoder.FlushBitmapFeed(commands, ref unit);
	}

	public static void AppendUnitFeedSCII(List<byte> commands, int unit)
	{
		RasterEncoder.FlushDotFeed(commands, ref unit);
	}

	public static void AppendUnitFeedTSP(List<byte> commands, int unit)
	{
		RasterEncoder.FlushDotFeed(commands, ref unit);
	}
}
