/*
 * Builds QR and PDF417 barcode bitmaps from a fixed-layout parameter block passed by pointer to
 * the GenerateBarcode entry points. Each public Create method follows the same path. An initialize
 * call yields a default block, whose read-back creates the struct's fixed arrays. The caller's
 * options and data are written into it, and a generate call fills in the dimensions and module
 * bits, which are drawn into a bitmap and scaled up. Struct layouts and SizeConst values decide
 * the marshaled size, so they must match what the entry points read and write. When generation
 * returns zero, the Create methods return null.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

internal static class BarcodeGenerator
{
    private static class QrConstants
    {
        private const int QrMaxVersion = 40;
        /// <summary>
        /// 177 is the side length in modules of the largest QR symbol.
        /// </summary>
        public const int QrMaxModuleCount = 177;
        public const int QrMaxCodewords = 7089;
        public const int QrMaxBlockCount = 256;

        public enum QrModel : int
        {
            Model1 = 0,
            Model2 = 1
        }

        public enum QrErrorLevel : int
        {
            Low = 0,
            Medium = 1,
            Quartile = 2,
            High = 3
        };

        public enum QrMaskKind : int
        {
            Mask0 = 0,
            Mask1 = 1,
            Mask2 = 2,
            Mask3 = 3
        };
    };

    private struct QrBlockInfo
    {
        public ushort Id;
        public IntPtr Pointer;
        public byte IsLocked;
    }

    /// <summary>
    /// Field order here is the marshaled layout. ModuleRows holds 177 rows of 23 bytes (4071 = 177
    /// * 23), and each row's 184 bits cover up to 177 modules.
    /// </summary>
    private struct QrCodeData
    {
        public ushort ModuleCount;
        public ushort Capacity;
        public ushort DataLength;
        public byte Padding;
        public byte Model;
        public byte Scale;
        public byte Level;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4071)]
        public byte[] FormatBuffer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4071)]
        public byte[] ModuleRows;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = QrConstants.QrMaxCodewords)]
        public byte[] DataBuffer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = QrConstants.QrMaxBlockCount)]
        public QrBlockInfo[] BlockTable;
    }

    private static class Pdf417Constants
    {
        public const int Pdf417MaxWidth = 640;
        public const int Pdf417MinWidth = 592;
        public const int Pdf417TableSize = 928;
        public const int Pdf417BufferSize = 1024;

        public enum Pdf417Toggle : int
        {
            Disabled = 0,
            Enabled = 1
        }

        public enum Pdf417Truncation : int
        {
            Normal = 0,
            Truncated = 1
        };
    };

    /// <summary>
    /// Field order here is the marshaled layout. ModuleBits is read in rows of 74 bytes, so its
    /// 47360 bytes hold 640 rows of 592 bits each.
    /// </summary>
    private struct Pdf417CodeData
    {
        public Pdf417Codewords Codewords;
        public Pdf417Header Header;
        public ushort Height;
        public ushort Width;
        public ushort DataLength;
        public ushort SecurityLevel;
        public ushort Reserved1;
        public ushort Reserved2;
        public ushort Reserved3;
        public ushort InputWidth;
        public ushort Reserved4;
        public ushort InputHeight;
        public ushort Reserved5;
        public ushort Rows;
        public byte Flags;
        public byte Reserved6;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 47360)]
        public byte[] ModuleBits;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Pdf417Constants.Pdf417BufferSize)]
        public byte[] DataBuffer;
        public byte Columns;
        /// <summary>
        /// A Boolean marshals as a four-byte value by default, which counts toward Marshal.SizeOf.
        /// </summary>
        public Boolean Reserved7;

        public struct Pdf417Codewords
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Pdf417Constants.Pdf417TableSize)]
            public ushort[] Values;
            public ushort RowCount;
            public ushort ColumnCount;
        }

        public struct Pdf417Header
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 78)]
            public byte[] Cells;
        }
    }

    // GenerateBarcode.dll is the maker's native library; here its managed stand-in
    // (stubs/GenerateBarcode) does the work on the same blocks.
    private static void InitializeQrCode(IntPtr param)
    {
        GenerateBarcode.EntryPoints.InitializeQrCode(param);
    }

    private static UInt32 GenerateQrCode(IntPtr param)
    {
        return GenerateBarcode.EntryPoints.GenerateQrCode(param);
    }

    private static void InitializePdf417(IntPtr param)
    {
        GenerateBarcode.EntryPoints.InitializePdf417(param);
    }

    private static UInt32 GeneratePdf417(IntPtr param)
    {
        return GenerateBarcode.EntryPoints.GeneratePdf417(param);
    }

    /// <summary>
    /// Returns a bitmap with cell pixels per module on each side, or null when generation fails.
    /// The data must fit DataBuffer's 7089 bytes, or CopyTo throws. The cell value is stored as a
    /// byte, so 256 wraps to 0.
    /// </summary>
    public static Bitmap CreateQrCodeBitmap(byte[] data, 
                                            MivaDex.StarIOExtension.QrCodeModel model, 
                                            MivaDex.StarIOExtension.QrCodeLevel level, int cell)
    {
        return getQrCodeImage(generate(data, model, level, cell));
    }

    /// <summary>
    /// Returns the scaled PDF417 bitmap, or null when generation fails. The data must fit
    /// DataBuffer's 1024 bytes, or CopyTo throws.
    /// </summary>
    public static Bitmap CreatePdf417Bitmap(byte[] data, 
                                            int xSize, int ySize, 
                                            MivaDex.StarIOExtension.Pdf417Level level, 
                                            int rows, int columns)
    {
        return getPdf417Image(generatePdf417(data, xSize, ySize, level, rows, columns));
    }

    private static QrCodeData generate(byte[] data, 
                                       MivaDex.StarIOExtension.QrCodeModel model, 
                                       MivaDex.StarIOExtension.QrCodeLevel level, int cell)
    {
        // A new struct has null arrays. InitializeQrCodeData replaces it with one read back from
        // memory, which creates arrays of their SizeConst length, so it must run before the CopyTo
        // below.
        QrCodeData param = new QrCodeData();

        InitializeQrCodeData(ref param);

        // Values the converters do not recognise fall back to Model1 and Low.
        param.Model = (byte) getConvertType(model);
        param.Level = (byte) convertLevel(level);
        param.Scale = (byte)cell;

        data.CopyTo(param.DataBuffer, 0);
        param.Capacity = QrConstants.QrMaxBlockCount;
        param.DataLength = (ushort)data.Length;

        return param;
    }

    private static Bitmap getQrCodeImage(QrCodeData param)
    {
        // The ref call overwrites this local copy with the generator's output only on success.
        Boolean isCreateImage = TryGenerateQrCode(ref param);   
        if (isCreateImage)      
        {
            Bitmap bitmap = new Bitmap(param.ModuleCount, param.ModuleCount);
            for (int y = 0; y < param.ModuleCount; y++)              
            {
                // Row stride is 23 bytes, since y * 184 / 8 equals y * 23; row 2 starts at byte
                // 46.
                int offset = y * 184 / 8;
                for (int x = 0; x < param.ModuleCount; x++)         
                {
                    // Module x is bit 7 - x % 8 of byte x / 8 in its row. For example, x = 10
                    // reads byte 1 with mask 0x20.
                    int pixel = param.ModuleRows[offset + x / 8] & (0x80 >> (x % 8));

                    // Only set modules are painted; every other pixel keeps the new bitmap's
                    // initial transparent value.
                    if (pixel != 0)
                    {
                        bitmap.SetPixel(x, y, Color.Black);
                    }
                }    
            }

            // For example, 21 modules with a scale of 4 give an 84-pixel square.
            int size = param.ModuleCount * param.Scale;
            Bitmap resizeImage = new Bitmap(size, size);
            Graphics g = Graphics.FromImage(resizeImage);

            try
            {
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                // Nearest-neighbour sampling copies each module as a solid block instead of
                // blending its edges.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

                g.DrawImage(bitmap, 0, 0, size, size);
            }
            finally
            {
                if (g != null)
                {
                    ((IDisposable)g).Dispose();
                }
                bitmap.Dispose();
            }

            return resizeImage;
        }

        return null;
    }

    private static Pdf417CodeData generatePdf417(byte[] data, int xSize, int ySize,
                                                 MivaDex.StarIOExtension.Pdf417Level level, 
                                                 int rows, int columns)
    {
        // The lookup is rebuilt on every call; a level outside ECC0 to ECC8 makes the indexer
        // throw KeyNotFoundException.
        var pdf417LevelMap = new System.Collections.Generic.Dictionary<MivaDex.StarIOExtension.Pdf417Level, byte>();
        pdf417LevelMap.Add(MivaDex.StarIOExtension.Pdf417Level.ECC0, 0);
        pdf417LevelMap.Add(MivaDex.StarIOExtension.Pdf417Level.ECC1, 1);
        pdf417LevelMap.Add(MivaDex.StarIOExtension.Pdf417Level.ECC2, 2);
        pdf417LevelMap.Add(MivaDex.StarIOExtension.Pdf417Level.ECC3, 3);
        pdf417LevelMap.Add(MivaDex.StarIOExtension.Pdf417Level.ECC4, 4);
        pdf417LevelMap.Add(MivaDex.StarIOExtension.Pdf417Level.ECC5, 5);
        pdf417LevelMap.Add(MivaDex.StarIOExtension.Pdf417Level.ECC6, 6);
        pdf417LevelMap.Add(MivaDex.StarIOExtension.Pdf417Level.ECC7, 7);
        pdf417LevelMap.Add(MivaDex.StarIOExtension.Pdf417Level.ECC8, 8);

        var param = new Pdf417CodeData();

        InitializePdf417Data(ref param);

        param.Flags = 0;
        // xSize and ySize are stored as ushort, so larger values are truncated.
        param.InputWidth = (ushort)xSize;
        param.InputHeight = (ushort)ySize;
        param.SecurityLevel = pdf417LevelMap[level];
        param.Columns = (byte)rows;
        param.Rows = (byte)columns;

        data.CopyTo(param.DataBuffer, 0);
        param.DataLength = (ushort)data.Length;

        return param;
    }

    private static Bitmap getPdf417Image(Pdf417CodeData param)
    {
        var isCreateImage = TryGeneratePdf417(ref param);         
        if (isCreateImage)     
        {
            Bitmap bitmap = new Bitmap(param.Width, param.Height);
            for (int y = 0; y < param.Height; y++)              
            {
                // Row stride is a fixed 74 bytes whatever Width is; row 3 starts at byte 222.
                int offset = y * 74;
                for (int x = 0; x < param.Width; x++)         
                {
                    int pixel = param.ModuleBits[offset + x / 8] & (0x80 >> (x % 8));

                    if (pixel != 0)
                    {
                        bitmap.SetPixel(x, y, Color.Black);
                    }
                }    
            }

            // Both axes are scaled by the same Columns value read from the generated block, so the
            // image keeps the generator's aspect ratio.
            int widthSize = param.Width * param.Columns;
            int heightSize = param.Height * param.Columns;

            Bitmap resizeImage = new Bitmap(widthSize, heightSize);
            Graphics g = Graphics.FromImage(resizeImage);

            try
            {
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

                g.DrawImage(bitmap, 0, 0, widthSize, heightSize);
            }
            finally
            {
                if (g != null)
                {
                    ((IDisposable)g).Dispose();
                }
                bitmap.Dispose();
            }

            return resizeImage;
        }

        return null;
    }

    /// <summary>
    /// Any model other than No1 or No2 falls back to Model1.
    /// </summary>
    private static QrConstants.QrModel getConvertType(MivaDex.StarIOExtension.QrCodeModel model)
    {
        switch (model)
        {
            case MivaDex.StarIOExtension.QrCodeModel.No1:
                return QrConstants.QrModel.Model1;

            case MivaDex.StarIOExtension.QrCodeModel.No2:
                return QrConstants.QrModel.Model2;
        }
        return QrConstants.QrModel.Model1;
    }

    /// <summary>
    /// Maps L, M, Q and H to 0 through 3; anything else falls back to Low.
    /// </summary>
    private static QrConstants.QrErrorLevel convertLevel(MivaDex.StarIOExtension.QrCodeLevel level)
    {
        switch (level)
        {
            case MivaDex.StarIOExtension.QrCodeLevel.L:
                return QrConstants.QrErrorLevel.Low;

            case MivaDex.StarIOExtension.QrCodeLevel.M:
                return QrConstants.QrErrorLevel.Medium;

            case MivaDex.StarIOExtension.QrCodeLevel.Q:
                return QrConstants.QrErrorLevel.Quartile;

            case MivaDex.StarIOExtension.QrCodeLevel.H:
                return QrConstants.QrErrorLevel.High;
        }
        return QrConstants.QrErrorLevel.Low;
    }

    /// <summary>
    /// Nothing is copied into the block first, so the struct is rebuilt from whatever the block
    /// holds after InitializeQrCode. Marshal.SizeOf measures the marshaled layout, not the managed
    /// struct.
    /// </summary>
    private static void InitializeQrCodeData(ref QrCodeData param)
    {
        IntPtr pointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(param));

        InitializeQrCode(pointer);
        param = (QrCodeData)Marshal.PtrToStructure(pointer, param.GetType());

        // Freeing is possible here because PtrToStructure has already copied everything into new
        // managed arrays.
        Marshal.FreeCoTaskMem(pointer);
    }

    /// <summary>
    /// Copies param into the block, generates, and copies the result back only on a non-zero
    /// return. On zero, param keeps its input values and false is returned.
    /// </summary>
    private static bool TryGenerateQrCode(ref QrCodeData param)
    {
        bool result = false;
        IntPtr pointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(param));

        Marshal.StructureToPtr(param, pointer, true);
        if (GenerateQrCode(pointer) != 0)
        {
            param = (QrCodeData)Marshal.PtrToStructure(pointer, param.GetType());
            result = true;
        }

        Marshal.FreeCoTaskMem(pointer);
        return result;
    }

    /// <summary>
    /// Same read-back pattern as InitializeQrCodeData, applied to the PDF417 block.
    /// </summary>
    private static void InitializePdf417Data(ref Pdf417CodeData param)
    {
        IntPtr pointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(param));

        InitializePdf417(pointer);
        param = (Pdf417CodeData)Marshal.PtrToStructure(pointer, param.GetType());

        Marshal.FreeCoTaskMem(pointer);
    }

    /// <summary>
    /// Same copy-in, generate, copy-back-on-success pattern as TryGenerateQrCode.
    /// </summary>
    private static bool TryGeneratePdf417(ref Pdf417CodeData param)
    {
        bool result = false;
        IntPtr pointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(param));

        Marshal.StructureToPtr(param, pointer, true);
        if (GeneratePdf417(pointer) != 0)
        {
            param = (Pdf417CodeData)Marshal.PtrToStructure(pointer, param.GetType());
            result = true;
        }

        Marshal.FreeCoTaskMem(pointer);
        return result;
    }
}
