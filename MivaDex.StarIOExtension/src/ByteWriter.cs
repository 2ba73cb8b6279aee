/*
 * Copies caller bytes straight into the command list; WriteBytes returns without adding anything
 * when the array is null.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class ByteWriter
{
    public static void WriteByte(List<byte> commands, byte data)
    {
        commands.Add(data);
    }
    public static void WriteBytes(List<byte> commands, byte[] data)
    {
        if (data == null) return;
        commands.AddRange(data);
    }
}
