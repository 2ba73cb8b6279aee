/*
 * Appends ESC 'R' (0x52) and a one-byte international character set code to a byte list. Each
 * method with a body builds its own InternationalType-to-code table on every call and indexes it.
 * A type missing from a table would throw KeyNotFoundException from the dictionary indexer. The
 * three tables differ only in which types get their own code and which are sent as 0.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class InternationalCommands
{
	/// <summary>
	/// Full table: USA through Ireland are sent as 0 to 14 in the listed order, and Legal is sent
	/// as 64.
	/// </summary>
	public static void AppendInternationalCode(List<byte> commands, InternationalType type)
	{
		Dictionary<InternationalType, byte> codes = new Dictionary<InternationalType, byte>()
		{
			{ InternationalType.USA, 0 },
			{ InternationalType.France, 1 },
			{ InternationalType.Germany, 2 },
			{ InternationalType.UK, 3 },
			{ InternationalType.Denmark, 4 },
			{ InternationalType.Sweden, 5 },
			{ InternationalType.Italy, 6 },
			{ InternationalType.Spain, 7 },
			{ InternationalType.Japan, 8 },
			{ InternationalType.Norway, 9 },
			{ InternationalType.Denmark2, 10 },
			{ InternationalType.Spain2, 11 },
			{ InternationalType.LatinAmerica, 12 },
			{ InternationalType.Korea, 13 },
			{ InternationalType.Ireland, 14 },
			{ InternationalType.Legal, 64 }
		};

		commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x52, codes[type] });
	}

	public static void AppendInternationalCodeReserved(List<byte> commands, InternationalType type)
	{

	}

	/// <summary>
	/// Matches the full table except that Ireland and Legal are sent as 0, the same byte as USA.
	/// </summary>
	public static void AppendInternationalCodeLegacy(List<byte> commands, InternationalType type)
	{
		Dictionary<InternationalType, byte> codes = new Dictionary<InternationalType, byte>()
		{
			{ InternationalType.USA, 0 },
			{ InternationalType.France, 1 },
			{ InternationalType.Germany, 2 },
			{ InternationalType.UK, 3 },
			{ InternationalType.Denmark, 4 },
			{ InternationalType.Sweden, 5 },
			{ InternationalType.Italy, 6 },
			{ InternationalType.Spain, 7 },
			{ InternationalType.Japan, 8 },
			{ InternationalType.Norway, 9 },
			{ InternationalType.Denmark2, 10 },
			{ InternationalType.Spain2, 11 },
			{ InternationalType.LatinAmerica, 12 },
			{ InternationalType.Korea, 13 },
			{ InternationalType.Ireland, 0 },
			{ InternationalType.Legal, 0 }
		};

		commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x52, codes[type] });
	}

	/// <summary>
	/// Denmark, Spain2, LatinAmerica, Korea, Ireland and Legal are sent as 0, the same byte as USA.
	/// The other types keep the full table's codes.
	/// </summary>
	public static void AppendInternationalCodeCompact(List<byte> commands, InternationalType type)
	{
		Dictionary<InternationalType, byte> codes = new Dictionary<InternationalType, byte>()
		{
			{ InternationalType.USA, 0 },
			{ InternationalType.France, 1 },
			{ InternationalType.Germany, 2 },
			{ InternationalType.UK, 3 },
			{ InternationalType.Denmark, 0 },
			{ InternationalType.Sweden, 5 },
			{ InternationalType.Italy, 6 },
			{ InternationalType.Spain, 7 },
			{ InternationalType.Japan, 8 },
			{ InternationalType.Norway, 9 },
			{ InternationalType.Denmark2, 10 },
			{ InternationalType.Spain2, 0 },
			{ InternationalType.LatinAmerica, 0 },
			{ InternationalType.Korea, 0 },
			{ InternationalType.Ireland, 0 },
			{ InternationalType.Legal, 0 }
		};

		commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x52, codes[type] });
	}
}
