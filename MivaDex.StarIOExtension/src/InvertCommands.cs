/*
 * Holds encodings of a reverse-print on/off flag. Each one maps the bool through a two-entry
 * dictionary built on every call and appends the result to the caller's list.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class InvertCommands
{
    public static void WriteInvert(List<byte> commands, bool invert)
    {
        Dictionary<bool, byte> inverts = new Dictionary<bool, byte>()
                                                      {
                                                          {false, 0x35},
                                                          {true, 0x34},
                                                      };
        
        // The flag picks the command byte: true gives escape 0x34 and false gives escape 0x35.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, inverts[invert] });
    }
    public static void WriteInvertNoOp(List<byte> commands, bool invert)
    {
    }
    public static void WriteReverseColor(List<byte> commands, bool invert)
    {
        Dictionary<bool, byte> inverts = new Dictionary<bool, byte>()
                                                      {
                                                          {false, 0x00},
                                                          {true, 0x01},
                                                      };

        // Three-byte group-separator form in which the flag becomes a 0x01 or 0x00 parameter; both
        // builders use this writer.
        commands.AddRange(new byte[] { CommandBytes.GroupSeparatorByte, 0x42, inverts[invert] });
    }
}
