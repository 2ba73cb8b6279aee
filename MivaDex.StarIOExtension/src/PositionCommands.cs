/*
 * Appends position commands to a raw byte buffer, clamping the position to 0 through 1024 and
 * sending it as a low byte then a high byte.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;



class PositionCommands
{
	public static void AppendPrintPosition (List<byte> rawCommandBuffer, int position)
	{
		if (position < 0) {
			position = 0;
		}
		if (position > 1024) {
			position = 1024;
		}

		// For example, 300 gives low 44 and high 1, and 1024 gives 0 and 4.
		int low = position % 256;
		int high = position / 256;

		rawCommandBuffer.AddRange (new byte[] {CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'A', (byte)low, (byte)high});
	}

	public static void AppendNoOp (List<byte> rawCommandBuffer, int position)
	{
	}

	/// <summary>
	/// Same clamp and split, sent after EscapeByte and '$' only.
	/// </summary>
	public static void AppendAbsolutePosition (List<byte> rawCommandBuffer, int position)
	{
		if (position < 0) {
			position = 0;
		}
		if (position > 1024) {
			position = 1024;
		}

		int low = position % 256;
		int high = position / 256;

		rawCommandBuffer.AddRange (new byte[] {CommandBytes.EscapeByte, (byte)'$', (byte)low, (byte)high});
	}
}
