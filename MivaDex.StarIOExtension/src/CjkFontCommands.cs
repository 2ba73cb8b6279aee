/*
 * Builds the ESC GS ')' 'U' command that sets the priority order of CJK ideograph fonts and writes
 * it straight into a caller-owned byte list. A 7-byte header is followed by four font codes. Only
 * AppendCjkFont emits anything; the other three entry points leave the list unchanged.
 */
using System.Linq;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

class CjkFontCommands
{
    public static void AppendCjkFont(List<byte> commands, params CjkUnifiedIdeographFont[] fonts)
    {
        byte[] args = GetMappedFontArguments(fonts);
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x29, (byte)'U', 0x05, 0x00, (byte)'A' });
        commands.AddRange(args);
    }

    public static void AppendCjkFontDefault(List<byte> commands, params CjkUnifiedIdeographFont[] fonts)
    {
    }

    public static void AppendCjkFontDisabled(List<byte> commands, params CjkUnifiedIdeographFont[] fonts)
    {
    }

    public static void AppendCjkFontReset(List<byte> commands, params CjkUnifiedIdeographFont[] fonts)
    {
    }

    /// <summary>
    /// Each distinct font is given a code from 1 to 4 and placed in order, and unused slots stay 0;
    /// for example (Hangul, Japanese, Hangul) gives 4, 1, 0, 0.
    /// </summary>
    private static byte[] GetMappedFontArguments(params CjkUnifiedIdeographFont[] fonts)
    {
        var dic = new Dictionary<CjkUnifiedIdeographFont, byte>();
        dic.Add(CjkUnifiedIdeographFont.Japanese, 1);
        dic.Add(CjkUnifiedIdeographFont.SimplifiedChinese, 2);
        dic.Add(CjkUnifiedIdeographFont.TraditionalChinese, 3);
        dic.Add(CjkUnifiedIdeographFont.Hangul, 4);

        var args = new byte[4];
        // An empty font list yields four zero bytes, which still follow the header.
        if(fonts.Length == 0) return args;

        var unique_fonts = fonts.Distinct().ToArray();

        for    (int i = 0; i < unique_fonts.Length; i++)
        {
            args[i] = dic[unique_fonts[i]];
        }

        return args;
    }
}
