/*
 * Holds alternative encodings of a choice between FontStyleType.A and B. Each one looks the type
 * up in a two-entry dictionary built on every call, so any other enum value throws
 * KeyNotFoundException. The no-op variants leave the list untouched so that a builder can ignore
 * font requests, as RasterCommandBuilder does with WriteFontModeNoOp.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class FontCommands
{
    public static void WriteFontSelect(List<byte> commands, FontStyleType type)
    {
        Dictionary<FontStyleType, byte> types = new Dictionary<FontStyleType, byte>()
                                            {
                                                {FontStyleType.A, 0x00},
                                                {FontStyleType.B, 0x01},
                                            };

        // Four bytes: escape, record separator, 0x46, then 0 for A or 1 for B.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, 0x46, types[type] });
    }
    public static void WriteFontSelectNoOp(List<byte> commands, FontStyleType type)
    {
    }
    public static void WriteFontMode(List<byte> commands, FontStyleType type)
    {
        Dictionary<FontStyleType, byte> types = new Dictionary<FontStyleType, byte>()
                                            {
                                                {FontStyleType.A, 0x00},
                                                {FontStyleType.B, 0x01},
                                            };

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x4D, types[type] });
    }
    public static void WriteFontModeNoOp(List<byte> commands, FontStyleType type)
    {
    }
    public static void WriteFontPitch(List<byte> commands, FontStyleType type)
    {
        Dictionary<FontStyleType, byte> types = new Dictionary<FontStyleType, byte>()
                                            {
                                                {FontStyleType.A, 0x4D},
                                                {FontStyleType.B, 0x50},
                                            };

        // Here the type selects the command byte instead of a parameter, so the sequence is two
        // bytes long; 0x4D is the whole command for A, whereas in WriteFontMode it is followed by
        // a parameter.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, types[type] });
    }
}
