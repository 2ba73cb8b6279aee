/*
 * Holds three alternative encodings of an emphasis on/off flag into the caller's list, so that
 * each builder can pick one; the flag is mapped through a two-entry dictionary built on every
 * call.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class EmphasisCommands
{
    /// <summary>
    /// Two-byte form: the flag picks the command byte itself, 0x45 for true and 0x46 for false.
    /// </summary>
    public static void WriteEmphasisFlag(List<byte> commands, bool emphasis)
    {
        Dictionary<bool, byte> emphases = new Dictionary<bool, byte>()
                                                      {
                                                          {false, 0x46},
                                                          {true, 0x45},
                                                      };

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, emphases[emphasis] });
    }
    public static void WriteEmphasisNoOp(List<byte> commands, bool emphasis)
    {
    }
    /// <summary>
    /// Three-byte form: 0x45 is fixed and the flag becomes a 0x01 or 0x00 parameter, so true gives
    /// 0x1B 0x45 0x01.
    /// </summary>
    public static void WriteEmphasis(List<byte> commands, bool emphasis)
    {
        Dictionary<bool, byte> emphases = new Dictionary<bool, byte>()
                                                      {
                                                          {false, 0x00},
                                                          {true, 0x01},
                                                      };

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x45, emphases[emphasis] });
    }
}
