/*
 * These methods fill a byte list that the caller owns, turning a BlackMarkType into printer
 * command bytes. Each method only appends to the end of the list and never clears or reorders it,
 * so the order of calls decides the order of the bytes. No state is kept between calls. A null
 * list makes AddRange throw in the writing variants, while the empty Noop bodies never touch the
 * list at all.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;

/// <summary>
/// Each method appends black-mark commands in one command-set variant. The Noop variants write
/// nothing, for printers that take no such command.
/// </summary>
class BlackMarkCommands
{
    /// <summary>
    /// Selection uses ASCII parameters '0', '1' and '2'. Unknown enum values are sent the same as
    /// Invalid.
    /// </summary>
    public static void AppendBlackMarkSelection(List<byte> commands, BlackMarkType blackMarkTypeLabelRollBack)
    {
        // Parse Black Mark Settings
        switch (blackMarkTypeLabelRollBack) {
            // Each case appends one 4-byte command. Only the final byte changes: 0x30 for Invalid,
            // 0x31 for Valid and 0x32 for ValidWithDetection.
            case BlackMarkType.Invalid:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x30 });
                break;
            case BlackMarkType.Valid:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x31 });
                break;
            case BlackMarkType.ValidWithDetection:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x32 });
                break;
            default:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x30 });
                break;
        }
    }

    /// <summary>
    /// This variant sends two commands with binary parameters 0, 1 or 2, and the second carries an
    /// extra zero byte. Unknown values fall back to the Invalid bytes.
    /// </summary>
    public static void AppendBlackMarkSettings(List<byte> commands, BlackMarkType blackMarkTypeLabelRollBack) {
        // Each case appends 9 bytes: a 4-byte 0x7A command, then a 5-byte 0x6D command. Both carry
        // the same value. Example: Valid gives Esc, RS, 0x7A, 0x01, then Esc, RS, 0x6D, 0x01,
        // 0x00.
        switch (blackMarkTypeLabelRollBack) {
            case BlackMarkType.Invalid:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x7A, 0x00 });
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x00, 0x00 });
                break;
            case BlackMarkType.Valid:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x7A, 0x01 });
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x01, 0x00 });
                break;
            case BlackMarkType.ValidWithDetection:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x7A, 0x02 });
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x02, 0x00 });
                break;
            default:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x7A, 0x00 });
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x00, 0x00 });
                break;
        }
    }

    /// <summary>
    /// Ignores both arguments and leaves the list unchanged. Its parameter list matches the writing
    /// variants.
    /// </summary>
    public static void AppendBlackMarkNoop(List<byte> commands, BlackMarkType blackMarkTypeLabelRollBack) {
    }

    /// <summary>
    /// For every input, including the default fallback, this appends exactly the same bytes as
    /// AppendBlackMarkSelection.
    /// </summary>
    public static void AppendBlackMarkSelectionCompact(List<byte> commands, BlackMarkType blackMarkTypeLabelRollBack)
    {
        // Parse Black Mark Settings
        switch (blackMarkTypeLabelRollBack) {
            case BlackMarkType.Invalid:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x30 });
                break;
            case BlackMarkType.Valid:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x31 });
                break;
            case BlackMarkType.ValidWithDetection:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x32 });
                break;
            default:
                commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x6D, 0x30 });
                break;
        }
    }

    /// <summary>
    /// Identical to AppendBlackMarkNoop: no bytes are appended for any input.
    /// </summary>
    public static void AppendBlackMarkNoopCompact(List<byte> commands, BlackMarkType blackMarkTypeLabelRollBack) {
    }
}
