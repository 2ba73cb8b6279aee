/*
 * Holds writers that turn a requested line spacing into one escape sequence, either by snapping it
 * to one of two fixed settings or by clamping it into a single parameter byte. WriteLineSpacing
 * and WriteLineSpacingLegacy give identical bytes, while WriteLineSpacingRaw uses a different
 * command byte and the full 0..255 range.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class LineSpacingCommands
{
    public static void WriteSpacingStandard(List<byte> commands, int lineSpace)
    {
        Dictionary<int, byte> lineSpaces = new Dictionary<int, byte>()
                                                              {
                                                                  {24, 0x30},
                                                                  {32, 0x31},
                                                              };
        // Every value up to 24, negatives included, snaps to 24 and writes 0x30, and anything
        // larger, such as 25 or 1000, snaps to 32 and writes 0x31, so the dictionary lookup always
        // finds a key.
        if (lineSpace <= 24)
        {
            lineSpace = 24;
        }
        else
        {
            lineSpace = 32;
        }

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x7A, lineSpaces[lineSpace] });
    }
    public static void WriteSpacingNoOp(List<byte> commands, int lineSpace)
    {
    }
    public static void WriteLineSpacing(List<byte> commands, int lineSpace)
    {
        int number = lineSpace;

        if (number < 0)
        {
            number = 0;
        }

        if (number > 0x7f)
        {
            number = 0x7f;
        }

        // The clamp keeps the byte cast from wrapping; without it, 300 would be sent as 44.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x33, (byte)number });
    }
    public static void WriteLineSpacingLegacy(List<byte> commands, int lineSpace)
    {
        int number = lineSpace;

        if (number < 0)
        {
            number = 0;
        }

        if (number > 0x7f)
        {
            number = 0x7f;
        }

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x33, (byte)number });
    }
    public static void WriteLineSpacingRaw(List<byte> commands, int lineSpace)
    {
        int number = lineSpace;

        if (number < 0)
        {
            number = 0;
        }

        // Clamped to the full byte range, so 300 becomes 0xFF and -1 becomes 0.
        if (number > 0xff)
        {
            number = 0xff;
        }

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x79, (byte)number });
    }
}
