/*
 * Appends printer command bytes that set character spacing from a level clamped to 0–7; the
 * variants differ in the derived second value and in which command bytes follow.
 */
using System.Collections.Generic;

class CharacterSpacingCommands
{
    public static void AppendCharacterSpacing(List<byte> commands, int line)
    {
        if (line < 0)
        {
            line = 0;
        }

        // Negative levels were reset to 0 above and anything from 7 up becomes 7, so level 10
        // gives 7 and a doubled value of 14.
        int yotei = ((line >= 7) ? 7 : line);
        int value = yotei * 2;

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x20, (byte)yotei, CommandBytes.EscapeByte, 0x73, 0x00, (byte)value, CommandBytes.EscapeByte, 0x74, 0x00, (byte)yotei });
    }

    /// <summary>
    /// Accepts the same arguments as the other variants but appends nothing.
    /// </summary>
    public static void AppendCharacterSpacingNoop(List<byte> commands, int line)
    {

    }

    public static void AppendCharacterSpacingRaw(List<byte> commands, int line)
    {
        if (line < 0)
        {
            line = 0;
        }

        int yotei = ((line >= 7) ? 7 : line);
        int value = yotei * 2;
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x20, (byte)yotei, CommandBytes.FileSeparatorByte, 0x53, 0x00, (byte)value });
    }

    public static void AppendCharacterSpacingDouble(List<byte> commands, int line) {
        if (line < 0)
        {
            line = 0;
        }

        int yotei = ((line >= 7) ? 7 : line);
        // Adds 4 before doubling, so level 3 gives 10 here, and the last byte is half of that, 5.
        int value = 4 + (yotei * 2);

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x20, (byte)yotei, CommandBytes.EscapeByte, 0x73, 0x00, (byte)value, CommandBytes.EscapeByte, 0x74, 0x00, (byte)(value / 2) });
    }
}
