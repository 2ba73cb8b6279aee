/*
 * Turns a barcode request into printer command bytes and appends them to a caller-owned byte list.
 * The public entry points choose one of four paths: a Star ESC 'b' command, whose Code128 data
 * first goes through BarcodeEncoder.EncodeStandard; an ESC/POS GS sequence; a mobile ESC/POS
 * variant, whose Code128 data goes through BarcodeEncoder.EncodeExtended and which ends with a
 * line feed; or raster rows drawn by a BarcodeBlockSet. Symbology, width and HRI values become
 * bytes through per-emulation lookup tables, and an unknown emulation or unmapped value becomes
 * 0x00. Null data appends nothing on every path.
 */
using System.Collections.Generic;
using System.Linq;
using MivaDex.StarIOExtension;

internal class StarBarcodeEncoder
{
    /// <summary>
    /// Symbology codes for the Star command, shared by StarPRNT and StarLine through
    /// GetSymbologyTable. The getter builds a new dictionary on every access, so no caller can
    /// alter a table another caller reads.
    /// </summary>
    private static Dictionary<BarcodeSymbology, byte> StarSymbologyTable
    {
        get
        {
            return new Dictionary<BarcodeSymbology, byte>()
            {
                { BarcodeSymbology.UPCE, 0x30 },
                { BarcodeSymbology.UPCA, 0x31 },
                { BarcodeSymbology.JAN8, 0x32 },
                { BarcodeSymbology.JAN13, 0x33 },
                { BarcodeSymbology.Code39, 0x34 },
                { BarcodeSymbology.ITF, 0x35 },
                { BarcodeSymbology.Code128, 0x36 },
                { BarcodeSymbology.Code93, 0x37 },
                { BarcodeSymbology.NW7, 0x38 },
            };
        }
    }

    /// <summary>
    /// Symbology codes for ESC/POS. EscPos and EscPosMobile both read this one table, so only the
    /// width and HRI bytes differ between those two emulations.
    /// </summary>
    private static Dictionary<BarcodeSymbology, byte> EscPosSymbologyTable
    {
        get
        {
            return new Dictionary<BarcodeSymbology, byte>()
            {
                { BarcodeSymbology.UPCE, 0x42 },
                { BarcodeSymbology.UPCA, 0x41 },
                { BarcodeSymbology.JAN8, 0x44 },
                { BarcodeSymbology.JAN13, 0x43 },
                { BarcodeSymbology.Code39, 0x45 },
                { BarcodeSymbology.ITF, 0x46 },
                { BarcodeSymbology.Code128, 0x49 },
                { BarcodeSymbology.Code93, 0x48 },
                { BarcodeSymbology.NW7, 0x47 },
            };
        }
    }

    /// <summary>
    /// Each Mode and the ExtMode with the same digit map to the same byte. For example, Mode4 and
    /// ExtMode4 both give 0x34, so the Star command cannot tell them apart.
    /// </summary>
    private static Dictionary<BarcodeWidth, byte> StarWidthTable
    {
        get
        {
            return new Dictionary<BarcodeWidth, byte>()
            {
                { BarcodeWidth.Mode1, 0x31 },
                { BarcodeWidth.Mode2, 0x32 },
                { BarcodeWidth.Mode3, 0x33 },
                { BarcodeWidth.Mode4, 0x34 },
                { BarcodeWidth.Mode5, 0x35 },
                { BarcodeWidth.Mode6, 0x36 },
                { BarcodeWidth.Mode7, 0x37 },
                { BarcodeWidth.Mode8, 0x38 },
                { BarcodeWidth.Mode9, 0x39 },
                { BarcodeWidth.ExtMode1, 0x31 },
                { BarcodeWidth.ExtMode2, 0x32 },
                { BarcodeWidth.ExtMode3, 0x33 },
                { BarcodeWidth.ExtMode4, 0x34 },
                { BarcodeWidth.ExtMode5, 0x35 },
                { BarcodeWidth.ExtMode6, 0x36 },
                { BarcodeWidth.ExtMode7, 0x37 },
                { BarcodeWidth.ExtMode8, 0x38 },
                { BarcodeWidth.ExtMode9, 0x39 },
            };
        }
    }

