// Stand-in for the printer maker's native GenerateBarcode.dll, which cannot be had here. It offers
// the four entry points BarcodeGenerator (MivaDex.StarIOExtension) calls, works on the same marshalled
// blocks BarcodeGenerator lays out, and hands the encoding to ZXing.Net.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ZXing;
using ZXing.Common;
using ZXing.PDF417;
using ZXing.PDF417.Internal;
using ZXing.QrCode.Internal;

namespace GenerateBarcode
{
	public static class EntryPoints
	{
		// QR block (BarcodeGenerator.QrCodeData): byte offsets of the fields read or written.
		const int QrModuleCount = 0;
		const int QrDataLength = 4;
		const int QrModel = 7;
		const int QrLevel = 9;
		const int QrModuleRows = 4081;
		const int QrDataBuffer = 8152;
		const int QrRowStride = 23;
		const int QrMaxModules = 177;
		// The block ends with 256 entries of { ushort, IntPtr, byte }, aligned to the pointer size.
		static readonly int QrBlockSize = (15241 + IntPtr.Size - 1) / IntPtr.Size * IntPtr.Size + 256 * 3 * IntPtr.Size;

		// PDF417 block (BarcodeGenerator.Pdf417CodeData).
		const int PdfHeight = 1938;
		const int PdfWidth = 1940;
		const int PdfDataLength = 1942;
		const int PdfSecurityLevel = 1944;
		const int PdfInputWidth = 1952;
		const int PdfInputHeight = 1956;
		const int PdfRows = 1960;
		const int PdfModuleBits = 1964;
		const int PdfDataBuffer = 49324;
		const int PdfRowStride = 74;
		const int PdfMaxRows = 640;
		const int PdfBlockSize = 50356;

		static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

		public static void InitializeQrCode(IntPtr param)
		{
			Marshal.Copy(new byte[QrBlockSize], 0, param, QrBlockSize);
		}

		public static void InitializePdf417(IntPtr param)
		{
			Marshal.Copy(new byte[PdfBlockSize], 0, param, PdfBlockSize);
		}

		/// <summary>
		/// Model 0 is Model 1, which ZXing does not make: it fails like data that does not fit.
		/// Level 0-3 is L, M, Q, H. Writes ModuleCount and one row of ModuleRows per module row.
		/// </summary>
		public static uint GenerateQrCode(IntPtr param)
		{
			ErrorCorrectionLevel[] levels = { ErrorCorrectionLevel.L, ErrorCorrectionLevel.M, ErrorCorrectionLevel.Q, ErrorCorrectionLevel.H };
			int level = Marshal.ReadByte(param, QrLevel);
			if (Marshal.ReadByte(param, QrModel) != 1 || level >= levels.Length)
			{
				return 0;
			}

			ByteMatrix matrix;
			try
			{
				var hints = new Dictionary<EncodeHintType, object> { { EncodeHintType.CHARACTER_SET, "ISO-8859-1" } };
				matrix = ZXing.QrCode.Internal.Encoder.encode(ReadData(param, QrDataBuffer, QrDataLength), levels[level], hints).Matrix;
			}
			catch (WriterException)
			{
				return 0;
			}
			if (matrix.Width > QrMaxModules)
			{
				return 0;
			}

			Marshal.WriteInt16(param, QrModuleCount, (short)matrix.Width);
			for (int y = 0; y < matrix.Height; y++)
			{
				WriteRow(param, QrModuleRows + y * QrRowStride, QrRowStride, x => x < matrix.Width && matrix[x, y] == 1);
			}
			return 1;
		}

		/// <summary>
		/// As 005's Pdf417Commands passes them: InputWidth is the number of rows (3-90), InputHeight
		/// the number of data columns (1-30), 0 leaving it free; SecurityLevel 0-8; Rows the height
		/// of each symbol row in modules. Writes Width and Height in modules and ModuleBits.
		/// </summary>
		public static uint GeneratePdf417(IntPtr param)
		{
			int rows = Marshal.ReadInt16(param, PdfInputWidth);
			int columns = Marshal.ReadInt16(param, PdfInputHeight);
			int rowHeight = Math.Max(1, (int)Marshal.ReadInt16(param, PdfRows));
			var hints = new Dictionary<EncodeHintType, object>
			{
				{ EncodeHintType.ERROR_CORRECTION, (PDF417ErrorCorrectionLevel)Marshal.ReadInt16(param, PdfSecurityLevel) },
				{ EncodeHintType.CHARACTER_SET, "ISO-8859-1" },
				{ EncodeHintType.MARGIN, 0 },
				{ EncodeHintType.PDF417_ASPECT_RATIO, PDF417AspectRatio.A1 },
				{ EncodeHintType.PDF417_DIMENSIONS, new Dimensions(columns == 0 ? 1 : columns, columns == 0 ? 30 : columns, rows == 0 ? 3 : rows, rows == 0 ? 90 : rows) },
			};

			BitMatrix matrix;
			try
			{
				string text = ReadData(param, PdfDataBuffer, PdfDataLength);
				var writer = new PDF417Writer();
				matrix = writer.encode(text, BarcodeFormat.PDF_417, 0, 0, hints);
				// A symbol taller than wide comes back turned on its side (its first row is all
				// dark, where a row starts with eight dark modules and a light one); asking for a
				// tall image keeps it upright.
				if (matrix[8, 0])
				{
					matrix = writer.encode(text, BarcodeFormat.PDF_417, 0, 1, hints);
				}
			}
			catch (WriterException)
			{
				return 0;
			}
			if (matrix.Width > PdfRowStride * 8 || matrix.Height * rowHeight > PdfMaxRows)
			{
				return 0;
			}

			Marshal.WriteInt16(param, PdfWidth, (short)matrix.Width);
			Marshal.WriteInt16(param, PdfHeight, (short)(matrix.Height * rowHeight));
			for (int y = 0; y < matrix.Height * rowHeight; y++)
			{
				int row = y / rowHeight;
				WriteRow(param, PdfModuleBits + y * PdfRowStride, PdfRowStride, x => x < matrix.Width && matrix[x, row]);
			}
			return 1;
		}

		static string ReadData(IntPtr param, int bufferOffset, int lengthOffset)
		{
			byte[] data = new byte[(ushort)Marshal.ReadInt16(param, lengthOffset)];
			Marshal.Copy(IntPtr.Add(param, bufferOffset), data, 0, data.Length);
			return Latin1.GetString(data);
		}

		/// <summary>
		/// One row of modules, eight a byte, the first in the high bit; a set bit is dark.
		/// </summary>
		static void WriteRow(IntPtr param, int offset, int stride, Func<int, bool> isDark)
		{
			for (int i = 0; i < stride; i++)
			{
				int bits = 0;
				for (int bit = 0; bit < 8; bit++)
				{
					if (isDark(i * 8 + bit))
					{
						bits |= 0x80 >> bit;
					}
				}
				Marshal.WriteByte(param, offset + i, (byte)bits);
			}
		}
	}
}
