/*
 * Writes a four-byte hold-print command, whose last byte encodes the HoldPrintType, into a
 * caller-owned list. AppendHoldPrint and AppendHoldPrintCode are the only methods that append
 * anything.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;

class HoldPrintCommands
{
    public static void AppendHoldPrintNone(List<byte> commands, HoldPrintType hold)
    {
    }

    public static void AppendHoldPrint(List<byte> commands, HoldPrintType hold)
    {
        AppendHoldPrintCode(commands, hold);
    }

    public static void AppendHoldPrintDisabled(List<byte> commands, HoldPrintType hold)
    {
    }

    public static void AppendHoldPrintReset(List<byte> commands, HoldPrintType hold)
    {
    }

    public static void AppendHoldPrintEnabled(List<byte> commands, HoldPrintType hold)
    {
    }

    public static void AppendHoldPrintDefault(List<byte> commands, HoldPrintType hold)
    {
    }

    public static void AppendHoldPrintCode(List<byte> commands, HoldPrintType hold)
    {
        // The mapping is Invalid to 0, Valid to 1 and Default to 0xFF. Any other value makes the
        // dictionary lookup throw KeyNotFoundException.
        var dic = new Dictionary<HoldPrintType, byte>()
        {
            { HoldPrintType.Invalid, 0x00 },
            { HoldPrintType.Valid,   0x01 },
            { HoldPrintType.Default, 0xFF }
        };

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.SynchronousIdleByte, CommandBytes.DeviceControl3Byte, dic[hold] });
    }
}
