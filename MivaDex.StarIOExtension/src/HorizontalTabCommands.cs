/*
 * Builds an ESC 'D' … NUL horizontal-tab command in a byte list. Each writer with a body
 * normalises the positions through limit before framing them, and limit caps how many stops
 * survive. A null or empty array writes the bare ESC 'D' NUL sequence. The writers differ only in
 * the cap they pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class HorizontalTabCommands
{
	/// <summary>
	/// Caps passed to limit: the standard writer keeps 16 stops, and the compact and extended
	/// writers keep 32.
	/// </summary>
	private static readonly int TabLimit = 16;
	private static readonly int ExtendedTabLimit = 32;
	private static readonly int CompactTabLimit = 32;

	public static void WriteHorizontalTabs(List<byte> commands, int[] data)
	{
		if (data == null)
		{
			commands.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'D', CommandBytes.NullByte });

			return;
		}

		if (data.Length == 0)
		{
			commands.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'D', CommandBytes.NullByte });

			return;
		}

		// Non-empty input always yields at least one clamped stop here, because out-of-range
		// values are raised or lowered rather than dropped.
		byte[] sub = HorizontalTabCommands.limit(data, TabLimit);

		if (sub.Length == 0)
		{
			return;
		}

		commands.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'D' });
		commands.AddRange(sub);
		commands.Add(CommandBytes.NullByte);
	}

	public static void WriteHorizontalTabsLegacy(List<byte> commands, int[] data)
	{

	}

	public static void WriteCompactHorizontalTabs(List<byte> commands, int[] data)
	{
		if (data == null)
		{
			commands.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'D', CommandBytes.NullByte });

			return;
		}

		if (data.Length == 0)
		{
			commands.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'D', CommandBytes.NullByte });

			return;
		}

		byte[] sub = HorizontalTabCommands.limit(data, CompactTabLimit);

		if (sub.Length == 0)
		{
			return;
		}

		commands.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'D' });
		commands.AddRange(sub);
		commands.Add(CommandBytes.NullByte);
	}

	public static void WriteHorizontalTabsReserved(List<byte> commands, int[] data)
	{

	}

	public static void WriteExtendedHorizontalTabs(List<byte> commands, int[] data)
	{
		if (data == null)
		{
			commands.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'D', CommandBytes.NullByte });

			return;
		}

		if (data.Length == 0)
		{
			commands.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'D', CommandBytes.NullByte });

			return;
		}

		byte[] sub = HorizontalTabCommands.limit(data, ExtendedTabLimit);

		if (sub.Length == 0)
		{
			return;
		}

		commands.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'D' });
		commands.AddRange(sub);
		commands.Add(CommandBytes.NullByte);
	}

	/// <summary>
	/// Clamps each position to 1..255, keeps the first copy of each value, sorts ascending, then
	/// keeps the lowest maximum values. For example, {0, 300, 5, 5} becomes the bytes 1, 5, 255.
	/// </summary>
	private static byte[] limit(int[] positions, int maximum)
	{
		List<int> sub = new List<int>();

		foreach (var value in positions)
		{
			int position = value;

			if (position < 1)
			{
				position = 1;
			}
			else if (255 < position)
			{
				position = 255;
			}

			if (!sub.Contains(position))
			{
				sub.Add(position);
			}
		}

		// Sorting before truncating makes the cap discard the highest stops, not the last ones
		// passed in.
		sub.Sort();

		if (maximum < sub.Count)
		{
			int count = sub.Count - maximum;

			sub.RemoveRange(maximum, count);
		}

		List<byte> bytes = new List<byte>();

		foreach (int i in sub)
		{
			bytes.Add((byte)i);
		}

		return bytes.ToArray();
	}
}
