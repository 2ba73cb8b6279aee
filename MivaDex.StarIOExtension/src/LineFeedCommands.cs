/*
 * Holds writers for single and counted line feeds. WriteLineFeed and WriteLineFeedAlt both append
 * one line-feed byte, and the counted forms clamp the count into a single byte before writing it.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class LineFeedCommands
{
    public static void WriteLineFeedAlt(List<byte> commands)
    {
        commands.Add(CommandBytes.LineFeedByte);
    }
    public static void WriteLineFeedNoOp(List<byte> commands)
    {
    }
    public static void WriteLineFeed(List<byte> commands)
    {
        commands.Add(CommandBytes.LineFeedByte);
    }
    public static void WriteLineFeedCount(List<byte> commands, int line)
    {
        int number = line;

        if (number < 0)
        {
            number = 0;
        }

        if (number > 0x7f)
        {
            number = 0x7f;
        }

        // The count is clamped to 0..127 and nothing is written for 0, so a negative count
        // produces no bytes and 200 is sent as 0x7F.
        if (number != 0)
        {
            commands.AddRange(new byte[] {CommandBytes.EscapeByte, 0x61, (byte)number});
        }
    }
    public static void WriteLineFeedCountNoOp(List<byte> commands, int line)
    {
    }
    public static void WriteLineFeedLines(List<byte> commands, int line)
    {
        int number = line;

        if (number < 0)
        {
            number = 0;
        }

        if (number > 0xFF)
        {
            number = 0xFF;
        }
        // Unlike WriteLineFeedCount, a count of zero is still written as the command's parameter.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x64, (byte)number });
    }
}