    /// <summary>
    /// The Mode values repeat in groups of three: Mode1, Mode4 and Mode7 all give 0x02. ExtMode1 to
    /// ExtMode6 give 0x01 to 0x06, and ExtMode7 to ExtMode9 fall back to 0x01.
    /// </summary>
    private static Dictionary<BarcodeWidth, byte> EscPosWidthTable
    {
        get
        {
            return new Dictionary<BarcodeWidth, byte>()
            {
                { BarcodeWidth.Mode1, 0x02 },
                { BarcodeWidth.Mode2, 0x03 },
                { BarcodeWidth.Mode3, 0x04 },
                { BarcodeWidth.Mode4, 0x02 },
                { BarcodeWidth.Mode5, 0x03 },
                { BarcodeWidth.Mode6, 0x04 },
                { BarcodeWidth.Mode7, 0x02 },
                { BarcodeWidth.Mode8, 0x03 },
                { BarcodeWidth.Mode9, 0x04 },
                { BarcodeWidth.ExtMode1, 0x01 },
                { BarcodeWidth.ExtMode2, 0x02 },
                { BarcodeWidth.ExtMode3, 0x03 },
                { BarcodeWidth.ExtMode4, 0x04 },
                { BarcodeWidth.ExtMode5, 0x05 },
                { BarcodeWidth.ExtMode6, 0x06 },
                { BarcodeWidth.ExtMode7, 0x01 },
                { BarcodeWidth.ExtMode8, 0x01 },
                { BarcodeWidth.ExtMode9, 0x01 },
            };
        }
    }

    /// <summary>
    /// Matches EscPosWidthTable except that ExtMode7 gives 0x07 and ExtMode8 gives 0x08. ExtMode9
    /// still gives 0x01.
    /// </summary>
    private static Dictionary<BarcodeWidth, byte> EscPosMobileWidthTable
    {
        get
        {
            return new Dictionary<BarcodeWidth, byte>()
            {
                { BarcodeWidth.Mode1, 0x02 },
                { BarcodeWidth.Mode2, 0x03 },
                { BarcodeWidth.Mode3, 0x04 },
                { BarcodeWidth.Mode4, 0x02 },
                { BarcodeWidth.Mode5, 0x03 },
                { BarcodeWidth.Mode6, 0x04 },
                { BarcodeWidth.Mode7, 0x02 },
                { BarcodeWidth.Mode8, 0x03 },
                { BarcodeWidth.Mode9, 0x04 },
                { BarcodeWidth.ExtMode1, 0x01 },
                { BarcodeWidth.ExtMode2, 0x02 },
                { BarcodeWidth.ExtMode3, 0x03 },
                { BarcodeWidth.ExtMode4, 0x04 },
                { BarcodeWidth.ExtMode5, 0x05 },
                { BarcodeWidth.ExtMode6, 0x06 },
                { BarcodeWidth.ExtMode7, 0x07 },
                { BarcodeWidth.ExtMode8, 0x08 },
                { BarcodeWidth.ExtMode9, 0x01 },
            };
        }
    }

    /// <summary>
    /// Both bool keys are present here and in the two ESC/POS HRI tables, so GetHriByte never
    /// reaches its missing-key fallback for a known emulation.
    /// </summary>
    private static Dictionary<bool, byte> StarHriTable
    {
        get
        {
            return new Dictionary<bool, byte>()
            {
                { false, 0x31 },
                { true, 0x32 },
            };
        }
    }

    private static Dictionary<bool, byte> EscPosHriTable
    {
        get
        {
            return new Dictionary<bool, byte>()
            {
                { false, 0x30 },
                { true, 0x32 },
            };
        }
    }

