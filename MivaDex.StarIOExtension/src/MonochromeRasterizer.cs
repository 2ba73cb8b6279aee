/*
 * Turns a bitmap into a grid of colours for monochrome output. The constructor works on a copy: it
 * rotates it, resizes it with nearest-neighbour sampling, copies the pixels into the padded Pixels
 * grid and disposes the intermediate bitmaps. It then sets Width and Height, which DitherFS needs,
 * and can run serpentine Floyd–Steinberg error diffusion that rewrites Pixels as pure black or
 * white. IsDarkPixel then answers dark or light for each cell.
 */
using System.Drawing;
using MivaDex.StarIOExtension;

class MonochromeRasterizer
{
    #region Properties

    public Color[,] Pixels { get; private set; }

    public int Height { get; private set; }

    public int Width { get; private set; }

    #endregion

    #region Constructor

    public MonochromeRasterizer(System.Drawing.Bitmap image, bool diffusion, int width, bool scale, BitmapConverterRotation rotation)
    {
        // RotateFlip changes a bitmap in place, so it runs on this copy and leaves the caller's
        // image unchanged.
        System.Drawing.Bitmap bitmapImage = new System.Drawing.Bitmap(image);

        bitmapImage.RotateFlip(ConvertToRotateFlipType(rotation));

        if (width <= 0)
        {
            width = bitmapImage.Width;
        }

        int imageHeight = bitmapImage.Height;

        // Scaling keeps the aspect ratio: a 400×300 image at width 200 gives a rate of 0.5 and a
        // height of 150. Without scaling the height stays the same and only the width stretches.
        if (scale == true)
        {
            double scaleRate = ((double)width / bitmapImage.Width);
            imageHeight = (int)(imageHeight * scaleRate);
        }

        // Keeps a reference to the rotated copy so it can be disposed once ResizeBitmap has
        // produced the new bitmap.
        System.Drawing.Bitmap rotatedImage = bitmapImage;
        bitmapImage = ResizeBitmap(bitmapImage, width, imageHeight);
        rotatedImage.Dispose();

        this.Pixels = BitmapConvert2Array(bitmapImage);
        bitmapImage.Dispose();
        this.Height = imageHeight;
        this.Width = width;

        if (diffusion)
        {
            DitherFS();
        }
    }

    private System.Drawing.RotateFlipType ConvertToRotateFlipType(BitmapConverterRotation rotation)
    {
        System.Drawing.RotateFlipType rotateFlipType = System.Drawing.RotateFlipType.RotateNoneFlipNone;

        switch (rotation)
        {
            case BitmapConverterRotation.Normal:
                rotateFlipType = System.Drawing.RotateFlipType.RotateNoneFlipNone;
                break;
            case BitmapConverterRotation.Right90:
                rotateFlipType = System.Drawing.RotateFlipType.Rotate90FlipNone;
                break;
            case BitmapConverterRotation.Left90:
                rotateFlipType = System.Drawing.RotateFlipType.Rotate270FlipNone;
                break;
            case BitmapConverterRotation.Rotate180:
                rotateFlipType = System.Drawing.RotateFlipType.Rotate180FlipNone;
                break;
            default:
                rotateFlipType = System.Drawing.RotateFlipType.RotateNoneFlipNone;
                break;
        }

        return rotateFlipType;
    }

    public static System.Drawing.Bitmap ResizeBitmap(System.Drawing.Bitmap bitmap, int width, int height)
    {
        System.Drawing.Bitmap resizeBitmap = new System.Drawing.Bitmap(width, height);

        System.Drawing.Graphics resizeGraphics = System.Drawing.Graphics.FromImage(resizeBitmap);
        resizeGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
        resizeGraphics.DrawImage(bitmap, 0, 0, resizeBitmap.Width, resizeBitmap.Height);
        resizeGraphics.Dispose();

        return resizeBitmap;
    }

    private Color[,] BitmapConvert2Array(System.Drawing.Bitmap bitmap)
    {
        // The grid is 7 cells larger than the bitmap in each direction. The extra cells keep the
        // default Color, whose alpha is 0, so IsDarkPixel reports them as light.
        Color[,] colorArray = new Color[bitmap.Width + 7, bitmap.Height + 7];

        for (int intY = 0; intY < bitmap.Height; intY++)
        {
            for (int intX = 0; intX < bitmap.Width; intX++)
            {
                colorArray[intX, intY] = bitmap.GetPixel(intX, intY);
            }
        }

        return colorArray;
    }

