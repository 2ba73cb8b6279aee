/*
 * Appends the printable-area command to a byte list: ESC, RS, 'A' (0x41) and a one-byte area code.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class PrintableAreaCommands
{
	/// <summary>
	/// AppendPrintableArea and AppendPrintableAreaAlt both delegate to the same private writer, so
	/// they emit identical bytes.
	/// </summary>
	public static void AppendPrintableArea(List<byte> commands, PrintableAreaType type)
	{
		AppendPrintableAreaType(commands, type);
	}

	public static void AppendPrintableAreaAlt(List<byte> commands, PrintableAreaType type)
	{
		AppendPrintableAreaType(commands, type);
	}

	public static void AppendPrintableAreaReserved(List<byte> commands, PrintableAreaType type)
	{

	}

	private static void AppendPrintableAreaType(List<byte> commands, PrintableAreaType type)
	{
		// Standard is sent as 0 and Type1 to Type4 as 1 to 4. Any unlisted type throws
		// KeyNotFoundException.
		Dictionary<PrintableAreaType, byte> codes = new Dictionary<PrintableAreaType, byte>()
		{
			{ PrintableAreaType.Standard, 0 },
			{ PrintableAreaType.Type1, 1 },
			{ PrintableAreaType.Type2, 2 },
			{ PrintableAreaType.Type3, 3 },
			{ PrintableAreaType.Type4, 4 }
		};

		commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x41, codes[type] });
	}
}