    private static Dictionary<bool, byte> EscPosMobileHriTable
    {
        get
        {
            return new Dictionary<bool, byte>()
            {
                { false, 0x00 },
                { true, 0x01 },
            };
        }
    }

    /// <summary>
    /// Star path. Clamping keeps the later (byte)height cast from wrapping: 300 becomes 255, and 0
    /// or -5 becomes 1.
    /// </summary>
    public static void AppendBarcode(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
    {
        if (data == null)
        {
            return;
        }

        height = Clamp(height, 1, 255);

        byte[] encoded = EncodeData(data, symbology);

        AppendStarCommand(command, encoded, symbology, width, height, hri);
    }

    /// <summary>
    /// Raster path. Height is not clamped here. It is used only as a loop count, so a value of zero
    /// or less emits no bar rows. Option goes to BarcodeBlockSet.Create, and the resulting set is
    /// shared by both raster steps.
    /// </summary>
    public static void AppendBarcodeBlocks(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, int option)
    {
        if (data == null)
        {
            return;
        }

        BarcodeBlockSet blockSet = BarcodeBlockSet.Create(symbology, option);

        // Generate runs inside this call, before the text raster is read from the same block set
        // below.
        AppendBarcodeRaster(command, data, symbology, width, height, option, blockSet);

        // The text rows depend only on hri. They are still attempted when the bar raster came back
        // null.
        if (hri)
        {
            AppendTextRaster(command, symbology, option, blockSet);
        }
    }

    /// <summary>
    /// Plain ESC/POS path. The data bytes are sent as given for every symbology, Code128 included.
    /// </summary>
    public static void AppendBarcodeClamped(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
    {
        if (data == null)
        {
            return;
        }

        height = Clamp(height, 1, 255);

        AppendEscPosCommand(command, data, symbology, width, height, hri);
    }

    /// <summary>
    /// Mobile ESC/POS path. Code128 data are re-encoded, and a line feed follows the barcode.
    /// </summary>
    public static void AppendBarcodeWithText(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
    {
        if (data == null)
        {
            return;
        }

        height = Clamp(height, 1, 255);

        AppendEscPosMobileCommand(command, data, symbology, width, height, hri);
    }

    /// <summary>
    /// Appends nothing and leaves the command list as it was.
    /// </summary>
    public static void AppendBarcodeNoOp(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
    {
        
    }

    /// <summary>
    /// The lower bound is checked first, then the upper. For example, Clamp(-5, 1, 255) returns 1
    /// and Clamp(256, 1, 255) returns 255.
    /// </summary>
    private static int Clamp(int height, int min, int max)
    {
        if (height < min)
        {
            height = min;
        }

        if (height > max)
        {
            height = max;
        }

        return height;
    }

    /// <summary>
    /// Only Code128 data are transformed before the Star command; every other symbology, Code93
    /// among them, is sent as given.
    /// </summary>
    private static byte[] EncodeData(byte[] data, BarcodeSymbology symbology)
    {
        byte[] encoded;

        switch (symbology)
        {
            case BarcodeSymbology.Code93: // Code 93
                encoded = data;
                break;

            case BarcodeSymbology.Code128: // Code 128
                encoded = BarcodeEncoder.EncodeStandard(data);
                break;

            default:
                encoded = data;
                break;
        }

        return encoded;
    }

    /// <summary>
    /// The emulation is fixed to StarPRNT, which reads the same tables as StarLine. The six-byte
    /// header is ESC, 'b', then the symbology, HRI, width and height bytes, followed by the data.
    /// </summary>
    private static void AppendStarCommand(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
    {
        Emulation emulation = Emulation.StarPRNT;

        byte symbologyByte = GetSymbologyByte(symbology, emulation);
        byte hriByte = GetHriByte(hri, emulation);
        byte widthByte = GetWidthByte(width, emulation);

        if (data != null)
        {
            command.AddRange(new byte[] { (byte)'\x1b', (byte)'b', symbologyByte, hriByte, widthByte, (byte)height });
            command.AddRange(data);
        }
        
        // The record separator is added whether or not data is null.
        command.Add(CommandBytes.RecordSeparatorByte);
    }

    /// <summary>
    /// Differs from AppendEscPosMobileCommand only in passing mobile = false.
    /// </summary>
    private static void AppendEscPosCommand(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
    {
        AppendEscPosBarcode(command, data, symbology, width, height, hri, false);
    }

    private static void AppendEscPosMobileCommand(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
    {
        AppendEscPosBarcode(command, data, symbology, width, height, hri, true);
    }

    /// <summary>
    /// The mobile flag switches the lookup tables to EscPosMobile, re-encodes Code128 data, and
    /// adds a trailing line feed.
    /// </summary>
    private static void AppendEscPosBarcode(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, bool mobile)
    {
        Emulation emulation = Emulation.EscPos;

        if (mobile)
        {
            emulation = Emulation.EscPosMobile;

            // Only mobile Code128 data are re-encoded here. If EncodeExtended returns null, the
            // method returns before any header byte is added, so the list is left unchanged.
            if (symbology == BarcodeSymbology.Code128)
            {
                if ((data = BarcodeEncoder.EncodeExtended(data)) == null)
                {
                    return;
                }
            }
        }

        // The lookups run after the emulation is chosen, so the mobile width and HRI tables apply
        // when mobile is set.
        byte symbologyByte = GetSymbologyByte(symbology, emulation);
        byte hriByte = GetHriByte(hri, emulation);
        byte widthByte = GetWidthByte(width, emulation);

        // Four 0x1d-led sequences carry, in order, the HRI byte, the height, the width byte, and
        // then the symbology with a one-byte length. The length is data.Length cast to byte, so it
        // keeps only the low eight bits: 300 data bytes write 44.
        command.AddRange(new byte[] { 0x1d, 0x48, hriByte, 0x1d, 0x68, (byte)height, 0x1d, 0x77, widthByte, 0x1d, 0x6b, symbologyByte, (byte)data.Length });
        command.AddRange(data);

        // The line feed is added only in mobile mode, after the data.
        if (mobile)
        {
            command.Add(CommandBytes.LineFeedByte);
        }
    }

    /// <summary>
    /// Draws one bar row from the generated block set and repeats it height times. Each copy gets
    /// its own row header, so a height of 40 emits 40 headers and 40 copies of the row.
    /// </summary>
    private static void AppendBarcodeRaster(List<byte> command, byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, int option, BarcodeBlockSet blockSet)
    {
        blockSet.Generate(data, width);

        byte[] barRow;

        // A null raster ends the method before any row is added.
        if ((barRow = blockSet.GetBarcodeRaster()) == null)
        {
            return;
        }

        blockSet.GetWidth();

        int byteWidth = blockSet.GetByteWidth();
        int line = 0;

        while (line < height)
        {
            // The row header is 0x62 followed by the byte width as two bytes, low byte first. For
            // example, 300 gives 0x2C then 0x01.
            command.AddRange(new byte[] { 0x62, (byte)(byteWidth % 256), (byte)(byteWidth / 256) });
            command.AddRange(barRow);

            line++;
        }
    }

    /// <summary>
    /// Emits BarcodeBlockSet.TextLineCount text rows between two 0x1b 0x2a 0x72 0x59 sequences.
    /// Each sequence ends in a null byte, and their fifth bytes differ: 0x32 before the rows and
    /// 0x38 after.
    /// </summary>
    private static void AppendTextRaster(List<byte> command, BarcodeSymbology symbology, int option, BarcodeBlockSet blockSet)
    {
        byte[] textRaster;

        // A null text raster adds nothing, not even the opening sequence.
        if ((textRaster = blockSet.GetTextRaster()) == null)
        {
            return;
        }
        
        // The row width comes from the same block set as the bar rows.
        int byteWidth = blockSet.GetByteWidth();

        command.AddRange(new byte[] { 0x1b, 0x2a, 0x72, 0x59, 0x32, CommandBytes.NullByte });

        int index = 0;

        while (index < BarcodeBlockSet.TextLineCount)
        {
            // Each text row uses the same header format as the bar rows.
            command.AddRange(new byte[] { 0x62, (byte)((byteWidth) % 256), (byte)((byteWidth) / 256) });
            // The text raster holds TextLineCount rows of byteWidth bytes each, back to back. Row
            // index starts at offset index * byteWidth.
            command.AddRange(textRaster.Skip(index * byteWidth).Take(byteWidth).ToArray());

            index++;
        }

        command.AddRange(new byte[] { 0x1b, 0x2a, 0x72, 0x59, 0x38, CommandBytes.NullByte });
    }

    /// <summary>
    /// Falls back to 0x00 in two stages, first for an emulation with no table and then for a
    /// symbology missing from the table, so a lookup never throws.
    /// </summary>
    private static byte GetSymbologyByte(BarcodeSymbology data, Emulation emulation)
    {
        Dictionary<BarcodeSymbology, byte> dictionary;

        if ((dictionary = GetSymbologyTable(emulation)) == null)
        {
            return 0x00;
        }

        if (!dictionary.ContainsKey(data))
        {
            return 0x00;
        }

        return dictionary[data];
    }

    /// <summary>
    /// Same two-stage 0x00 fallback as GetSymbologyByte, applied to the width tables.
    /// </summary>
    private static byte GetWidthByte(BarcodeWidth data, Emulation emulation)
    {
        Dictionary<BarcodeWidth, byte> dictionary;

        if ((dictionary = GetWidthTable(emulation)) == null)
        {
            return 0x00;
        }

        if (!dictionary.ContainsKey(data))
        {
            return 0x00;
        }

        return dictionary[data];
    }

    /// <summary>
    /// Same two-stage 0x00 fallback, applied to the HRI tables.
    /// </summary>
    private static byte GetHriByte(bool data, Emulation emulation)
    {
        Dictionary<bool, byte> dictionary;

        if ((dictionary = GetHriTable(emulation)) == null)
        {
            return 0x00;
        }

        if (!dictionary.ContainsKey(data))
        {
            return 0x00;
        }

        return dictionary[data];
    }

    /// <summary>
    /// StarPRNT and StarLine share the Star table, and both ESC/POS emulations share one table. Any
    /// other emulation gets null, which the caller turns into 0x00.
    /// </summary>
    private static Dictionary<BarcodeSymbology, byte> GetSymbologyTable(Emulation emulation)
    {
        switch (emulation)
        {
            case Emulation.StarPRNT:
            case Emulation.StarLine:
                return StarSymbologyTable;

            case Emulation.EscPos:
            case Emulation.EscPosMobile:
                return EscPosSymbologyTable;

            default:
                return null;
        }
    }

    /// <summary>
    /// Unlike the symbology tables, EscPos and EscPosMobile get separate width tables here.
    /// </summary>
    private static Dictionary<BarcodeWidth, byte> GetWidthTable(Emulation emulation)
    {
        switch (emulation)
        {
            case Emulation.StarPRNT:
            case Emulation.StarLine:
                return StarWidthTable;

            case Emulation.EscPos:
                return EscPosWidthTable;

            case Emulation.EscPosMobile:
                return EscPosMobileWidthTable;

            default:
                return null;
        }
    }

    /// <summary>
    /// EscPos and EscPosMobile get separate HRI tables. The mobile table uses 0x00 and 0x01, while
    /// the plain ESC/POS table uses 0x30 and 0x32.
    /// </summary>
    private static Dictionary<bool, byte> GetHriTable(Emulation emulation)
    {
        switch (emulation)
        {
            case Emulation.StarPRNT:
            case Emulation.StarLine:
                return StarHriTable;

            case Emulation.EscPos:
                return EscPosHriTable;

            case Emulation.EscPosMobile:
                return EscPosMobileHriTable;

            default:
                return null;
        }
    }
}
