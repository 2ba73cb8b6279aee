/*
 * Encodes peripheral drive pulses for two channels in three byte layouts, each looking up a
 * per-channel byte in a small dictionary. FullCommandBuilder uses WritePeripheralPulseTime, and
 * WritePeripheralUnsupported appends nothing.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class PeripheralCommands
{
	public static void WritePeripheralPulseTime(List<byte> byteList, PeripheralChannel channel, int time)
	{
		// Integer division truncates before the value is clamped to 1..127: 25 gives 2, 9 gives 0
		// and then 1, and 2000 gives 200 and then 127.
		time = time / 10;

		if (1 > time)
		{
			time = 1;
		}

		if (127 < time)
		{
			time = 127;
		}

		Dictionary<PeripheralChannel, byte> dictionary = new Dictionary<PeripheralChannel, byte>();
		dictionary.Add(PeripheralChannel.No1, CommandBytes.BellByte);
		dictionary.Add(PeripheralChannel.No2, CommandBytes.SubstituteByte);

		byteList.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.BellByte, (byte)time, (byte)time });
		// A channel missing from the dictionary makes the indexer throw KeyNotFoundException after
		// the first four bytes have already been added.
		byteList.Add(dictionary[channel]);
	}

	public static void WritePeripheralSignal(List<byte> byteList, PeripheralChannel channel, int time)
	{
		Dictionary<PeripheralChannel, byte> dictionary = new Dictionary<PeripheralChannel, byte>();
		dictionary.Add(PeripheralChannel.No1, 49);
		dictionary.Add(PeripheralChannel.No2, 50);

		byteList.AddRange(new byte[] { CommandBytes.EscapeByte, 0x2a, 0x72, 0x44, dictionary[channel], CommandBytes.NullByte });
	}

	public static void WritePeripheralPulse(List<byte> byteList, PeripheralChannel channel, int time)
	{
		// Here the scale is 2 and the range is 1..255, a full byte: 100 gives 50, and 600 gives
		// 300 and then 255.
		time = time / 2;

		if (1 > time)
		{
			time = 1;
		}

		if (255 < time)
		{
			time = 255;
		}

		Dictionary<PeripheralChannel, byte> dictionary = new Dictionary<PeripheralChannel, byte>();
		dictionary.Add(PeripheralChannel.No1, 48);
		dictionary.Add(PeripheralChannel.No2, 49);

		byteList.AddRange(new byte[] { CommandBytes.EscapeByte, 0x70, dictionary[channel], (byte)time, (byte)time });
	}

	public static void WritePeripheralUnsupported(List<byte> byteList, PeripheralChannel channel, int time)
	{
	}
}
