/*
 * Appends alignment commands to a caller-owned byte list, mapping Left, Center and Right to the
 * parameter bytes 0x30, 0x31 and 0x32.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;

class AlignmentCommands
{
	public static void AppendAlignment (List<byte> rawCommandBuffer, AlignmentPosition alignmentPosition)
	{
		// Any other AlignmentPosition value makes the indexer below throw KeyNotFoundException,
		// and nothing is appended.
		Dictionary<AlignmentPosition, byte> dictionaryAlignment = new Dictionary<AlignmentPosition, byte> () { { AlignmentPosition.Left, 0x30 }, { AlignmentPosition.Center, 0x31 }, { AlignmentPosition.Right, 0x32 } };

		rawCommandBuffer.AddRange (new byte[]{ CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'a', dictionaryAlignment[alignmentPosition] });
	}

	/// <summary>
	/// Leaves the buffer unchanged but takes the same parameters as the two appenders.
	/// </summary>
	public static void AppendNoOp (List<byte> rawCommandBuffer, AlignmentPosition alignmentPosition)
	{
	}

	public static void AppendAlignmentCompact (List<byte> rawCommandBuffer, AlignmentPosition alignmentPosition)
	{
		Dictionary<AlignmentPosition, byte> dictionaryAlignment = new Dictionary<AlignmentPosition, byte> () { { AlignmentPosition.Left, 0x30 }, { AlignmentPosition.Center, 0x31 }, { AlignmentPosition.Right, 0x32 } };

		// Three bytes, without the group separator byte that AppendAlignment sends.
		rawCommandBuffer.AddRange (new byte[]{ CommandBytes.EscapeByte, (byte)'a', dictionaryAlignment[alignmentPosition] });
	}
}
