using System.Collections.Generic;
using MivaDex.StarIOExtension;



class PositionCommands
{
	/// <summary>
	/// Clamps the position to 0 to 1024 and writes it as a low byte then a high byte, e.g. 300
	/// gives 44 and 1.
	/// </summary>
	public static void AppendPrintPosition (List<byte> rawCommandBuffer, int bitMask)
	{
		if (bitMask < 0) {
			bitMask = 0;
		}
		if (bitMask > 1024) {
			bitMask = 1024;
		}

		int n2 = bitMask % 256;
		int n3 = bitMask / 256;

		rawCommandBuffer.AddRange (new byte[] {CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'A', (byte)n2, (byte)n3});
	}

	/// <summary>
	/// No-op variant with the same signature as the other position writers, so callers can choose
	/// one per printer without branching.
	/// </summary>
	public static void AppendNoOp (List<byte> rawCommandBuffer, int bitMask)
	{
	}

	/// <summary>
	/// Same clamping and byte order as AppendPrintPosition, with a shorter ESC '$' prefix.
	/// </summary>
	public static void AppendAbsolutePosition (List<byte> rawCommandBuffer, int bitMask)
	{
		if (bitMask < 0) {
			bitMask = 0;
		}
		if (bitMask > 1024) {
			bitMask = 1024;
		}

		int n2 = bitMask % 256;
		int n3 = bitMask / 256;

		rawCommandBuffer.AddRange (new byte[] {CommandBytes.EscapeByte, (byte)'$', (byte)n2, (byte)n3});
	}
}