    /// <summary>
    /// Has no bounds check; indexes must lie within the padded grid.
    /// </summary>
    public bool IsDarkPixel(int intX, int intY)
    {
        Color col = this.Pixels[intX, intY];

        if (col.A == 0)
            return false;

        // Averages the channels with integer division, so (100,100,100) gives 100, which is below
        // 127 and counts as dark. Fully transparent pixels are never dark.
        int I = ((col.R + col.G + col.B) / 3);

        if (I < 127)
            return true;

        return false;
    }

    private void DitherFS()
    {
        // Holds, for each pixel, its darkness (255 minus gray) plus the error pushed onto it from
        // pixels already processed. Even rows run left to right and odd rows right to left.
        int[,] workArray = new int[Width, Height];

        for (int intY = 0; intY < Height; intY++)
        {
            if (intY % 2 == 0)
            {
                workArray = DitherFS_L2R(workArray, intY);
            }
            else
            {
                workArray = DitherFS_R2L(workArray, intY);
            }
        }
    }

    private int[,] DitherFS_L2R(int[,] workArray, int intY)
    {
        for (int intX = 0; intX < Width; intX++)
        {
            // A pixel turns black once its accumulated darkness reaches 255, and 255 is then
            // subtracted. For gray 100 the darkness is 155, so the pixel stays white. The work
            // value is then 9, and its neighbours get 63 to the right, 27 below-left, 45 below and
            // 9 below-right. Integer division by 16 drops the remainder.
            workArray[intX, intY] = workArray[intX, intY] + (255 - GetGray(intX, intY));
            int val = workArray[intX, intY];
            int bor = 255;

            if (val >= bor)
            {
                workArray[intX, intY] -= 255;
                Pixels[intX, intY] = Color.Black;
            }
            else
            {
                Pixels[intX, intY] = Color.White;
            }

            int work = workArray[intX, intY] / 16;

            if (intX < Width - 1)
            {
                workArray[intX + 1, intY] = workArray[intX + 1, intY] + work * 7;
            }

            if (intY < this.Height - 1)
            {
                if (intX > 0)
                {
                    workArray[intX - 1, intY + 1] = workArray[intX - 1, intY + 1] + work * 3;
                }

                workArray[intX, intY + 1] = workArray[intX, intY + 1] + work * 5;

                if (intX < this.Width - 1)
                {
                    workArray[intX + 1, intY + 1] = workArray[intX + 1, intY + 1] + work;
                }
            }
        }

        return workArray;
    }

    private int[,] DitherFS_R2L(int[,] workArray, int intY)
    {
        for (int intX = Width - 1; intX >= 0; intX--)
        {
            // Mirror of the left-to-right pass: the weight of 7 goes to the left neighbour, and
            // the diagonal weights swap sides.
            workArray[intX, intY] = workArray[intX, intY] + (255 - GetGray(intX, intY));
            int val = workArray[intX, intY];
            int bor = 255;

            if (val >= bor)
            {
                workArray[intX, intY] -= 255;
                Pixels[intX, intY] = Color.Black;
            }
            else
            {
                Pixels[intX, intY] = Color.White;
            }

            int work = workArray[intX, intY] / 16;

            if (intX > 0)
            {
                workArray[intX - 1, intY] = workArray[intX - 1, intY] + work * 7;
            }

            if (intY < this.Height - 1)
            {
                if (intX < Width - 1)
                {
                    workArray[intX + 1, intY + 1] = workArray[intX + 1, intY + 1] + work * 3;
                }

                workArray[intX, intY + 1] = workArray[intX, intY + 1] + work * 5;

                if (intX > 0)
                {
                    workArray[intX - 1, intY + 1] = workArray[intX - 1, intY + 1] + work;
                }
            }
        }

        return workArray;
    }

    /// <summary>
    /// Each pixel is read here before it is overwritten with black or white, so the original colour
    /// feeds its darkness.
    /// </summary>
    private int GetGray(int intX, int intY)
    {
        Color col = this.Pixels[intX, intY];

        if (col.A == 0)
        {
            return 255;
        }

        // Multiplies the channel average by 1.5 and caps it at 255, which lightens the image: an
        // average of 200 becomes 255, so it adds no darkness. Transparent pixels also count as
        // 255.
        float scale = 1.5f;

        int Gray = (int)((float)((col.R + col.G + col.B) / 3.0) * scale);

        if (Gray > 255)
            Gray = 255;

        return Gray;
    }

    #endregion
}
