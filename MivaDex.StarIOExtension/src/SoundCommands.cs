/*
 * Builds a two-command sound sequence for channel '1' or '2'. The first command, marked by
 * DeviceControl1Byte, carries drive and delay time; the second, marked by DeviceControl2Byte,
 * carries the repeat count. WriteSoundPattern, which FullCommandBuilder calls, and
 * WriteSoundPatternCopy write the same bytes, and the other two methods append nothing.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class SoundCommands
{
	public static void WriteSoundPattern(List<byte> byteList, SoundChannel channel, int repeat, int driverTime, int delayTime)
	{
		Dictionary<SoundChannel, byte> dictionary = new Dictionary<SoundChannel, byte>();
		dictionary.Add(SoundChannel.No1, 49);
		dictionary.Add(SoundChannel.No2, 50);

		// repeat is held to 1..20 through PrintPortHelper.Clamp before it is cast to a byte.
		repeat = PrintPortHelper.Clamp(repeat, 1, 20);

		// Times are sent in steps of 20 and the division truncates, so 250 goes out as 12 and
		// anything from 0 to 19 as 0.
		driverTime = driverTime / 20;
		driverTime = PrintPortHelper.Clamp(driverTime, 0, 255);
		delayTime = delayTime / 20;
		delayTime = PrintPortHelper.Clamp(delayTime, 0, 255);

		byteList.AddRange(new byte[] {
			CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, CommandBytes.EndOfMediumByte,
			CommandBytes.DeviceControl1Byte,
			dictionary[channel], (byte)driverTime, (byte)delayTime
		});

		// The repeat count goes in the second command, followed by a fixed 0x00 byte.
		byteList.AddRange(new byte[] {
			CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, CommandBytes.EndOfMediumByte,
			CommandBytes.DeviceControl2Byte,
			dictionary[channel], (byte)repeat, (byte)0x00
		});
	}

	public static void WriteSoundUnsupported(List<byte> byteList, SoundChannel channel, int repeat, int driverTime, int delayTime)
	{
	}

	public static void WriteSoundPatternCopy(List<byte> byteList, SoundChannel channel, int repeat, int driverTime, int delayTime)
	{
		Dictionary<SoundChannel, byte> dictionary = new Dictionary<SoundChannel, byte>();
		dictionary.Add(SoundChannel.No1, 49);
		dictionary.Add(SoundChannel.No2, 50);

		repeat = PrintPortHelper.Clamp(repeat, 1, 20);

		driverTime = driverTime / 20;
		driverTime = PrintPortHelper.Clamp(driverTime, 0, 255);
		delayTime = delayTime / 20;
		delayTime = PrintPortHelper.Clamp(delayTime, 0, 255);

		byteList.AddRange(new byte[] {
			CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, CommandBytes.EndOfMediumByte,
			CommandBytes.DeviceControl1Byte,
			dictionary[channel], (byte)driverTime, (byte)delayTime
		});

		byteList.AddRange(new byte[] {
			CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, CommandBytes.EndOfMediumByte,
			CommandBytes.DeviceControl2Byte,
			dictionary[channel], (byte)repeat, (byte)0x00
		});
	}

	public static void WriteSoundDisabled(List<byte> byteList, SoundChannel channel, int repeat, int driverTime, int delayTime)
	{
	}
}
