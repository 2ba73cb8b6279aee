/*
 * Static helper classes turn layout and barcode settings into printer command bytes and append
 * them to a caller-owned List<Byte>, in call order; they send nothing themselves. Most methods
 * clamp their numeric arguments to a fixed range, map enum values to protocol bytes through a
 * dictionary built on each call, and then append one or more fixed-shape sequences. Many emitting
 * methods have a no-op partner with the same parameter list, so either can fill a delegate of that
 * shape. The classes share no state: apart from the read-only PDF417 limits, each call works only
 * on its arguments and the list. PrintPdf417AsBitmap alone takes a different path, drawing the
 * symbol with BarcodeGenerator and handing a MonochromeRasterizer to RasterEncoder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using MivaDex.StarIOExtension;

/// <summary>
/// The five methods share the parameters (commands, size, logoNumber); each method that reads
/// logoNumber first clamps it to 1..255, so the later byte cast cannot wrap.
/// </summary>
static class LogoCommands
{
    public static void PrintStoredLogo(List<Byte> commands, LogoSize size, int logoNumber)
    {
        // Each size maps to 0x30..0x33, the ASCII digits '0' to '3'. A LogoSize missing from the
        // table makes the lookup below throw KeyNotFoundException.
        Dictionary<LogoSize, Byte> sizeDictionary = new Dictionary<LogoSize, Byte>() { { LogoSize.Normal, 0x30 }, { LogoSize.DoubleWidth, 0x31 }, { LogoSize.DoubleHeight, 0x32 }, { LogoSize.DoubleWidthDoubleHeight, 0x33 } }; 
        int tmp_logoNumber = logoNumber;

        // Zero or negative numbers become 1 and anything above 255 becomes 255, so 0 gives 1 and
        // 300 gives 255.
        if (tmp_logoNumber < 1)
        {
            tmp_logoNumber = 1;
        }
        
        if (tmp_logoNumber > 255)
        {
            tmp_logoNumber = 255;
        }

        // Appends five bytes. Logo 7 at DoubleWidth gives escape, file separator, 0x70, 0x07,
        // 0x31.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.FileSeparatorByte, 0x70, (byte)tmp_logoNumber, sizeDictionary[size] }); // ESC fs p n size
    }

    public static void PrintLogoByKeyCode(List<Byte> commands, LogoSize size, int logoNumber)
    {
        // Width and height factors are looked up separately, so DoubleHeight gives x = 1 and y =
        // 2, and DoubleWidthDoubleHeight gives 2 and 2.
        Dictionary<LogoSize, byte> sizeXDictionary = new Dictionary<LogoSize, Byte> { { LogoSize.Normal, 0x01 }, { LogoSize.DoubleWidth, 0x02 }, { LogoSize.DoubleHeight, 0x01 }, { LogoSize.DoubleWidthDoubleHeight, 0x02 } };
        Dictionary<LogoSize, byte> sizeYDictionary = new Dictionary<LogoSize, Byte> { { LogoSize.Normal, 0x01 }, { LogoSize.DoubleWidth, 0x01 }, { LogoSize.DoubleHeight, 0x02 }, { LogoSize.DoubleWidthDoubleHeight, 0x02 } };

        int tmph_logoNumber = logoNumber;

        if (tmph_logoNumber < 1)
        {
            tmph_logoNumber = 1;
        }

        if (tmph_logoNumber > 255)
        {
            tmph_logoNumber = 255;
        }

        Byte logoNumberByte1;
        Byte logoNumberByte2;

        // Numbers 1..99 become two ASCII decimal digits, the tens then the units, so 42 gives
        // 0x34, 0x32 and 5 gives 0x30, 0x35.
        if (tmph_logoNumber < 100)
        {
            logoNumberByte1 = (Byte)(0x30 + (tmph_logoNumber / 10));
            logoNumberByte2 = (Byte)(0x30 + (tmph_logoNumber % 10));
        }
        else
        {
            // From 100 up, the number minus 100 is split in base 95 from 0x20. 100 gives 0x20,
            // 0x20; 255 gives 155, which is 1 remainder 60, so 0x21, 0x5C. Because of the clamp,
            // the first byte is only ever 0x20 or 0x21.
            tmph_logoNumber = tmph_logoNumber - 100;
            logoNumberByte1 = (Byte)(0x20 + (tmph_logoNumber / 95));
            logoNumberByte2 = (Byte)(0x20 + (tmph_logoNumber % 95));
        }

        // The 0x06, 0x00 pair is a little-endian count of the six bytes that follow it: 0x30,
        // 0x45, the two key-code bytes, x and y.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x28, 0x4C, 0x06, 0x00, 0x30, 0x45, logoNumberByte1, logoNumberByte2, sizeXDictionary[size], sizeYDictionary[size] }); // ESC gs ( L pL pH 30 45 kc1 kc2 x y
    }

    /// <summary>
    /// Appends nothing; it matches the signature of the other logo methods.
    /// </summary>
    public static void NoOpLogoSlot(List<Byte> commands, LogoSize size, int logoNumber)
    {
    }

    public static void PrintLogoByKey(List<Byte> commands, LogoSize size, int logoNumber)
    {
        Dictionary<LogoSize, Byte> sizeDictionary = new Dictionary<LogoSize, Byte> { { LogoSize.Normal, 0x30 }, { LogoSize.DoubleWidth, 0x31 }, { LogoSize.DoubleHeight, 0x32 }, { LogoSize.DoubleWidthDoubleHeight, 0x33 } }; 
        
        int tmp_logoNumber = logoNumber;

        if (tmp_logoNumber < 1)
        {
            tmp_logoNumber = 1;
        }

        if (tmp_logoNumber > 255)
        {
            tmp_logoNumber = 255;
        }
        
        // Uses the same number clamp and size table as PrintStoredLogo, but the sequence begins at
        // the file separator byte, so it is four bytes long.
        commands.AddRange(new byte[] { CommandBytes.FileSeparatorByte, 0x70, (byte)tmp_logoNumber, sizeDictionary[size] }); // fs p n size
    }

    /// <summary>
    /// Fits the logo signature but treats logoNumber as a count. The count is clamped to 1..255 and
    /// then reduced by one.
    /// </summary>
    public static void FeedLines(List<Byte> commands, LogoSize size, int logoNumber)
    {
        int tmp_logoNumber = logoNumber;

        if (tmp_logoNumber < 1)
        {
            tmp_logoNumber = 1;
        }

        if (tmp_logoNumber > 255)
        {
            tmp_logoNumber = 255;
        }

        // After the clamp, the byte sent is 0..254: a count of 1 sends 0 and 255 sends 254. A line
        // feed byte follows it.
        tmp_logoNumber--;
        
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x66, (byte)tmp_logoNumber, CommandBytes.LineFeedByte }); // ESC f n
    }         
}

static class TextCommands
{
    /// <summary>
    /// Clamps both factors to 1..6 and sends each minus one, so columns 3 and rows 1 give ESC 0x57
    /// 0x02, ESC 0x68 0x00.
    /// </summary>
    public static void SetCharacterExpansion(List<Byte> commands, int columns, int rows)
    {
        int tmp_columns = columns;
        
        if (tmp_columns < 1)
        {
            tmp_columns = 1;
        }
        
        if (tmp_columns > 6)
        {
            tmp_columns = 6;
        }

        int tmp_rows = rows;
        
        if (tmp_rows < 1)
        {
            tmp_rows = 1;
        }
        
        if (tmp_rows > 6)
        {
            tmp_rows = 6;
        }
        
        tmp_columns--;
        tmp_rows--;

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x57, (byte)tmp_columns, CommandBytes.EscapeByte, 0x68, (byte)tmp_rows }); // ESC W n1 ESC h n2
    }

    /// <summary>
    /// Appends nothing; it has the same parameters as the expansion methods.
    /// </summary>
    public static void NoOpCharacterExpansion(List<Byte> commands, int columns, int rows)
    {
    }

    /// <summary>
    /// Clamps both factors to 1..8, subtracts one, and packs columns into the high nibble and rows
    /// into the low nibble of one byte.
    /// </summary>
    public static void SetCharacterSize(List<Byte> commands, int columns, int rows)
    {
        int tmp_columns = columns;
        
        if (tmp_columns < 1)
        {
            tmp_columns = 1;
        }
        
        if (tmp_columns > 8)
        {
            tmp_columns = 8;
        }

        int tmp_rows = rows;
        
        if (tmp_rows < 1)
        {
            tmp_rows = 1;
        }
        
        if (tmp_rows > 8)
        {
            tmp_rows = 8;
        }
        
        tmp_columns--;
        tmp_rows--;
        // Columns 2 and rows 3 give (1 << 4) | 2 = 0x12. The largest value, from 8 and 8, is 0x77,
        // so the byte never overflows.
        Byte columnsRows = (Byte)((tmp_columns << 4) | tmp_rows);
        
        commands.AddRange(new byte[] { CommandBytes.GroupSeparatorByte, 0x21, columnsRows }); // GS ! n
    }

    /// <summary>
    /// Clamps to 1..2 and sends the same ESC 0x57 and ESC 0x68 pair as SetCharacterExpansion, then
    /// adds ESC 0x78 with a flag taken from the row factor.
    /// </summary>
    public static void SetCharacterExpansionAndHighlight(List<Byte> commands, int columns, int rows)
    {
        int tmp_columns = columns;
        
        if (tmp_columns < 1)
        {
            tmp_columns = 1;
        }
        
        if (tmp_columns > 2)
        {
            tmp_columns = 2;
        }

        int tmp_rows = rows;
        
        if (tmp_rows < 1)
        {
            tmp_rows = 1;
        }
        
        if (tmp_rows > 2)
        {
            tmp_rows = 2;
        }
        
        tmp_columns--;
        tmp_rows--;
        
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x57, (byte)tmp_columns, CommandBytes.EscapeByte, 0x68, (byte)tmp_rows }); // ESC W n1 ESC h n2
        
        byte heightMagnification;
        
        // tmp_rows has already been reduced by one, so 0 means single height and sends 1, while
        // double height sends 0.
        if (tmp_rows == 0)
        {
            heightMagnification = 1;
        }
        else
        {
            heightMagnification = 0;
        }
        
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x78, heightMagnification });
    }
}

static class RasterRectCommands
{
    /// <summary>
    /// Appends three commands in a fixed order: ESC GS P 0, then the rotation code, then the
    /// rectangle.
    /// </summary>
    public static void SendRotatedRasterRect(List<Byte> commands, Rectangle sourceRect, BitmapConverterRotation rotation)
    {
        // The four rotations map to 0x30..0x33. The same table appears in SendRasterRect and in
        // both RotationCommands methods.
        Dictionary<BitmapConverterRotation, Byte> rotationDictionary = new Dictionary<BitmapConverterRotation, Byte> { { BitmapConverterRotation.Normal, 0x30 }, { BitmapConverterRotation.Left90, 0x31 }, { BitmapConverterRotation.Rotate180, 0x32 }, { BitmapConverterRotation.Right90, 0x33 } }; 
        
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x50, 0x30 }); // ESC GS P 0
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x50, 0x32, rotationDictionary[rotation] }); // ESC GS P 2 rotation

        // Each rectangle field is split into a low byte (value % 256) and a high byte (value /
        // 256), so X = 300 gives 0x2C, 0x01 and a width of 384 gives 0x80, 0x01.
        Byte xl = (Byte)(sourceRect.X % 256);
        Byte xh = (Byte)(sourceRect.X / 256);
        Byte yl = (Byte)(sourceRect.Y % 256);
        Byte yh = (Byte)(sourceRect.Y / 256);
        Byte wl = (Byte)(sourceRect.Width % 256);
        Byte wh = (Byte)(sourceRect.Width / 256);
        Byte hl = (Byte)(sourceRect.Height % 256);
        Byte hh = (Byte)(sourceRect.Height / 256);
        
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x50, 0x33, xl, xh, yl, yh, wl, wh, hl, hh }); // ESC GS P 3 xL xH yL yH wL wH hL hH
    }

    public static void NoOpRotatedRect(List<Byte> commands, Rectangle sourceRect, BitmapConverterRotation rotation)
    {
    }

    /// <summary>
    /// Uses the same rotation table and two-byte split as SendRotatedRasterRect, but with the ESC
    /// L, ESC T and ESC W commands.
    /// </summary>
    public static void SendRasterRect(List<Byte> commands, Rectangle sourceRect, BitmapConverterRotation rotation)
    {
        Dictionary<BitmapConverterRotation, Byte> rotationDictionary = new Dictionary<BitmapConverterRotation, Byte> { { BitmapConverterRotation.Normal, 0x30 }, { BitmapConverterRotation.Left90, 0x31 }, { BitmapConverterRotation.Rotate180, 0x32 }, { BitmapConverterRotation.Right90, 0x33 } }; 

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x4C }); // ESC L
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x54, rotationDictionary[rotation] }); // ESC T n

        Byte xl = (Byte)(sourceRect.X % 256);
        Byte xh = (Byte)(sourceRect.X / 256);
        Byte yl = (Byte)(sourceRect.Y % 256);
        Byte yh = (Byte)(sourceRect.Y / 256);
        Byte wl = (Byte)(sourceRect.Width % 256);
        Byte wh = (Byte)(sourceRect.Width / 256);
        Byte hl = (Byte)(sourceRect.Height % 256);
        Byte hh = (Byte)(sourceRect.Height / 256);

        // This is the same 0x57 byte that SetCharacterExpansion sends after escape, but here eight
        // rectangle bytes follow it.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x57, xl, xh, yl, yh, wl, wh, hl, hh }); // ESC W xL xH yL yH wL wH hL hH
    }

    public static void NoOpRasterRect(List<Byte> commands, Rectangle sourceRect, BitmapConverterRotation rotation)
    {
    }
}

/// <summary>
/// SendEndPageMode appends ESC GS P 7; SendControlByte appends one form feed byte. Each has an
/// empty partner.
/// </summary>
static class ControlCommands
{
    public static void SendEndPageMode(List<Byte> commands)
    {
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x50, 0x37 }); // ESC GS P 7
    }

    public static void NoOpEndPageMode(List<Byte> commands)
    {
    }

    public static void SendControlByte(List<Byte> commands)
    {
        commands.Add(CommandBytes.FormFeedByte);
    }

    public static void NoOpControlByte(List<Byte> commands)
    {
    }
}

static class PositionCommands2
{
    /// <summary>
    /// Splits number into a low byte and a high byte, so 500 gives 0xF4, 0x01 after ESC GS P 4.
    /// </summary>
    public static void SetVerticalPosition(List<Byte> commands, int number)
    {
        Byte n1 = (Byte)(number % 256);
        Byte n2 = (Byte)(number / 256);
        
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x50, 0x34, n1, n2 }); // ESC GS P 4 n1 n2
    }

    public static void NoOpVerticalPosition(List<Byte> commands, int number)
    {
    }

    /// <summary>
    /// This is the same two-byte split as SetVerticalPosition, sent with the GS $ command.
    /// </summary>
    public static void SetAbsolutePosition(List<Byte> commands, int number)
    {
        Byte n1 = (Byte)(number % 256);
        Byte n2 = (Byte)(number / 256);
        
        commands.AddRange(new byte[] { CommandBytes.GroupSeparatorByte, 0x24, n1, n2 }); // GS $ n1 n2
    }

    public static void NoOpAbsolutePosition(List<Byte> commands, int number)
    {
    }
}

/// <summary>
/// The two emitting methods send the same rotation byte. They differ only in prefix: ESC GS P 2, as
/// in SendRotatedRasterRect, or ESC T, as in SendRasterRect.
/// </summary>
static class RotationCommands
{
    public static void SendRotationCode(List<Byte> commands, BitmapConverterRotation rotation)
    {
        Dictionary<BitmapConverterRotation, Byte> rotationDictionary = new Dictionary<BitmapConverterRotation, Byte> { { BitmapConverterRotation.Normal, 0x30 }, { BitmapConverterRotation.Left90, 0x31 }, { BitmapConverterRotation.Rotate180, 0x32 }, { BitmapConverterRotation.Right90, 0x33 } }; 

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x50, 0x32, rotationDictionary[rotation] }); // ESC GS P 2 n
    }
    public static void NoOpRotationCode(List<Byte> commands, BitmapConverterRotation rotation)
    {
    }

    public static void SendRotationText(List<Byte> commands, BitmapConverterRotation rotation)
    {
        Dictionary<BitmapConverterRotation, Byte> rotationDictionary = new Dictionary<BitmapConverterRotation, Byte> { { BitmapConverterRotation.Normal, 0x30 }, { BitmapConverterRotation.Left90, 0x31 }, { BitmapConverterRotation.Rotate180, 0x32 }, { BitmapConverterRotation.Right90, 0x33 } }; 

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x54, rotationDictionary[rotation] }); // ESC T n
    }

    public static void NoOpRotationText(List<Byte> commands, BitmapConverterRotation rotation)
    {
    }
}

static class Pdf417Commands
{
    /// <summary>
    /// These limits bound e1 (3..90) and e2 (1..30) in every PDF417 method that reads them.
    /// </summary>
    private static readonly int MinimumE1 = 3;
    private static readonly int MaximumE1 = 90;
    private static readonly int MinimumE2 = 1;
    private static readonly int MaximumE2 = 30;

    /// <summary>
    /// A null source appends nothing. Otherwise the method appends four setting commands, then a
    /// data-length command, the data, and a transmit command.
    /// </summary>
    public static void PrintPdf417Star(List<Byte> commands, byte[] source, int e1, int e2, Pdf417Level level, int columns, int lines)
    {
        if (source == null)
        {
            return;
        }

        Dictionary<Pdf417Level, byte> levelDictionary = new Dictionary<Pdf417Level, byte> { { Pdf417Level.ECC0, 0x00 }, { Pdf417Level.ECC1, 0x01 }, { Pdf417Level.ECC2, 0x02 }, { Pdf417Level.ECC3, 0x03 }, { Pdf417Level.ECC4, 0x04 }, { Pdf417Level.ECC5, 0x05 }, { Pdf417Level.ECC6, 0x06 }, { Pdf417Level.ECC7, 0x07 }, { Pdf417Level.ECC8, 0x08 } };

        int tmpColumns = e1;
        int tmpLines = e2;

        // Values below the minimum become 0, not the minimum, while values above it are capped. If
        // both end up 0, e2 becomes 1; for example, e1 = 2 and e2 = 0 send 0 and 1.
        if (tmpColumns < MinimumE1)
        {
            tmpColumns = 0;
        }

        if (tmpColumns > MaximumE1)
        {
            tmpColumns = MaximumE1;
        }
        
        if (tmpLines < MinimumE2)
        {
            tmpLines = 0;
        }
        
        if (tmpLines > MaximumE2)
        {
            tmpLines = MaximumE2;
        }
        
        if (tmpColumns == 0 && tmpLines == 0)
        {
            tmpLines = 1;
        }
        
        // The columns and lines parameters are clamped in place to 2..8 before they are cast to
        // bytes.
        if (columns < 2)
        {
            columns = 2;
        }
        
        if (columns > 8)
        {
            columns = 8;
        }
        
        if (lines < 2)
        {
            lines = 2;
        }
        
        if (lines > 8)
        {
            lines = 8;
        }

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x78, 0x53, 0x30, 0x01,
                                       (Byte)tmpColumns, (Byte)tmpLines,  // PDF417 mode
                                       CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x78, 0x53, 0x31,
                                       levelDictionary[level],       // Correction level
                                       CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x78, 0x53, 0x32,
                                       (Byte)columns,       // Number of columns
                                       CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x78, 0x53, 0x33, (Byte)lines });      // Number of lines


        // The source length is sent little-endian, so 1000 bytes give 0xE8, 0x03.
        int lengthL = source.Length % 256;
        int lengthH = source.Length / 256;
        
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x78, 0x44, (Byte)lengthL, (Byte)lengthH });        // Data length
        commands.AddRange(source);                               // Data
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x78, 0x50 });                                                      // Transmission
    }

    /// <summary>
    /// Uses the same null check and clamping as PrintPdf417Star, then draws the symbol as a bitmap.
    /// If BarcodeGenerator returns null, nothing is appended.
    /// </summary>
    public static void PrintPdf417AsBitmap(List<Byte> commands, byte[] source, int e1, int e2, Pdf417Level level, int columns, int lines, int alignment)
    {
        if (source == null)
        {
            return;
        }

        int tmpColumns = e1;
        int tmpLines = e2;

        if (tmpColumns < MinimumE1)
        {
            tmpColumns = 0;
        }

        if (tmpColumns > MaximumE1)
        {
            tmpColumns = MaximumE1;
        }
        
        if (tmpLines < MinimumE2)
        {
            tmpLines = 0;
        }
        
        if (tmpLines > MaximumE2)
        {
            tmpLines = MaximumE2;
        }
        
        if (tmpColumns == 0 && tmpLines == 0)
        {
            tmpLines = 1;
        }
        
        if (columns < 2)
        {
            columns = 2;
        }
        
        if (columns > 8)
        {
            columns = 8;
        }
        
        if (lines < 2)
        {
            lines = 2;
        }
        
        if (lines > 8)
        {
            lines = 8;
        }

        Bitmap dest = BarcodeGenerator.CreatePdf417Bitmap(source, tmpColumns, tmpLines, level, columns, lines);
        if (dest == null)
        {
            return;
        }
        MonochromeRasterizer rasterizer = new MonochromeRasterizer(dest, false, -1, true, BitmapConverterRotation.Normal);
        // Raster lines are appended through RasterEncoder, using the caller's alignment value.
        RasterEncoder.WriteRasterBitmapLines(commands, rasterizer, alignment, true);
    }

    public static void PrintPdf417Graphic(List<Byte> commands, byte[] source, int e1, int e2, Pdf417Level level, int columns, int lines)
    {
        if (source == null)
        {
            return;
        }

        // Levels map to 0x30..0x38 here, while PrintPdf417Star and PrintPdf417Legacy use
        // 0x00..0x08.
        Dictionary<Pdf417Level, byte> levelDictionary = new Dictionary<Pdf417Level, byte> { { Pdf417Level.ECC0, 0x30 }, { Pdf417Level.ECC1, 0x31 }, { Pdf417Level.ECC2, 0x32 }, { Pdf417Level.ECC3, 0x33 }, { Pdf417Level.ECC4, 0x34 }, { Pdf417Level.ECC5, 0x35 }, { Pdf417Level.ECC6, 0x36 }, { Pdf417Level.ECC7, 0x37 }, { Pdf417Level.ECC8, 0x38 } };

        int tmpColumns = e1;
        int tmpLines = e2;

        if (tmpColumns < MinimumE1)
        {
            tmpColumns = 0;
        }

        if (tmpColumns > MaximumE1)
        {
            tmpColumns = MaximumE1;
        }
        
        if (tmpLines < MinimumE2)
        {
            tmpLines = 0;
        }
        
        if (tmpLines > MaximumE2)
        {
            tmpLines = MaximumE2;
        }
        
        if (tmpColumns == 0 && tmpLines == 0)
        {
            tmpLines = 1;
        }
        
        if (columns < 2)
        {
            columns = 2;
        }
        
        if (columns > 8)
        {
            columns = 8;
        }
        
        if (lines < 2)
        {
            lines = 2;
        }
        
        if (lines > 8)
        {
            lines = 8;
        }

        // Five GS ( k settings, in order: function 0x41 takes tmpLines, 0x42 takes tmpColumns,
        // 0x43 columns, 0x44 lines, and 0x45 takes 0x30 plus the level byte.
        commands.AddRange(new byte[] { CommandBytes.GroupSeparatorByte, 0x28, 0x6B, 0x03, 0x00, 0x30,
                                       0x41,
                                       (Byte)tmpLines, CommandBytes.GroupSeparatorByte, 0x28, 0x6B,
                                       0x03, 0x00, 0x30, 0x42, (Byte)tmpColumns, CommandBytes.GroupSeparatorByte, 
                                       0x28, 0x6B, 0x03, 0x00, 0x30, 0x43, (Byte)columns, 
                                       CommandBytes.GroupSeparatorByte, 0x28, 0x6B, 0x03, 0x00, 0x30, 0x44, (Byte)lines,
                                       CommandBytes.GroupSeparatorByte, 0x28, 0x6B, 0x04, 0x00, 0x30, 0x45, 0x30, levelDictionary[level], });

        // The length also counts the three bytes 0x30, 0x50, 0x30 sent before the data, so a
        // 10-byte source gives 13, which is 0x0D, 0x00.
        int bufferLength = source.Length + 3;
        int lengthL = bufferLength % 256;
        int lengthH = bufferLength / 256;

        commands.AddRange(new byte[] { CommandBytes.GroupSeparatorByte, 0x28, 0x6B, (Byte)lengthL,
                                       (Byte)lengthH, 0x30, 0x50, 0x30 });
        commands.AddRange(source);
        // After the data is stored, a final 0x51 function call follows it.
        commands.AddRange(new byte[] { CommandBytes.GroupSeparatorByte, 0x28, 0x6B, 0x03, 0x00, 0x30, 0x51, 0x30 });
    }

    /// <summary>
    /// Reads only e2, clamped to 1..30; a value below 1 becomes 1, not 0. Lines are capped at 5
    /// rather than 8, and columns still range over 2..8.
    /// </summary>
    public static void PrintPdf417Legacy(List<Byte> commands, byte[] source, int e1, int e2, Pdf417Level level, int columns, int lines)
    {
        if (source == null)
        {
            return;
        }

        Dictionary<Pdf417Level, byte> levelDictionary = new Dictionary<Pdf417Level, byte> { { Pdf417Level.ECC0, 0x00 }, { Pdf417Level.ECC1, 0x01 }, { Pdf417Level.ECC2, 0x02 }, { Pdf417Level.ECC3, 0x03 }, { Pdf417Level.ECC4, 0x04 }, { Pdf417Level.ECC5, 0x05 }, { Pdf417Level.ECC6, 0x06 }, { Pdf417Level.ECC7, 0x07 }, { Pdf417Level.ECC8, 0x08 } };

        int tmpColumns = e2;

        if (tmpColumns < MinimumE2)
        {
            tmpColumns = MinimumE2;
        }

        if(tmpColumns > MaximumE2)
        {
            tmpColumns = MaximumE2;
        }

        if (columns < 2)
        {
            columns = 2;
        }

        if (columns > 8)
        {
            columns = 8;
        }
        if (lines < 2)
        {
            lines = 2;
        }
        if (lines > 5)
        {
            lines = 5;
        }

        // Sends GS 0x5A 0x00, then GS 0x77 with the columns value.
        commands.AddRange(new byte[] { CommandBytes.GroupSeparatorByte, 0x5A, 0x00, CommandBytes.GroupSeparatorByte, 0x77, (Byte)columns });

        int lengthL = source.Length % 256;
        int lengthH = source.Length / 256;

        // ESC 0x5A carries the e2 value, the level, the lines value and the little-endian source
        // length. The raw data and a line feed follow it.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x5A, (Byte)tmpColumns, levelDictionary[level], (Byte)lines, (Byte)lengthL, (Byte)lengthH });
        commands.AddRange(source);
        commands.Add(CommandBytes.LineFeedByte);
    }

    /// <summary>
    /// Appends nothing; it has the same parameters as the PDF417 methods above.
    /// </summary>
    public static void NoOpPdf417(List<Byte> commands, byte[] source, int e1, int e2, Pdf417Level level, int columns, int lines)
    {
    }
}
