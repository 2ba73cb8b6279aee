/*
 * Turns a bitmap into a one-bit, error-diffused image and writes it out as printer byte streams in
 * three layouts. The constructor clamps the size and redraws the source onto a working bitmap. It
 * then converts each pixel to gray and dithers the result in place, so monochromeImageArray ends
 * up holding only 0 or 255 per pixel, in row-major order. The three Build methods only read that
 * array, so they can be called any number of times and in any order on one instance. Each packs
 * eight pixels per byte, most significant bit first, and a set bit means a dark pixel.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

internal class BitmapRasterizer
{
    /// <summary>
    /// Working width in pixels, clamped to at most 1024; it is also the row stride of
    /// monochromeImageArray.
    /// </summary>
    private int width;
    /// <summary>
    /// Working height, clamped to the range 0 to 2400.
    /// </summary>
    private int height;
    /// <summary>
    /// One byte per pixel at index row * width + column. After the constructor each entry is 255
    /// (white) or 0 (dark).
    /// </summary>
    private byte[] monochromeImageArray;

    public BitmapRasterizer(Bitmap bitmap)
    {
        width = bitmap.Width;
        height = bitmap.Height;

        // A wider source is not cropped, because DrawImage below scales the whole image to the
        // clamped size. For example, a 2048x100 bitmap becomes 1024x100, squashed horizontally; a
        // taller one is squashed vertically in the same way.
        if (width > 1024)
        {
            width = 1024;
        }

        if (height < 0)
        {
            height = 0;
        }
        if (height > 2400)
        {
            height = 2400;
        }

        // Both the working bitmap and its Graphics are disposed when this block ends; only the
        // byte array outlives it.
        using (Bitmap tempBitmap = new Bitmap(width, height))
        using (Graphics g = Graphics.FromImage(tempBitmap))
        {
            g.InterpolationMode = InterpolationMode.Default;
            // Draws the whole source scaled into the clamped width and height.
            g.DrawImage(bitmap, 0, 0, this.width, this.height);
            this.monochromeImageArray = new byte[this.height * this.width];

            int imageArrayPtr = 0;
            int imageMonoArrayPtr = 0;
            for (int imageBitmapRow = 0; imageBitmapRow < this.height; imageBitmapRow++)
            {
                for (int imageBitmapColumn = 0; imageBitmapColumn < this.width; imageBitmapColumn++)
                {
                    byte imageBitmapBlue = tempBitmap.GetPixel(imageBitmapColumn, imageBitmapRow).B;
                    byte imageBitmapGreen = tempBitmap.GetPixel(imageBitmapColumn, imageBitmapRow).G;
                    byte imageBitmapRed = tempBitmap.GetPixel(imageBitmapColumn, imageBitmapRow).R;
                    // Weighted luminance of 30/59/11 percent with integer division. For example,
                    // R=200, G=100, B=50 gives (6000 + 5900 + 550) / 100 = 124.
                    int imageBitmapGray = (imageBitmapRed * 30 + imageBitmapGreen * 59 + imageBitmapBlue * 11) / 100;
                    if (imageBitmapGray > 255)
                    {
                        imageBitmapGray = 255;
                    }
                    if (imageBitmapGray < 0)
                    {
                        imageBitmapGray = 0;
                    }
                    monochromeImageArray[imageMonoArrayPtr] = (byte)imageBitmapGray;
                    imageMonoArrayPtr++;
                }
            }
            // Accumulated error per pixel, kept in darkness units (255 minus gray) and starting at
            // zero.
            int[] darkness = Enumerable.Repeat(0, this.height * this.width).ToArray();
            // Both cursors advance together in the loop below, so they always index the same pixel
            // in the two arrays.
            imageArrayPtr = 0;
            imageMonoArrayPtr = 0;

            for (int imageBitmapRow = 0; imageBitmapRow < this.height; imageBitmapRow++)
            {
                int imageBitmapColumn = 0;
                while (imageBitmapColumn < this.width)
                {
                    // Adds this pixel's own darkness to whatever error its already-visited
                    // neighbours pushed into this cell.
                    darkness[imageMonoArrayPtr] += 255 - monochromeImageArray[imageArrayPtr];

                    // Threshold step: accumulated darkness up to 127 becomes white (255). Anything
                    // above becomes dark (0) and has 255 subtracted, which leaves a residual that
                    // can be negative. For example, gray 100 gives darkness 155, so the pixel
                    // turns dark with a residual of -100.
                    if (darkness[imageMonoArrayPtr] <= 127)
                    {
                        monochromeImageArray[imageArrayPtr] = 255;
                    }
                    else
                    {
                        darkness[imageMonoArrayPtr] -= 255;
                        monochromeImageArray[imageArrayPtr] = 0;
                    }

                    // Spreads the residual with Floyd–Steinberg weights: 7/16 to the right, 5/16
                    // below, 3/16 below-left and 1/16 below-right. C# division truncates toward
                    // zero, so a residual of -100 sends -43, -31, -18 and -6, and the shares need
                    // not add up to the residual. The column guard stops the last pixel of a row
                    // from leaking onto the first pixel of the next row.
                    if (imageBitmapColumn < (this.width - 1))
                    {
                        darkness[imageMonoArrayPtr + 1] += ((darkness[imageMonoArrayPtr] * 7) / 16);
                    }
                    // Only rows above the last push error downward, which keeps every index within
                    // the array.
                    if (imageBitmapRow < (this.height - 1))
                    {
                        darkness[imageMonoArrayPtr + this.width] += ((darkness[imageMonoArrayPtr] * 5) / 16);
                        if (imageBitmapColumn > 0)
                        {
                            darkness[imageMonoArrayPtr + this.width - 1] += ((darkness[imageMonoArrayPtr] * 3) / 16);
                        }
                        if (imageBitmapColumn < (this.width - 1))
                        {
                            darkness[imageMonoArrayPtr + this.width + 1] += ((darkness[imageMonoArrayPtr] * 1) / 16);
                        }
                    }

                    imageArrayPtr++;
                    imageMonoArrayPtr++;

                    imageBitmapColumn++;
                }
            }
        }
    }

    /// <summary>
    /// Emits the image in bands of at most 24 rows. Each band has a four-byte header (two command
    /// bytes, then width8 low byte and high byte), the packed rows, zero padding up to 24 rows and
    /// a three-byte trailer. A fixed four-byte tail ends the stream; with zero height only that
    /// tail is returned.
    /// </summary>
    public byte[] BuildRasterCommandsA()
    {
        List<byte> dataArray = new List<byte>();

        // Bytes per row, rounded up: a width of 100 leaves a remainder of 4, so width8 is 12 + 1 =
        // 13.
        int width8 = 0;
        int imageWidthRemainder = this.width % 8;
        if (imageWidthRemainder == 0)
        {
            width8 = (this.width / 8);
        }
        else
        {
            width8 = (this.width / 8) + 1;
        }

        int imageHeight = this.height;
        // The cursor runs on across bands without resetting, because rows sit back to back in the
        // array.
        int imagePtr = 0;
        while (imageHeight > 0)
        {
            int dataCopyHeight = imageHeight;

            // The last band can be short: a height of 50 gives bands of 24, 24 and 2 rows.
            if (dataCopyHeight > 24)
            {
                dataCopyHeight = 24;
            }

            dataArray.Add((byte)0x1b);
            dataArray.Add((byte)0x6b);
            dataArray.Add((byte)(width8 % 256));
            dataArray.Add((byte)(width8 / 256));

            for (int y = 0; y < dataCopyHeight; y++)
            {
                for (int x = 0; x < this.width; x += 8)
                {
                    byte pixel = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        pixel = (byte)(pixel << 1);
                        // Only real pixels consume array entries. Bits past the width are still
                        // shifted in as zeros, so at width 100 the thirteenth byte holds 4 pixels
                        // in its top bits and 4 zero bits.
                        if (bit < (this.width - x))
                        {
                            // The dithered 0 is at most 127 and sets the bit, so a 1 bit marks a
                            // dark pixel.
                            if (this.monochromeImageArray[imagePtr] <= 127)
                            {
                                pixel |= 1;
                            }
                            imagePtr++;
                        }
                    }
                    dataArray.Add(pixel);
                }
            }

            // Pads a short band with blank rows so every band carries 24 rows of bytes; a 2-row
            // band gets 22 * width8 zero bytes.
            if (dataCopyHeight != 24)
            {
                dataArray.AddRange(Enumerable.Repeat((byte)0, width8 * (24 - dataCopyHeight)).ToArray());
            }

            dataArray.Add((byte)0x1b);
            dataArray.Add((byte)0x49);
            dataArray.Add((byte)0x18);

            imageHeight -= dataCopyHeight;
        }
        dataArray.Add((byte)0x0a);
        dataArray.Add((byte)0x1b);
        dataArray.Add((byte)0x64);
        dataArray.Add((byte)0x33);

        return dataArray.ToArray();
    }

    /// <summary>
    /// Packs the image exactly as BuildRasterCommandsA does, in 24-row bands with the same zero
    /// padding. The difference is the header: each band has an eight-byte header with width8 low
    /// byte and high byte, then the pair 24, 0. That pair is written even for a short band, since
    /// padding fills it to 24 rows. There is no per-band trailer, and a different five-byte tail
    /// ends the stream.
    /// </summary>
    public byte[] BuildRasterCommandsB()
    {
        List<byte> dataArray = new List<byte>();

        int width8 = 0;
        int imageWidthRemainder = this.width % 8;
        if (imageWidthRemainder == 0)
        {
            width8 = (this.width / 8);
        }
        else
        {
            width8 = (this.width / 8) + 1;
        }

        int imageHeight = this.height;
        int imagePtr = 0;
        while (imageHeight > 0)
        {
            int dataCopyHeight = imageHeight;

            if (dataCopyHeight > 24)
            {
                dataCopyHeight = 24;
            }

            dataArray.Add((byte)0x1d);
            dataArray.Add((byte)0x76);
            dataArray.Add((byte)0x30);
            dataArray.Add((byte)0x30);
            dataArray.Add((byte)(width8 % 256));
            dataArray.Add((byte)(width8 / 256));
            dataArray.Add((byte)24);
            dataArray.Add((byte)0);

            for (int y = 0; y < dataCopyHeight; y++)
            {
                for (int x = 0; x < this.width; x += 8)
                {
                    byte pixel = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        pixel = (byte)(pixel << 1);
                        if (bit < (this.width - x))
                        {
                            if (this.monochromeImageArray[imagePtr] <= 127)
                            {
                                pixel |= 1;
                            }
                            imagePtr++;
                        }
                    }
                    dataArray.Add(pixel);
                }
            }

            if (dataCopyHeight != 24)
            {
                dataArray.AddRange(Enumerable.Repeat((byte)0, width8 * (24 - dataCopyHeight)).ToArray());
            }

            imageHeight -= dataCopyHeight;
        }
        // This tail follows the last band; with zero height it is the whole output.
        dataArray.Add((byte)0x0a);
        dataArray.Add((byte)0x1d);
        dataArray.Add((byte)0x56);
        dataArray.Add((byte)66);
        dataArray.Add((byte)0);

        return dataArray.ToArray();
    }

    /// <summary>
    /// Emits one line record per image row instead of bands. The stream starts with a fixed 16-byte
    /// preamble. Each row then gets a 0x62 byte, width8 low byte and high byte, and width8 packed
    /// bytes. A fixed postamble ends the stream. With doubleHigh every row record is written twice,
    /// doubling the number of records.
    /// </summary>
    public byte[] BuildRasterPrintCommands(bool doubleHigh)
    {
        List<byte> dataArray = new List<byte>();

        int width8 = 0;
        int imageWidthRemainder = this.width % 8;
        if (imageWidthRemainder == 0)
        {
            width8 = (this.width / 8);
        }
        else
        {
            width8 = (this.width / 8) + 1;
        }

        int imageHeight = this.height;
        int imageArrayPtr = 0;
        // This second cursor advances exactly as imageArrayPtr does, so the repeated record reads
        // the same row again rather than the next one.
        int doubleHighImageArrayPtr = 0;

        dataArray.Add((byte)0x1b);
        dataArray.Add((byte)0x2a);
        dataArray.Add((byte)0x72);
        dataArray.Add((byte)0x41);

        dataArray.Add((byte)0x1b);
        dataArray.Add((byte)0x2a);
        dataArray.Add((byte)0x72);
        dataArray.Add((byte)0x50);
        dataArray.Add((byte)0x30);
        dataArray.Add((byte)0x00);

        dataArray.Add((byte)0x1b);
        dataArray.Add((byte)0x2a);
        dataArray.Add((byte)0x72);
        dataArray.Add((byte)0x45);
        dataArray.Add((byte)0x31);
        dataArray.Add((byte)0x00);

        while (imageHeight > 0)
        {
            dataArray.Add((byte)0x62);
            dataArray.Add((byte)(width8 % 256));
            dataArray.Add((byte)(width8 / 256));

            for (int x = 0; x < this.width; x += 8)
            {
                byte pixel = 0;
                for (int bit = 0; bit < 8; bit++)
                {
                    pixel = (byte)(pixel << 1);
                    if (bit < (this.width - x))
                    {
                        if (this.monochromeImageArray[imageArrayPtr] <= 127)
                        {
                            pixel |= 1;
                        }

                        imageArrayPtr++;
                    }
                }
                dataArray.Add(pixel);
            }

            // The repeat is packed bit for bit like the record above it, so the two records carry
            // identical bytes.
            if (doubleHigh)
            {
                dataArray.Add((byte)0x62);
                dataArray.Add((byte)(width8 % 256));
                dataArray.Add((byte)(width8 / 256));

                for (int x = 0; x < this.width; x += 8)
                {
                    byte pixel = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        pixel = (byte)(pixel << 1);
                        if (bit < (this.width - x))
                        {
                            if (this.monochromeImageArray[doubleHighImageArrayPtr] <= 127)
                            {
                                pixel |= 1;
                            }

                            doubleHighImageArrayPtr++;
                        }
                    }
                    dataArray.Add(pixel);
                }
            }

            // One row per iteration, so unlike the band methods no padding is ever needed.
            imageHeight -= 1;
        }

        dataArray.Add((byte)0x1b);
        dataArray.Add((byte)0x2a);
        dataArray.Add((byte)0x72);
        dataArray.Add((byte)0x65);
        dataArray.Add((byte)0x31);
        dataArray.Add((byte)0x33);
        dataArray.Add((byte)0x00);

        dataArray.Add((byte)0x1b);
        dataArray.Add((byte)0x0c);
        dataArray.Add((byte)0x19);

        dataArray.Add((byte)0x1b);
        dataArray.Add((byte)0x2a);
        dataArray.Add((byte)0x72);
        dataArray.Add((byte)0x46);
        dataArray.Add((byte)0x31);
        dataArray.Add((byte)0x33);
        dataArray.Add((byte)0x00);

        dataArray.Add((byte)0x1b);
        dataArray.Add((byte)0x0c);
        dataArray.Add((byte)0x00);

        dataArray.Add((byte)0x1b);
        dataArray.Add((byte)0x2a);
        dataArray.Add((byte)0x72);
        dataArray.Add((byte)0x42);

        return dataArray.ToArray();
    }
}
