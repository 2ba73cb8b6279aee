/*
 * Holds static writers for document-level reset and start sequences, each appending fixed bytes to
 * the given list. WriteReset and WriteResetAlt give the same output, and WriteStartDocument begins
 * with that same reset before adding two more sequences.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class DocumentCommands
{
    public static void WriteReset(List<byte> commands)
    {
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x40 });
    }
    public static void WriteInitializeStatus(List<byte> commands)
    {
        // Three sequences that share the escape, 0x2A, 0x72 prefix; the last two each carry a
        // parameter byte and a null terminator.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x2A, 0x72, 0x41, CommandBytes.EscapeByte, 0x2A, 0x72, 0x50, 0x30, CommandBytes.NullByte, CommandBytes.EscapeByte, 0x2A, 0x72, 0x45, 0x31, CommandBytes.NullByte });
    }
    public static void WriteStartDocument(List<byte> commands)
    {
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x40 });

        commands.AddRange(new byte[] { CommandBytes.GroupSeparatorByte, 0x50, 0xB4, 0xB4 });

        commands.AddRange(new byte[] { CommandBytes.FileSeparatorByte, 0x43, 0x31 });
    }
    public static void WriteResetAlt(List<byte> commands)
    {
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x40 });
    }
}
