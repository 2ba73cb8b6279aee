/*
 * Builds a byte stream of display commands. Each Append method adds either one control byte or one
 * escape sequence to a shared list, in the order the methods are called. Commands returns those
 * bytes unchanged. PassThroughCommands returns the same bytes behind an ESC GS 'B' '@' header that
 * carries a two-byte low-then-high length. Bitmaps are scaled to a fixed 160 by 40 grid and packed
 * column by column into 800 bytes. The enum-based setters map each listed value to one byte and
 * fall back to a fixed default for any other value.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using MivaDex.StarIOExtension;

class DisplayCommandBuilder : IDisplayCommandBuilder
{
    /// <summary>
    /// The grid is FONT_COUNT columns wide and FONT_HEIGHT rows high. FONT_XBYTES is 40 / 8 = 5
    /// bytes per column, so a full image is 160 * 5 = 800 bytes, the size of fieldByte.
    /// </summary>
    private static readonly int FONT_COUNT = 160;
    private static readonly int FONT_HEIGHT = 40;
    private static readonly int FONT_XBYTES = FONT_HEIGHT / 8;

    private List<byte> _commands = new List<byte>();
    public byte[] Commands
    {
        get { return _commands.ToArray(); }
    }
    public byte[] PassThroughCommands
    {
        get
        {
            List<byte> passThroughCommands = new List<byte>();
            // The length counts only the wrapped bytes, not the six-byte header. For example, 300
            // bytes gives lengthLow 44 and lengthHigh 1.
            int commandLength = this.Commands.Length;
            byte lengthLow = (byte)(commandLength % 256);
            byte lengthHigh = (byte)(commandLength / 256);
            passThroughCommands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'B', (byte)'@', lengthLow, lengthHigh });
            passThroughCommands.AddRange(this.Commands);
            return passThroughCommands.ToArray();
        }
    }
    public void Append(byte data)
    {
        _commands.Add(data);
    }

    public void Append(byte[] data)
    {
        _commands.AddRange(data);
    }

    public void AppendBackSpace()
    {
        Append(CommandBytes.BackspaceByte);
    }

    public void AppendHorizontalTab()
    {
        Append(CommandBytes.HorizontalTabByte);
    }

    public void AppendLineFeed()
    {
        Append(CommandBytes.LineFeedByte);
    }

    public void AppendCarriageReturn()
    {
        Append(CommandBytes.CarriageReturnByte);
    }

    public void AppendBitmap(System.Drawing.Bitmap bitmap, bool diffusion)
    {
        byte[] bmpField = { 0x1B, 0x20 };
        byte[] fieldByte = new byte[800];

        int width = bitmap.Width;
        // Any size other than exactly 160x40 is resized. Width is then forced to 160 so the loop
        // walks the whole grid.
        if (width != FONT_COUNT || bitmap.Height != FONT_HEIGHT)
        {
            width = FONT_COUNT;
            bitmap = MonochromeRasterizer.ResizeBitmap(bitmap, FONT_COUNT, FONT_HEIGHT);
        }

        int loopWidth = 0;
        // The rasterizer is built once and then asked IsDarkPixel(column, row) for each of the
        // 6400 pixels.
        MonochromeRasterizer converter = new MonochromeRasterizer(bitmap, diffusion, FONT_COUNT, false, BitmapConverterRotation.Normal);
        for (loopWidth = 0; loopWidth < width; loopWidth++)
        {
            // Each column produces 5 bytes from top to bottom. Each byte holds 8 rows, with the
            // first row in the most significant bit because of the shift before the OR. A bit is
            // set when the pixel is not dark. For example, column 2 with index 1 covers rows 8 to
            // 15 and lands in fieldByte[2 * 5 + 1] = fieldByte[11].
            for (int index = 0; index < FONT_XBYTES; index++)
            {
                byte fonts = 0;
                for (int i = 0; i < 8; i++)
                {
                    fonts <<= 1;
                    if (!converter.IsDarkPixel(loopWidth, index * 8 + i))
                    {
                        fonts |= 0x01;
                    }
                }
                fieldByte[loopWidth * FONT_XBYTES + index] = fonts;
            }
        }

        // The output is the two-byte prefix 0x1B 0x20 followed by all 800 pattern bytes, whatever
        // the input image size was.
        Append(bmpField);
        Append(fieldByte);
    }

    public void AppendInternational(DisplayInternationalType internationalType)
    {
        // Sends ESC 'R' with a value from 0x00 to 0x0D. Any unlisted type falls back to 0x00, the
        // same value as USA.
        Append(new byte[]{0x1B
            , (byte)'R'
            , (byte)(
                (internationalType == DisplayInternationalType.USA) ? 0x00 :
                (internationalType == DisplayInternationalType.France) ? 0x01 :
                (internationalType == DisplayInternationalType.Germany) ? 0x02 :
                (internationalType == DisplayInternationalType.UK) ? 0x03 :
                (internationalType == DisplayInternationalType.Denmark) ? 0x04 :
                (internationalType == DisplayInternationalType.Sweden) ? 0x05 :
                (internationalType == DisplayInternationalType.Italy) ? 0x06 :
                (internationalType == DisplayInternationalType.Spain) ? 0x07 :
                (internationalType == DisplayInternationalType.Japan) ? 0x08 :
                (internationalType == DisplayInternationalType.Norway) ? 0x09 :
                (internationalType == DisplayInternationalType.Denmark2) ? 0x0A :
                (internationalType == DisplayInternationalType.Spain2) ? 0x0B :
                (internationalType == DisplayInternationalType.LatinAmerica) ? 0x0C :
                (internationalType == DisplayInternationalType.Korea) ? 0x0D :
                0x00
            )
        });
    }

    public void AppendCodePage(DisplayCodePageType codePageType)
    {
        // Uses the same ESC 'R' prefix as AppendInternational, but its values start at 0x30, so
        // the two ranges never overlap. Any unlisted code page falls back to 0x30, the same value
        // as CP437.
        Append(new byte[]{0x1B
            , (byte)'R'
            , (byte)(
                (codePageType == DisplayCodePageType.CP437) ? 0x30 :
                (codePageType == DisplayCodePageType.Katakana) ? 0x31 :
                (codePageType == DisplayCodePageType.CP850) ? 0x32 :
                (codePageType == DisplayCodePageType.CP860) ? 0x33 :
                (codePageType == DisplayCodePageType.CP863) ? 0x34 :
                (codePageType == DisplayCodePageType.CP865) ? 0x35 :
                (codePageType == DisplayCodePageType.CP1252) ? 0x36 :
                (codePageType == DisplayCodePageType.CP866) ? 0x37 :
                (codePageType == DisplayCodePageType.CP852) ? 0x38 :
                (codePageType == DisplayCodePageType.CP858) ? 0x39 :
                (codePageType == DisplayCodePageType.Japanese) ? 0x3A :
                (codePageType == DisplayCodePageType.SimplifiedChinese) ? 0x3B :
                (codePageType == DisplayCodePageType.TraditionalChinese) ? 0x3C :
                (codePageType == DisplayCodePageType.Hangul) ? 0x3D :
                0x30
            )
        });
    }

    public void AppendDeleteToEndOfLine()
    {
        Append(new byte[] { 0x1B, 0x5B, 0x30, 0x4B });
    }

    public void AppendClearScreen()
    {
        Append(new byte[] { 0x1B, 0x5B, 0x32, 0x4A });
    }

    public void AppendHomePosition()
    {
        Append(new byte[] { 0x1B, 0x5B, 0x48 });
    }

    public void AppendTurnOn(bool turnOn)
    {
        // The flag is sent as the raw byte 1 or 0, not as an ASCII digit.
        Append(new byte[] { 0x1B, 0x5B, (byte)(turnOn ? 1 : 0), 0x50 });
    }

    public void AppendSpecifiedPosition(int x, int y)
    {
        // The loops act as a clamp. A value outside its range is set to 1 on the first pass, and
        // the next pass breaks. For example, x = 25 and y = 3 become x = 1 and y = 1, while x = 5
        // and y = 2 stay as they are.
        for (int loopx = 1; loopx <= 20; loopx++)
        {
            if (1 <= x && x <= 20) { break; }
            x = 1;
        }
        for (int loopy = 1; loopy <= 2; loopy++)
        {
            if (1 <= y && y <= 2) { break; }
            y = 1;
        }
        // Row and column go out as raw bytes, while ';' and 'H' are ASCII characters.
        Append(new byte[] { 0x1B, 0x5B, (byte)y, (byte)';', (byte)x, (byte)'H' });
    }

    public void AppendCursorMode(DisplayCursorMode cursorMode)
    {
        // The trailing byte is 0 for Off, 1 for Blink and 2 for On. Any other value gives 0, the
        // same as Off.
        Append(new byte[]{0x1B,
            (byte)'\\',
            (byte)'?',
            (byte)'L',
            (byte)'C',
            (byte)(
                (cursorMode==DisplayCursorMode.Off)?0x00:
                (cursorMode==DisplayCursorMode.Blink)?0x01:
                (cursorMode==DisplayCursorMode.On)?0x02:
                0x00
            )
        });
    }

    public void AppendContrastMode(DisplayContrastMode contrastMode)
    {
        byte byteMode = 0;

        switch (contrastMode)
        {
            case DisplayContrastMode.Minus3:
                byteMode = 0x00;
                break;
            case DisplayContrastMode.Minus2:
                byteMode = 0x01;
                break;
            case DisplayContrastMode.Minus1:
                byteMode = 0x02;
                break;
            // The default label shares the Default branch, so an unknown mode gives 0x03, the
            // middle of the 0x00 to 0x06 range.
            default:
            case DisplayContrastMode.Default:
                byteMode = 0x03;
                break;
            case DisplayContrastMode.Plus1:
                byteMode = 0x04;
                break;
            case DisplayContrastMode.Plus2:
                byteMode = 0x05;
                break;
            case DisplayContrastMode.Plus3:
                byteMode = 0x06;
                break;
        }

        // The mode byte is always followed by a fixed 0x03.
        Append(new byte[] { 0x1B, (byte)'\\', (byte)'?', (byte)'L', (byte)'D', byteMode, 0x03 });
    }

    public void AppendUserDefinedCharacter(int index, int code, byte[] font)
    {
        // Index and code are cast to single bytes, so values above 255 keep only their low 8 bits.
        byte[] head = { 0x1B, (byte)'\\', (byte)'?', (byte)'L', (byte)'W', (byte)0x01, (byte)';', (byte)index, (byte)';', (byte)code, (byte)';'};
        byte[] fonts = new byte[16];

        Append(head);
        // The pattern always sends exactly 16 bytes. A shorter font is padded with zeros, for
        // example 10 given bytes plus 6 zeros. A longer font is cut to 16 bytes. A null font sends
        // 16 zero bytes.
        if (font != null)
        {
            if (fonts.Length > font.Length)
            {
                System.Array.Copy(font, 0, fonts, 0, font.Length);
            }
            else
            {
                System.Array.Copy(font, 0, fonts, 0, fonts.Length);
            }
        }
        
        Append(fonts);
    }

    public void AppendUserDefinedDbcsCharacter(int index, int code, byte[] font)
    {
        // The double-byte code is split high byte first. For example, 0x8140 is sent as 0x81 then
        // 0x40, the reverse of the low-then-high order used in PassThroughCommands.
        byte[] head = { 0x1B, (byte)'\\', (byte)'?', (byte)'L', (byte)'W', (byte)0x02, (byte)';', (byte)index, (byte)';', (byte)(code / 256), (byte)(code % 256), (byte)';' };
        // The pattern always sends exactly 32 bytes, padded with zeros, cut to length or all zeros
        // for a null font, in the same way as the single-byte version.
        byte[] fonts = new byte[32];

        Append(head);
        if (font != null)
        {
            if (fonts.Length > font.Length)
            {
                System.Array.Copy(font, 0, fonts, 0, font.Length);
            }
            else
            {
                System.Array.Copy(font, 0, fonts, 0, fonts.Length);
            }
        }

        Append(fonts);
    }
}
