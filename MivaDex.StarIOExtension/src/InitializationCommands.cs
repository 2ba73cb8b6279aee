/*
 * Holds initialization writers that all ignore their InitializationType argument, so each always
 * appends the same bytes. WriteInitialize and WriteInitializeAlt emit escape and 0x40,
 * WriteInitializeWithCut adds a file-separator sequence after those bytes, and the no-op variant
 * emits nothing.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class InitializationCommands
{
    public static void WriteInitialize(List<byte> commands, InitializationType type)
    {
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x40 });
    }
    public static void WriteInitializeNoOp(List<byte> commands, InitializationType type)
    {
    }
    public static void WriteInitializeWithCut(List<byte> commands, InitializationType type)
    {
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x40, CommandBytes.FileSeparatorByte, 0x43, 0x31 });
    }
    public static void WriteInitializeAlt(List<byte> commands, InitializationType type)
    {
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x40 });
    }
}
