/*
 * Writes a four-byte paper-present status command to a byte list: ESC, SYN, DC4 and a code byte.
 * WritePaperPresentStatusCommand forwards to WritePaperPresentStatusBytes, which builds the bytes.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class PaperPresentCommands
{
	public static void WritePaperPresentStatus(List<byte> commands, PaperPresentStatusType type)
	{

	}

	public static void WritePaperPresentStatusCommand(List<byte> commands, PaperPresentStatusType type)
	{
		WritePaperPresentStatusBytes(commands, type);
	}

	public static void WritePaperPresentStatusLegacy(List<byte> commands, PaperPresentStatusType type)
	{

	}

	public static void WritePaperPresentStatusAlt(List<byte> commands, PaperPresentStatusType type)
	{

	}

	public static void WritePaperPresentStatusExtended(List<byte> commands, PaperPresentStatusType type)
	{

	}

	public static void WritePaperPresentStatusVariant(List<byte> commands, PaperPresentStatusType type)
	{

	}

	public static void WritePaperPresentStatusBytes(List<byte> commands, PaperPresentStatusType type)
	{
		// Invalid is sent as 0, Valid as 1 and Default as 255. The table is rebuilt per call, and
		// an unlisted type throws KeyNotFoundException.
		Dictionary<PaperPresentStatusType, byte> codes = new Dictionary<PaperPresentStatusType, byte>()
		{
			{ PaperPresentStatusType.Invalid, 0 },
			{ PaperPresentStatusType.Valid, 1 },
			{ PaperPresentStatusType.Default, 255 }
		};

		commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.SynchronousIdleByte, CommandBytes.DeviceControl4Byte, codes[type] });
	}

}
