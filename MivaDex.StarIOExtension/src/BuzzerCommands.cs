/*
 * Holds a buzzer writer and two empty document hooks: WriteBuzzer appends one fixed four-byte
 * escape sequence, and the hooks append nothing.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class BuzzerCommands
{
    public static void WriteDocumentStartNoOp(List<byte> commands)
    {
    }
    public static void WriteBuzzer(List<byte> commands)
    {
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x2A, 0x72, 0x42 });
    }
    public static void WriteDocumentEndNoOp(List<byte> commands)
    {
        
    }
}
