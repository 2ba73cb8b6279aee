/*
 * Turns a MonochromeRasterizer image into printer command bytes appended to a caller's list, with
 * one public entry point per layout: 8-row raster blocks (plain or run-length compressed), 24-row
 * packed rows, 24-dot column bands, single bitmap rows with a left margin, page-mode blocks and
 * 8-dot column bands. Each entry point clamps position and width, walks the image top to bottom in
 * bands, builds a header-prefixed buffer per band with a Create helper, fills it through the Fill
 * helpers from IsDarkPixel, optionally trims bytes right of the last dark pixel and appends it
 * after an optional position command. Except on the page-mode path, rows or bands found blank are
 * not sent as image data. They are counted in a local lines total that a Flush call turns into
 * feed commands just before the next image and again at the end. The class keeps no fields, so all
 * state lives in locals passed by ref between helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivaDex.StarIOExtension;

/// <summary>
/// Every public method only adds to the supplied list and never removes from it, so several images
/// and other commands can be concatenated into one stream.
/// </summary>
internal class RasterEncoder
{
    /// <summary>
    /// Shared worker for the plain and compressed 8-row block layouts. A band starts at a non-blank
    /// row and stops early at the next blank row, so blank rows become feed commands rather than
    /// image bytes.
    /// </summary>
    private static void WriteRasterBlocks(List<byte> commands, MonochromeRasterizer raster, int leftPosition, bool forcePosition, bool trim, bool compress)
    {
        // Left position is limited to 0..1024 dots and width is cut at 1024 pixels, e.g. a
        // 1200-pixel image is encoded as its left 1024 columns.
        leftPosition = ClampValue(leftPosition, 0, 1024);
        int width = GetLimitedWidth(raster, 1024);
        int AreaHeight = GetAreaHeight(raster);

        int lines = 0;

        // lineoffset advances inside the body, by the rows sent in a block or by one for a blank
        // row.
        for (int lineoffset = 0; lineoffset < AreaHeight; ) // no increment
        {
            // A fresh buffer for each band; its header fills bytes 0..8, so row data starts at
            // index 9.
            byte[] imageData = CreateEscGsSBuffer(width);
            int imageDataIndex = 9;

            // The final band may be shorter, e.g. height 20 with no blank rows gives bands of 8, 8
            // and 4 rows.
            int linesToProcess = 8;
            int remain = (AreaHeight - lineoffset);
            if (remain < 8) linesToProcess = remain;

            bool skipLine = false;
            // Returns the rightmost non-zero byte column across the rows kept, or -1 when the
            // first row is blank; linesToProcess shrinks to the rows before the first blank one.
            int length = FillEscGsSLines(ref imageData, ref imageDataIndex, ref linesToProcess, ref skipLine, width, lineoffset, raster);
            if (length != -1)
            {
                // Order matters: trimming rewrites the bytes-per-row field and compacts rows, the
                // row count must be final before compression copies header bytes 4..7, and
                // compression replaces both the buffer and the index.
                if (trim) TrimEscGsSData(ref imageData, ref imageDataIndex, width, length, linesToProcess);
                SetLineCount(ref imageData, linesToProcess);
                if (compress) CompressEscGsSData(ref imageData, ref imageDataIndex, width, linesToProcess);
                // Blank rows seen since the last image are emitted as a feed before this block's
                // position and data, so vertical spacing is kept.
                FlushRasterFeed(commands, ref lines);
                AddAbsolutePosition(commands, leftPosition, forcePosition);
                AppendBytes(commands, imageData, imageDataIndex);

                // Together with the increment at the bottom this moves past all rows sent; e.g.
                // rows 0..2 with data and row 3 blank give linesToProcess 3, so the next pass
                // starts on row 3.
                lineoffset += linesToProcess - 1;

                if (skipLine)
                {
                    lines++;
                    lineoffset++;
                }
            }
            else
            {
                // A blank row only adds to the pending feed count.
                lines++;
            }

            lineoffset += 1;
        }

        // Flushes trailing blank rows so the output covers the full image height.
        FlushRasterFeed(commands, ref lines);
    }

    public static void WriteRasterBlocksPlain(List<byte> commands, MonochromeRasterizer raster, int leftPosition, bool forcePosition, bool trim)
    {
        WriteRasterBlocks(commands, raster, leftPosition, forcePosition, trim, false);
    }

    /// <summary>
    /// Like the plain variant, but a block is replaced by its run-length form when that form is not
    /// longer.
    /// </summary>
    public static void WriteRasterBlocksCompressed(List<byte> commands, MonochromeRasterizer raster, int leftPosition, bool forcePosition, bool trim)
    {
        WriteRasterBlocks(commands, raster, leftPosition, forcePosition, trim, true);
    }

    /// <summary>
    /// Encodes 24-row bands in which every command carries exactly 24 rows of packed bytes,
    /// followed by a feed of the band's real height.
    /// </summary>
    public static void WriteRasterRowsPacked(List<byte> commands, MonochromeRasterizer raster, int leftPosition, bool forcePosition, bool trim)
    {
        leftPosition = ClampValue(leftPosition, 0, 1024);
        int width = GetLimitedWidth(raster, 1024);
        int AreaHeight = GetAreaHeight(raster);

        int lines = 0;
        int line = 0;

        while (line < AreaHeight)
        {
            // Room for 24 rows of (width+7)/8 bytes after a 4-byte header.
            byte[] imageData = CreateEscKBuffer(width);
            int imageDataIndex = 4;

            int mlineCount = 24;
            int remain = (AreaHeight - line);
            if (remain < 24) mlineCount = remain;

            // Only a blank first row makes this -1; blank rows later in the band are still
            // included as zero bytes.
            int length = FillEscKLines(ref imageData, ref imageDataIndex, mlineCount, width, line, raster);
            if (length != -1)
            {
                // Moves index past zero rows for a short band so the data still spans 24 rows;
                // e.g. a final band of 10 rows leaves 14 rows of zeros.
                for (int j = mlineCount; j < 24; j++)
                {
                    imageDataIndex += (GetLimitedWidth(raster, 1024) + 7) / 8;
                }

                // Trims all 24 rows, matching the padded row count.
                if (trim) TrimEscKData(ref imageData, ref imageDataIndex, width, length, mlineCount);
                FlushRasterFeed(commands, ref lines);
                AddAbsolutePosition(commands, leftPosition, forcePosition);
                AppendBytes(commands, imageData, imageDataIndex);
                // Feeds only the real band height, so the padding rows do not move the paper.
                AddRasterFeed(commands, mlineCount);

                line += mlineCount - 1;
            }
            else
            {
                // With a blank first row, only that single row is counted and the band restarts
                // one row lower.
                lines++;
            }

            line++;
        }

        FlushRasterFeed(commands, ref lines);
    }

    /// <summary>
    /// Encodes 24-row bands as columns in fixed 3-byte slots, after a 4-byte header holding the
    /// column count.
    /// </summary>
    public static void WriteRasterSourceBlocks(List<byte> commands, MonochromeRasterizer raster, int leftPosition, bool forcePosition, bool trim)
    {
        // Position and width are clamped to 0..1024 through PrintPortHelper.Clamp.
        leftPosition = PrintPortHelper.Clamp(leftPosition, 0, 1024);
        int width = PrintPortHelper.Clamp(raster.Width, 0, 1024);
        int AreaHeight = raster.Height;

        int lines = 0;
        int line = 0;

        while (line < AreaHeight)
        {
            byte[] imageData = CreateEscXBuffer(width);
            int imageDataindex = 4;

            int mlineCount = 24;
            int remain = (AreaHeight - line);
            if (remain < 24) mlineCount = remain;

            // Only the band's first row decides whether the band is blank; the column fill then
            // widens rightOfs to the rightmost dark column of the whole band.
            int rightOfs = FindRightmostDarkPixel(raster, line, width);
            if (rightOfs != -1)
            {
                FillEscXColumns(ref imageData, ref imageDataindex, ref rightOfs, mlineCount, width, line, raster);

                // Trimming keeps columns 0..rightOfs; because the data is column-major, only the
                // header count and the index change.
                if (trim) TrimEscXData(ref imageData, ref imageDataindex, width, rightOfs);
                FlushRasterFeed(commands, ref lines);
                AddAbsolutePosition(commands, leftPosition, forcePosition);
                AppendBytes(commands, imageData, imageDataindex);
                AddRasterFeed(commands, mlineCount);
                line += mlineCount - 1;
            }
            else
            {
                // As on the packed path, a blank first row counts one feed line and the band
                // restarts one row lower.
                lines++;
            }

            line++;
        }

        FlushRasterFeed(commands, ref lines);
    }

    /// <summary>
    /// Scans the row from right to left and returns the first dark column found, or -1 when none of
    /// the first width columns is dark.
    /// </summary>
    private static int FindRightmostDarkPixel(MonochromeRasterizer raster, int line, int width)
    {
        int rval = -1;
        for (int i = width - 1; i >= 0; i--)
        {
            if (raster.IsDarkPixel(i, line)) return i;
        }
        return rval;
    }

    /// <summary>
    /// Encodes one row per command, with the left margin written as leading zero bits in the row
    /// data and blank rows turned into feed commands whose count is given in decimal digits.
    /// </summary>
    public static void WriteRasterBitmapLines(List<byte> commands, MonochromeRasterizer raster, int leftMargin, bool trim)
    {
        leftMargin = ClampValue(leftMargin, 0, 1024);
        // Width is reduced so margin plus width stays within 1024; e.g. margin 100 and a
        // 1000-pixel image give width 924.
        int width = GetMarginLimitedWidth(raster, 1024, leftMargin);
        int AreaHeight = GetAreaHeight(raster);

        int lines = 0;
        int line = 0;

        while (line < AreaHeight)
        {
            // 3-byte header followed by (margin+width+7)/8 data bytes, with that byte count
            // little-endian in header bytes 1..2.
            byte[] imageData = CreateBitmapLineBuffer(leftMargin, width);
            int imageDataindex = 3;

            // Writes one zero byte per started group of 8 margin pixels, e.g. margin 10 writes 2
            // bytes.
            ClearMarginBytes(ref imageData, ref imageDataindex, leftMargin);

            // Returns the buffer index of the last non-zero byte, or -1 for a blank row.
            int rightOfs = FillBitmapLine(ref imageData, ref imageDataindex, width, leftMargin, line, raster);
            if (rightOfs != -1)
            {
                // Trimming ends the command right after the last non-zero byte.
                if (trim) SetBitmapLineLength(ref imageData, ref imageDataindex, rightOfs);
                FlushBitmapFeed(commands, ref lines);
                AppendBytes(commands, imageData, imageDataindex);
            }
            else
            {
                lines++;
            }

            line++;
        }

        FlushBitmapFeed(commands, ref lines);
    }

    /// <summary>
    /// 8-row blocks as on the plain block path, but with an 8-byte header, a 4-byte position
    /// command and dot-feed commands for blank rows.
    /// </summary>
    public static void WriteRasterBytesGrouped(List<byte> commands, MonochromeRasterizer raster, int leftPosition, bool forcePosition, bool trim)
    {
        leftPosition = ClampValue(leftPosition, 0, 1024);
        int width = GetLimitedWidth(raster, 1024);
        int AreaHeight = GetAreaHeight(raster);

        int lines = 0;
        int line = 0;

        while (line < AreaHeight)
        {
            // Header bytes 4..5 hold bytes per row and 6..7 the row count, so row data starts at
            // index 8.
            byte[] imageData = CreateGsV0Buffer(width);
            int imageDataindex = 8;

            int mlineCount = 8;
            int remain = (AreaHeight - line);
            if (remain < 8) mlineCount = remain;

            bool skipLine = false;
            // Same band rules as the plain block path: the band ends at the first blank row, and
            // -1 means its first row is blank.
            int length = FillGsV0Lines(ref imageData, ref imageDataindex, ref mlineCount, ref skipLine, width, line, raster);
            if (length != -1)
            {
                if (trim) TrimGsV0Data(ref imageData, ref imageDataindex, width, length, mlineCount);
                SetLineCount(ref imageData, mlineCount);
                FlushDotFeed(commands, ref lines);
                AddEscPosPosition(commands, leftPosition, forcePosition);
                AppendBytes(commands, imageData, imageDataindex);
                line += mlineCount - 1;

                if (skipLine)
                {
                    lines++;
                    line++;
                }
            }
            else
            {
                lines++;
            }

            line++;
        }

        FlushDotFeed(commands, ref lines);
    }

    /// <summary>
    /// Encodes 24-dot column bands with three bytes per column and skips whole bands that are
    /// blank.
    /// </summary>
    public static void WriteRasterRows24(List<byte> commands, MonochromeRasterizer raster, int leftPosition, bool forcePosition, bool trim)
    {
        leftPosition = ClampValue(leftPosition, 0, 1024);
        int width = GetLimitedWidth(raster, 1024);
        int AreaHeight = GetAreaHeight(raster);

        int lines = 0;
        int line = 0;

        while (line < AreaHeight)
        {
            // 5-byte header whose bytes 3..4 hold the column count in dots, not in bytes.
            byte[] imageData = CreateEscStar24Buffer(width);
            int imageDataindex = 5;

            int mlineCount = 24;
            int remain = (AreaHeight - line);
            if (remain < 24) mlineCount = remain;

            // Returns the rightmost column with any dark pixel in the band, or -1 when the whole
            // band is blank.
            int length = FillEscStar24Columns(ref imageData, ref imageDataindex, mlineCount, width, line, raster);
            if (length != -1)
            {
                if (trim) TrimEscStar24Data(ref imageData, ref imageDataindex, width, length);
                FlushSpacingFeed(commands, ref lines);
                AddEscPosPosition(commands, leftPosition, forcePosition);
                AppendBytes(commands, imageData, imageDataindex);
                // Advances the paper by the band's real height after each image band.
                AddDotFeed(commands, mlineCount);
            }
            else
            {
                // A blank band adds a full 24 to the pending feed even when it is the shorter
                // final band.
                lines += 24;
            }

            // Bands move in fixed steps; unlike the row-based paths, a band is never cut short at
            // a blank row.
            line += 24;
        }

        FlushSpacingFeed(commands, ref lines);
    }

    /// <summary>
    /// Page-mode encoding: an optional page header, then each 24-row band sent as a compressed or
    /// raw block followed by its own feed, and a closing form feed. Blank rows are sent as image
    /// data here.
    /// </summary>
    public static void WriteRasterBlockHeader(List<byte> commands, MonochromeRasterizer raster, int leftPosition, bool forcePosition, bool trim, bool omitPageMode)
    {
        leftPosition = ClampValue(leftPosition, 0, 1024);
        // Width is rounded up to a multiple of 8, e.g. 601 becomes 608, so each row is a whole
        // number of bytes.
        int width = GetAlignedWidth(raster, 1024, true);
        int AreaHeight = GetAreaHeight(raster);

        // When the page header is written it carries leftPosition and resets it to 0, so later
        // per-band position commands are skipped unless forcePosition is set.
        AddPageModeHeader(commands, width, AreaHeight, ref leftPosition, omitPageMode);

        for (int line = 0; line < AreaHeight; line += 24)
        {
            // Holds width/8 bytes for each of up to 24 rows with no header; the header is added by
            // the compression step.
            byte[] imageData = CreateBlockBuffer(width);
            int imageDataindex = 0;

            int remain = (AreaHeight - line);
            remain = remain < 24 ? remain : 24;

            // Every row is filled whatever its content.
            FillBlockLines(ref imageData, ref imageDataindex, remain, width, line, raster);

            // Replaces the buffer with a header plus a run-length body, or a header plus the raw
            // rows when the encoded form would be longer.
            CompressBlockData(ref imageData, ref imageDataindex, width, remain);

            AddEscPosPosition(commands, leftPosition, forcePosition);
            AppendBytes(commands, imageData, imageDataindex);

            AddBlockFeed(commands, remain);
        }

        // The form feed is written only when the page header was written.
        AddFormFeed(commands, omitPageMode);
    }

    /// <summary>
    /// Encodes 8-dot column bands with one byte per column; position and width are limited to 255
    /// because the column count occupies a single header byte.
    /// </summary>
    public static void WriteRasterRows8(List<byte> commands, MonochromeRasterizer raster, int leftPosition, bool forcePosition, bool trim)
    {
        leftPosition = ClampValue(leftPosition, 0, 255);
        int width = GetLimitedWidth(raster, 255);
        int AreaHeight = GetAreaHeight(raster);

        int lines = 0;

        for (int line = 0; line < AreaHeight; line += 8)
        {
            byte[] imageData = CreateEscK8Buffer(width);
            int imageDataindex = 4;

            int remain = (AreaHeight - line);
            remain = remain < 8 ? remain : 8;

            // Returns the rightmost column with any dark pixel, or -1 for a blank band.
            int length = FillEscK8Line(ref imageData, ref imageDataindex, remain, width, line, raster);
            if (length != -1)
            {
                if (trim) TrimEscK8Data(ref imageData, ref imageDataindex, width, length);

                FlushBitImageFeed(commands, ref lines);
                AddAbsolutePosition(commands, leftPosition, forcePosition);
                AppendBytes(commands, imageData, imageDataindex);

                // add '\x1b\x4a' command after each line
                AddBitImageFeed(commands, remain);
            }
            else
            {
                // A blank band adds a full 8 to the pending feed count.
                lines += 8;
            }
        }

        FlushBitImageFeed(commands, ref lines);
    }

    private static int GetAreaHeight(MonochromeRasterizer raster)
    {
        return raster.Height;
    }

    /// <summary>
    /// Returns the raster width capped at limit, e.g. width 1500 with limit 1024 gives 1024.
    /// </summary>
    private static int GetLimitedWidth(MonochromeRasterizer raster, int limit)
    {
        int width = raster.Width;
        int offset;
        if (width > limit)
        {
            offset = limit;
        }
        else
        {
            offset = width;
        }
        return offset;
    }

    /// <summary>
    /// Further reduces the capped width so that margin plus width never exceeds limit.
    /// </summary>
    private static int GetMarginLimitedWidth(MonochromeRasterizer raster, int limit, int margin)
    {
        int offset = GetLimitedWidth(raster, limit);
        if (margin + offset > limit)
        {
            offset = limit - margin;
        }
        return offset;
    }

    /// <summary>
    /// Rounds the capped width up to a multiple of 8 when align is set.
    /// </summary>
    private static int GetAlignedWidth(MonochromeRasterizer raster, int limit, bool align)
    {
        int offset = GetLimitedWidth(raster, limit);
        if (align)
        {
            offset = (offset + 7) / 8 * 8;
        }
        return offset;
    }

    private static int ClampValue(int value, int min, int max)
    {
        if (value < min) value = min;
        if (value > max)
        {
            value = max;
        }
        return value;
    }

    /// <summary>
    /// A 9-byte header followed by room for 8 rows of (width+7)/8 bytes; e.g. width 100 gives 13
    /// bytes per row and a 113-byte buffer. Bytes 4..5 hold bytes per row and bytes 6..7 the row
    /// count, initially 8.
    /// </summary>
    private static byte[] CreateEscGsSBuffer(int width)
    {
        byte[] buffer = new byte[9 + (width + 7) / 8 * 8];
        buffer[0] = CommandBytes.EscapeByte;
        buffer[1] = CommandBytes.GroupSeparatorByte;
        buffer[2] = 83;
        buffer[3] = 1;
        buffer[4] = (byte)((width + 7) / 8 % 256);
        buffer[5] = (byte)((width + 7) / 8 / 256);
        buffer[6] = 8;
        buffer[7] = 0;
        buffer[8] = 0;
        return buffer;
    }

    /// <summary>
    /// A 4-byte header followed by 24 rows of packed bytes, with bytes per row little-endian in
    /// bytes 2..3.
    /// </summary>
    private static byte[] CreateEscKBuffer(int width)
    {
        byte[] buffer = new byte[4 + (width + 7) / 8 * 24];
        buffer[0] = CommandBytes.EscapeByte;
        buffer[1] = 107;
        buffer[2] = (byte)((width + 7) / 8 % 256);
        buffer[3] = (byte)((width + 7) / 8 / 256);
        return buffer;
    }

    /// <summary>
    /// The size covers margin and image bits together, because the margin is encoded as leading
    /// zero bits.
    /// </summary>
    private static byte[] CreateBitmapLineBuffer(int margin, int width)
    {
        byte[] buffer = new byte[3 + (margin + width + 7) / 8];
        buffer[0] = 98;
        buffer[1] = (byte)((margin + width + 7) / 8 % 256);
        buffer[2] = (byte)((margin + width + 7) / 8 / 256);
        return buffer;
    }

    /// <summary>
    /// Same data layout as the 9-byte variant but with an 8-byte header; bytes 6..7 again hold the
    /// row count, so SetLineCount serves both.
    /// </summary>
    private static byte[] CreateGsV0Buffer(int width)
    {
        byte[] buffer = new byte[8 + (width + 7) / 8 * 8];
        buffer[0] = CommandBytes.GroupSeparatorByte;
        buffer[1] = 118;
        buffer[2] = 48;
        buffer[3] = 0;
        buffer[4] = (byte)((width + 7) / 8 % 256);
        buffer[5] = (byte)((width + 7) / 8 / 256);
        buffer[6] = 8;
        buffer[7] = 0;
        return buffer;
    }

    /// <summary>
    /// Three bytes per column, with the width in columns in bytes 3..4.
    /// </summary>
    private static byte[] CreateEscStar24Buffer(int width)
    {
        byte[] buffer = new byte[5 + width * 3];
        buffer[0] = CommandBytes.EscapeByte;
        buffer[1] = 42;
        buffer[2] = 33;
        buffer[3] = (byte)(width % 256);
        buffer[4] = (byte)(width / 256);
        return buffer;
    }

    /// <summary>
    /// No header; width must be a multiple of 8, which the aligned width provides.
    /// </summary>
    private static byte[] CreateBlockBuffer(int width)
    {
        return new byte[width / 8 * 24];
    }

    /// <summary>
    /// One byte per column and a single-byte column count, so width must be at most 255.
    /// </summary>
    private static byte[] CreateEscK8Buffer(int width)
    {
        byte[] buffer = new byte[4 + width];
        buffer[0] = CommandBytes.EscapeByte;
        buffer[1] = 75;
        buffer[2] = (byte)(width % 256);
        buffer[3] = 0;
        return buffer;
    }

    /// <summary>
    /// Three bytes per column, with the width in columns in bytes 2..3.
    /// </summary>
    private static byte[] CreateEscXBuffer(int width)
    {
        byte[] buffer = new byte[4 + width * 3];
        buffer[0] = CommandBytes.EscapeByte;
        buffer[1] = 88;
        buffer[2] = (byte)(width % 256);
        buffer[3] = (byte)(width / 256);
        return buffer;
    }

    /// <summary>
    /// Fills up to lineCount packed rows. At the first row with no dark pixel it moves index back
    /// over that row, lowers lineCount to the number of rows kept and stops, so a band never
    /// contains a blank row. Returns the rightmost non-zero byte position across the kept rows, or
    /// -1 if the first row was blank.
    /// </summary>
    private static int FillRasterLines(ref byte[] data, ref int index, ref int lineCount, ref bool skipLine, int width, int line, MonochromeRasterizer raster)
    {
        int rightmost = -1;
        for (int i = 0; i < lineCount; i++)
        {
            bool hasData = FillRowBytes(ref data, ref index, ref rightmost, width, line + i, raster);
            if (!hasData)
            {
                index -= (width + 7) / 8;
                lineCount = i;
                skipLine = hasData;
                break;
            }
        }
        return rightmost;
    }

    /// <summary>
    /// Packs one row into (width+7)/8 bytes at index, leftmost pixel in the high bit. rightmost is
    /// shared by ref across rows, so it ends as the maximum over the band, counted in bytes.
    /// Returns whether any byte was non-zero.
    /// </summary>
    private static bool FillRowBytes(ref byte[] data, ref int index, ref int rightmost, int width, int row, MonochromeRasterizer raster)
    {
        bool found = false;
        for (int column = 0; column < width; column += 8)
        {
            byte value = GetRowByte(row, column, raster);
            if (value != 0)
            {
                int byteIndex = column / 8;
                if (rightmost < byteIndex)
                {
                    rightmost = byteIndex;
                }
                found = true;
            }
            data[index++] = value;
        }
        return found;
    }

    private static byte GetRowByte(int row, int column, MonochromeRasterizer raster)
    {
        return GetRowBits(8, row, column, raster);
    }

    /// <summary>
    /// Builds a byte from bitCount horizontal pixels starting at column. Each step shifts left, so
    /// the first pixel lands highest; with fewer than 8 pixels the bits sit at the low end, e.g. 3
    /// pixels dark, light, dark give 00000101.
    /// </summary>
    private static byte GetRowBits(int bitCount, int row, int column, MonochromeRasterizer raster)
    {
        byte bits = 0;
        for (int i = 0; i < bitCount; i++)
        {
            bits = (byte)(bits << 1);
            if (raster.IsDarkPixel(column + i, row))
            {
                bits |= 1;
            }
        }
        return bits;
    }

    /// <summary>
    /// Writes one byte per column from bitCount vertical pixels, shifting short bands to the top of
    /// the byte, e.g. 5 rows 10110 become 10110000. rightmost tracks the last column with a dark
    /// pixel.
    /// </summary>
    private static bool FillColumnBytes(ref byte[] data, ref int index, ref int rightmost, int bitCount, int width, int line, MonochromeRasterizer raster)
    {
        bool found = false;
        for (int column = 0; column < width; column++)
        {
            byte value = GetColumnBits(bitCount, line, column, raster);
            if (bitCount < 8)
            {
                value <<= 8 - bitCount;
            }
            if (value != 0)
            {
                if (rightmost < column)
                {
                    rightmost = column;
                }
                found = true;
            }
            data[index++] = value;
        }
        return found;
    }

    /// <summary>
    /// The top pixel ends in the highest used bit, as in the row version.
    /// </summary>
    private static byte GetColumnBits(int bitCount, int line, int column, MonochromeRasterizer raster)
    {
        byte bits = 0;
        for (int i = 0; i < bitCount; i++)
        {
            bits = (byte)(bits << 1);
            if (raster.IsDarkPixel(column, line + i))
            {
                bits |= 1;
            }
        }
        return bits;
    }

    /// <summary>
    /// Packs up to 24 vertical pixels into the low 24 bits with the top row at bit 23. It walks
    /// rows bottom to top and shifts right before setting bit 23, so each row moves down once per
    /// later step; e.g. with bitCount 20 the bottom row ends at bit 4 and bits 0..3 stay zero.
    /// </summary>
    private static long GetColumnBitsLong(int bitCount, int line, int column, MonochromeRasterizer raster)
    {
        long bits = 0L;
        for (int i = bitCount - 1; i >= 0; i--)
        {
            bits >>= 1;
            if (raster.IsDarkPixel(column, line + i))
            {
                bits |= 0x800000L;
            }
        }
        return bits;
    }

    private static int FillEscGsSLines(ref byte[] data, ref int index, ref int lineCount, ref bool skipLine, int width, int line, MonochromeRasterizer raster)
    {
        return FillRasterLines(ref data, ref index, ref lineCount, ref skipLine, width, line, raster);
    }

    /// <summary>
    /// Fills all lineCount rows unless the first one is blank, in which case it stops at once and
    /// returns -1.
    /// </summary>
    private static int FillEscKLines(ref byte[] data, ref int index, int lineCount, int width, int line, MonochromeRasterizer raster)
    {
        int rightmost = -1;
        for (int i = 0; i < lineCount; i++)
        {
            bool hasData = FillRowBytes(ref data, ref index, ref rightmost, width, line + i, raster);
            if (i == 0 && !hasData)
            {
                break;
            }
        }
        return rightmost;
    }

    /// <summary>
    /// Writes a 3-byte slot per column. Rows are packed top-first into (lineCount+7)/8 bytes, and
    /// the last partial byte is shifted to the high end; e.g. lineCount 20 gives three bytes, the
    /// third holding rows 16..19 in its top 4 bits. The index step after each column keeps slots
    /// three bytes wide when fewer are filled. rightmost widens to the last column with a dark
    /// pixel.
    /// </summary>
    private static void FillEscXColumns(ref byte[] data, ref int index, ref int rightmost, int lineCount, int width, int line, MonochromeRasterizer raster)
    {
        for (int column = 0; column < width; column++)
        {
            int bytesPerColumn = (lineCount + 7) / 8;
            for (int part = 0; part < bytesPerColumn; part++)
            {
                byte value = 0;
                int bits = 8;
                if (part == bytesPerColumn - 1)
                {
                    bits = lineCount / 8 == 0 ? 8 : lineCount - (bytesPerColumn - 1) * 8;
                }
                for (int bit = 0; bit < bits; bit++)
                {
                    value <<= 1;
                    if (raster.IsDarkPixel(column, line + part * 8 + bit))
                    {
                        value |= 1;
                    }
                }
                value <<= 8 - bits;
                if (value != 0 && rightmost < column)
                {
                    rightmost = column;
                }
                data[index++] = value;
            }
            index = index + (3 - bytesPerColumn);
        }
    }

    /// <summary>
    /// Writes one row after the margin bytes. When the margin is not a multiple of 8, it steps back
    /// one byte and fills that byte's low 8 - margin%8 bits with the first pixels; e.g. margin 10
    /// puts pixels 0..5 into the low 6 bits of the second byte, then reads groups of 8 from column
    /// 6. Returns the buffer index of the last non-zero byte, or -1.
    /// </summary>
    private static int FillBitmapLine(ref byte[] data, ref int index, int width, int leftMargin, int row, MonochromeRasterizer raster)
    {
        int rightOfs = -1;
        int start = 0;
        int shift = leftMargin % 8;
        if (shift != 0)
        {
            start = 8 - shift;
            index--;
            byte first = GetRowBits(start, row, 0, raster);
            if (first != 0)
            {
                rightOfs = index;
            }
            data[index++] = first;
        }
        for (int column = start; column < width; column += 8)
        {
            byte value = GetRowByte(row, column, raster);
            if (value != 0)
            {
                rightOfs = index;
            }
            data[index++] = value;
        }
        return rightOfs;
    }

    private static int FillGsV0Lines(ref byte[] data, ref int index, ref int lineCount, ref bool skipLine, int width, int line, MonochromeRasterizer raster)
    {
        return FillRasterLines(ref data, ref index, ref lineCount, ref skipLine, width, line, raster);
    }

    /// <summary>
    /// Writes three bytes per column, most significant first, and returns the last column with any
    /// dark pixel, or -1.
    /// </summary>
    private static int FillEscStar24Columns(ref byte[] data, ref int index, int lineCount, int width, int line, MonochromeRasterizer raster)
    {
        int result = -1;
        for (int column = 0; column < width; column++)
        {
            long bits = GetColumnBitsLong(lineCount, line, column, raster);
            if (bits != 0L)
            {
                result = column;
            }
            data[index++] = (byte)(bits >> 16);
            data[index++] = (byte)(bits >> 8);
            data[index++] = (byte)bits;
        }
        return result;
    }

    /// <summary>
    /// Fills every row without stopping at blank ones.
    /// </summary>
    private static int FillBlockLines(ref byte[] data, ref int index, int lineCount, int width, int line, MonochromeRasterizer raster)
    {
        int result = -1;
        for (int i = 0; i < lineCount; i++)
        {
            FillRowBytes(ref data, ref index, ref result, width, line + i, raster);
        }
        return result;
    }

    /// <summary>
    /// A single call is enough because the band height is at most 8, so one byte per column holds
    /// it.
    /// </summary>
    private static int FillEscK8Line(ref byte[] data, ref int index, int lineCount, int width, int line, MonochromeRasterizer raster)
    {
        int result = -1;
        FillColumnBytes(ref data, ref index, ref result, lineCount, width, line, raster);
        return result;
    }

    /// <summary>
    /// The bytes-per-row field is at bytes 4..5 after a 9-byte header; every row kept in the band
    /// is compacted.
    /// </summary>
    private static void TrimEscGsSData(ref byte[] data, ref int index, int width, int length, int lineCount)
    {
        TrimRasterData(ref data, ref index, width, 4, 5, length, 9, lineCount);
    }

    /// <summary>
    /// Compresses the row data after the 9-byte header. If the encoded form is longer than index -
    /// 1, the buffer is left as it is. Otherwise the buffer becomes a 13-byte header, which copies
    /// the bytes-per-row and row-count fields from bytes 4..7 and holds the encoded length in bytes
    /// 8..9, followed by the encoded bytes; index becomes the new length.
    /// </summary>
    private static void CompressEscGsSData(ref byte[] data, ref int index, int width, int lineCount)
    {
        int dataLength = index - 9;
        var rawData = new byte[dataLength];
        Array.Copy(data, 9, rawData, 0, dataLength);

        // lastIndex is inclusive, hence dataLength - 1.
        var compressed = CompressRunLength(rawData, dataLength - 1, Emulation.StarPRNTL);

        if (compressed.Count > index - 1)
        {
            return;
        }

        var header = new byte[13];
        header[0] = CommandBytes.EscapeByte;
        header[1] = CommandBytes.GroupSeparatorByte;
        header[2] = 88;
        header[3] = 1;
        Array.Copy(data, 4, header, 4, 4);
        header[8] = (byte)(compressed.Count % 256);
        header[9] = (byte)(compressed.Count / 256);
        header[10] = 0;
        header[11] = 0;
        header[12] = 0;

        var command = new List<byte>();
        command.AddRange(header);
        command.AddRange(compressed.ToArray());

        data = command.ToArray();
        index = data.Length;
    }

    /// <summary>
    /// Always compacts 24 rows because the band was padded to 24; bytes per row are at 2..3 after a
    /// 4-byte header.
    /// </summary>
    private static void TrimEscKData(ref byte[] data, ref int index, int width, int length, int lineCount)
    {
        TrimRasterData(ref data, ref index, width, 2, 3, length, 4, 24);
    }

    /// <summary>
    /// Keeps columns 0..length and does nothing when that already covers the width. Column slots
    /// are already contiguous, so only the header and the index change.
    /// </summary>
    private static void TrimEscXData(ref byte[] data, ref int index, int width, int length)
    {
        int count = length + 1;
        if (count >= width)
        {
            return;
        }
        data[2] = (byte)(count % 256);
        data[3] = (byte)(count / 256);
        Array.Copy(data, 4, data, 4, count * 3);
        index = 4 + count * 3;
    }

    /// <summary>
    /// Ends the command after the last non-zero byte and writes the new data length, e.g. rightOfs
    /// 9 gives index 10 and a length of 7.
    /// </summary>
    private static void SetBitmapLineLength(ref byte[] data, ref int index, int rightOfs)
    {
        index = rightOfs + 1;
        data[1] = (byte)((index - 3) % 256);
        data[2] = (byte)((index - 3) / 256);
    }

    /// <summary>
    /// 8-byte header with bytes per row at 4..5.
    /// </summary>
    private static void TrimGsV0Data(ref byte[] data, ref int index, int width, int length, int lineCount)
    {
        TrimRasterData(ref data, ref index, width, 4, 5, length, 8, lineCount);
    }

    /// <summary>
    /// Keeps columns 0..length by rewriting the column count at 3..4 and shortening index;
    /// column-major data needs no moving.
    /// </summary>
    private static void TrimEscStar24Data(ref byte[] data, ref int index, int width, int length)
    {
        int count = length + 1;
        if (count >= width)
        {
            return;
        }
        data[3] = (byte)(count % 256);
        data[4] = (byte)(count / 256);
        index = 5 + count * 3;
    }

    /// <summary>
    /// Encodes the whole band with the EscPosMobile run-length rules and keeps the raw rows when
    /// the encoded form is longer. Both forms get a 5-byte header that differs only in its third
    /// byte and holds bytes per row and the row count; width/8 fits a byte because width is at most
    /// 1024.
    /// </summary>
    private static void CompressBlockData(ref byte[] data, ref int index, int width, int lineCount)
    {
        List<byte> compressed = CompressRunLength(data, index - 1, Emulation.EscPosMobile);
        bool useCompressed = true;
        if (compressed.Count > index - 1)
        {
            useCompressed = false;
        }

        byte[] header;
        byte[] body;
        if (useCompressed)
        {
            header = new byte[]
            {
                CommandBytes.EscapeByte,
                88,
                51,
                (byte)(width / 8),
                (byte)lineCount
            };
            body = compressed.ToArray();
        }
        else
        {
            header = new byte[]
            {
                CommandBytes.EscapeByte,
                88,
                52,
                (byte)(width / 8),
                (byte)lineCount
            };
            var raw = new byte[index];
            Array.Copy(data, 0, raw, 0, index);
            body = raw;
        }

        var command = new List<byte>();
        command.AddRange(header);
        command.AddRange(body);
        data = command.ToArray();
        index = data.Length;
    }

    /// <summary>
    /// Keeps columns 0..length by rewriting the single-byte count and setting index to 4 + count.
    /// </summary>
    private static void TrimEscK8Data(ref byte[] data, ref int index, int width, int length)
    {
        int count = length + 1;
        if (count >= width)
        {
            return;
        }
        data[2] = (byte)count;
        index = count + 4;
    }

    /// <summary>
    /// Run-length encoder over data[0..lastIndex]. Three or more equal bytes become a repeat run of
    /// a header plus the value; other bytes become literal runs that end before the next run of
    /// three or at the maximum length. When fewer than three bytes remain they are written as a
    /// literal. With StarPRNTL, AA AA AA AA 01 02 gives header 253 and AA, then header 1 and 01 02.
    /// </summary>
    private static List<byte> CompressRunLength(byte[] data, int lastIndex, Emulation emulation)
    {
        var encoded = new List<byte>();
        int position = 0;
        while (position < lastIndex + 1)
        {
            int remaining = lastIndex - position;
            int consumed;
            if (remaining < 2)
            {
                var run = new byte[remaining + 1];
                Array.Copy(data, position, run, 0, remaining + 1);
                AddLiteralRun(encoded, run, emulation);
                consumed = remaining + 1;
            }
            else
            {
                int repeat = CountRepeats(data, position, lastIndex, GetMaxRunLength(emulation));
                if (repeat >= 3)
                {
                    AddRepeatRun(encoded, data[position], repeat, emulation);
                    consumed = repeat;
                }
                else
                {
                    int literal = CountLiterals(data, position, lastIndex, GetMaxRunLength(emulation));
                    byte[] run = new byte[literal];
                    Array.Copy(data, position, run, 0, literal);
                    AddLiteralRun(encoded, run, emulation);
                    consumed = literal;
                }
            }
            position += consumed;
        }
        return encoded;
    }

    private static void AddRepeatRun(List<byte> list, byte value, int count, Emulation emulation)
    {
        list.Add(GetRepeatHeader(count, emulation));
        list.Add(value);
    }

    private static void AddLiteralRun(List<byte> list, byte[] values, Emulation emulation)
    {
        list.Add(GetLiteralHeader(values.Length, emulation));
        list.AddRange(values);
    }

    /// <summary>
    /// Counts equal bytes from start, at most maxLength and never past lastIndex.
    /// </summary>
    private static int CountRepeats(byte[] data, int start, int lastIndex, int maxLength)
    {
        byte value = data[start];
        int count = 1;
        for (int i = 1; i < maxLength; i++)
        {
            int index = start + i;
            if (lastIndex < index || value != data[index])
            {
                break;
            }
            count++;
        }
        return count;
    }

    /// <summary>
    /// Counts bytes up to maxLength, stopping where a run of three or more equal bytes begins so
    /// that run can be written as a repeat.
    /// </summary>
    private static int CountLiterals(byte[] data, int start, int lastIndex, int maxLength)
    {
        int count = 0;
        for (int i = start; i < lastIndex + 1; i++)
        {
            if (count >= maxLength)
            {
                break;
            }
            if (CountRepeats(data, i, lastIndex, maxLength) >= 3)
            {
                break;
            }
            count++;
        }
        return count;
    }

    /// <summary>
    /// Maximum bytes per run for each emulation; both values fit the header encodings below.
    /// </summary>
    private static int GetMaxRunLength(Emulation emulation)
    {
        switch (emulation)
        {
            case Emulation.EscPosMobile:
                return 58;
            case Emulation.StarPRNTL:
                return 128;
            default:
                return 0;
        }
    }

    /// <summary>
    /// EscPosMobile sets the top two bits and puts the count below them (count 4 gives 196);
    /// StarPRNTL stores 1 - count as a byte, so count 4 gives 253.
    /// </summary>
    private static byte GetRepeatHeader(int count, Emulation emulation)
    {
        switch (emulation)
        {
            case Emulation.EscPosMobile:
                return (byte)(192 | count);
            case Emulation.StarPRNTL:
                return (byte)(1 - count);
        }
        return 0;
    }

    /// <summary>
    /// EscPosMobile sets the top bit with the count below it (count 2 gives 130); StarPRNTL stores
    /// count - 1.
    /// </summary>
    private static byte GetLiteralHeader(int count, Emulation emulation)
    {
        switch (emulation)
        {
            case Emulation.EscPosMobile:
                return (byte)(128 | count);
            case Emulation.StarPRNTL:
                return (byte)(count - 1);
        }
        return 0;
    }

    /// <summary>
    /// Shrinks every row of a band from (width+7)/8 bytes to length+1 bytes and writes that count
    /// at lowIndex and highIndex. Rows are copied down in order, and row 0 is already in place.
    /// Example: width 64, length 2 and header 9 give 3 bytes per row, row 1 moves from offset 17 to
    /// 12, and index becomes 3*lineCount+9. Nothing changes when the kept bytes already cover the
    /// row.
    /// </summary>
    private static void TrimRasterData(ref byte[] data, ref int index, int width, int lowIndex, int highIndex, int length, int headerSize, int lineCount)
    {
        int count = length + 1;
        int bytesPerLine = (width + 7) / 8;
        if (count >= bytesPerLine)
        {
            return;
        }
        data[lowIndex] = (byte)(count % 256);
        data[highIndex] = (byte)(count / 256);
        int destination = count + headerSize;
        int source = bytesPerLine + headerSize;
        for (int k = 0; k < lineCount - 1; k++)
        {
            Array.Copy(data, source, data, destination, count);
            destination += count;
            source += bytesPerLine;
        }
        index = count * lineCount + headerSize;
    }

    /// <summary>
    /// The row count sits at bytes 6..7 in both 8-row block layouts.
    /// </summary>
    private static void SetLineCount(ref byte[] data, int lineCount)
    {
        data[6] = (byte)(lineCount % 256);
        data[7] = (byte)(lineCount / 256);
    }

    /// <summary>
    /// One zero byte per started group of eight margin pixels.
    /// </summary>
    private static void ClearMarginBytes(ref byte[] data, ref int index, int margin)
    {
        for (int i = 0; i < margin; i += 8)
        {
            data[index++] = 0;
        }
    }

    /// <summary>
    /// Copies only the used prefix, since trimmed buffers keep leftover bytes past index.
    /// </summary>
    private static void AppendBytes(List<byte> commands, byte[] data, int length)
    {
        commands.AddRange(data.Skip(0).Take(length).ToArray());
    }

    /// <summary>
    /// Splits a feed amount into commands of at most 255 each, e.g. 600 becomes 255, 255 and 90;
    /// zero writes nothing.
    /// </summary>
    private static void AppendFeedCommands(List<byte> commands, int amount, byte command)
    {
        while (amount != 0)
        {
            byte count;
            if (255 >= amount)
            {
                count = (byte)amount;
                amount = 0;
            }
            else
            {
                count = 255;
                amount -= 255;
            }
            commands.AddRange(new byte[]
            {
                CommandBytes.EscapeByte,
                command,
                count
            });
        }
    }

    /// <summary>
    /// Emits the pending count and resets it, so the same counter can collect later blank rows.
    /// </summary>
    internal static void FlushRasterFeed(List<byte> commands, ref int lines)
    {
        AppendFeedCommands(commands, lines, 73);
        lines = 0;
    }

    private static void AddRasterFeed(List<byte> commands, int lines)
    {
        AppendFeedCommands(commands, lines, 73);
    }

    /// <summary>
    /// Writes pending feeds as commands whose count is three decimal digit characters ('0' is 48),
    /// at most 100 per command; e.g. 250 gives 100, 100 and 050. Ends with lines at 0.
    /// </summary>
    internal static void FlushBitmapFeed(List<byte> commands, ref int lines)
    {
        while (lines != 0)
        {
            byte hundreds, tens, ones;
            if (100 > lines)
            {
                hundreds = (byte)(48 + lines / 100);
                lines %= 100;
                tens = (byte)(48 + lines / 10);
                lines %= 10;
                ones = (byte)(48 + lines);
                lines = 0;
            }
            else
            {
                hundreds = 49;
                tens = 48;
                ones = 48;
                lines -= 100;
            }

            commands.AddRange(new byte[] { CommandBytes.EscapeByte, 42, 114, 89, hundreds, tens, ones, 0 });
        }
    }

    /// <summary>
    /// Same splitting as the raster feed, with a different command byte.
    /// </summary>
    internal static void FlushDotFeed(List<byte> commands, ref int lines)
    {
        AppendFeedCommands(commands, lines, 74);
        lines = 0;
    }

    private static void AddDotFeed(List<byte> commands, int lines)
    {
        AppendFeedCommands(commands, lines, 74);
    }

    private static void FlushSpacingFeed(List<byte> commands, ref int lines)
    {
        AppendFeedCommands(commands, lines, 74);
        lines = 0;
    }

    internal static void FlushBitImageFeed(List<byte> commands, ref int lines)
    {
        AppendFeedCommands(commands, lines, 74);
        lines = 0;
    }

    private static void AddBitImageFeed(List<byte> commands, int lines)
    {
        AppendFeedCommands(commands, lines, 74);
    }

    /// <summary>
    /// Two-byte little-endian position, written only when non-zero or forced; e.g. 300 gives 44 and
    /// 1.
    /// </summary>
    private static void AddAbsolutePosition(List<byte> commands, int position, bool force)
    {
        if (position != 0 | force)
        {
            commands.AddRange(new byte[]
            {
                CommandBytes.EscapeByte,
                CommandBytes.GroupSeparatorByte,
                65,
                (byte)(position % 256),
                (byte)(position / 256)
            });
        }
    }

    /// <summary>
    /// Same rule as the absolute position, but as a 4-byte command.
    /// </summary>
    private static void AddEscPosPosition(List<byte> commands, int position, bool force)
    {
        if (position != 0 | force)
        {
            commands.AddRange(new byte[]
            {
                CommandBytes.EscapeByte,
                36,
                (byte)(position % 256),
                (byte)(position / 256)
            });
        }
    }

    /// <summary>
    /// Writes a page header with the left position, width and height as little-endian 16-bit
    /// values, or nothing when omitted. The left position moves into the header, and the caller's
    /// copy is reset to 0.
    /// </summary>
    private static void AddPageModeHeader(List<byte> commands, int width, int height, ref int leftPosition, bool omitPageMode)
    {
        byte[] header;
        if (omitPageMode)
        {
            header = new byte[0];
        }
        else
        {
            header = new byte[]
            {
                CommandBytes.EscapeByte,
                76,
                CommandBytes.EscapeByte,
                87,
                (byte)(leftPosition % 256),
                (byte)(leftPosition / 256),
                0,
                0,
                (byte)(width % 256),
                (byte)(width / 256),
                (byte)(height % 256),
                (byte)(height / 256)
            };
            leftPosition = 0;
        }
        commands.AddRange(header);
    }

    /// <summary>
    /// Closes the page only when a page header was written.
    /// </summary>
    private static void AddFormFeed(List<byte> commands, bool omitPageMode)
    {
        if (!omitPageMode)
        {
            commands.Add(CommandBytes.FormFeedByte);
        }
    }

    /// <summary>
    /// Feed after each page-mode band; the row count fits a byte because bands are at most 24 rows.
    /// </summary>
    private static void AddBlockFeed(List<byte> commands, int lines)
    {
        commands.AddRange(new byte[]
        {
            CommandBytes.EscapeByte,
            88,
            50,
            (byte)lines
        });
    }
}
