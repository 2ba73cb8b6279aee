/*
 * Encodes QR codes into a byte list in four byte layouts, plus an empty stub,
 * WriteQrCodeUnsupported, which is the one FullCommandBuilder calls. Every non-empty method
 * returns without writing when data is null and holds cell between 2 and 8 before use.
 * WriteQrCodeData sends model, level and cell as separate ESC GS y S settings, then the data with
 * a 16-bit length and a print command. WriteQrCodeFunction does the same with GS ( k blocks, and
 * WriteQrCodeLegacy sends one ESC Z header before the data. WriteQrCodeBitmap draws the symbol and
 * sends it as raster lines.
 */
using System.Collections.Generic;
using System.Drawing;
using MivaDex.StarIOExtension;

internal class QrCodeCommands
{
	public static void WriteQrCodeData(List<byte> byteList, byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
	{
		if (null == data)
		{
			return;
		}

		Dictionary<QrCodeModel, byte> dictionaryModel = new Dictionary<QrCodeModel, byte>
		{
			{ QrCodeModel.No1, 1 },
			{ QrCodeModel.No2, 2 }
		};
		Dictionary<QrCodeLevel, byte> dictionaryLevel = new Dictionary<QrCodeLevel, byte>();
		dictionaryLevel.Add(QrCodeLevel.L, 0);
		dictionaryLevel.Add(QrCodeLevel.M, 1);
		dictionaryLevel.Add(QrCodeLevel.Q, 2);
		dictionaryLevel.Add(QrCodeLevel.H, 3);

		// The loop body runs at most once, so it acts as a lower bound: cell 0 gives 2, and cell
		// 12 is then cut to 8 by the next check.
		while (2 > cell)
		{
			cell = 2;
		}

		if (8 < cell)
		{
			cell = 8;
		}

		byteList.AddRange(new byte[] {
			CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'y', (byte)'S', (byte)'0', dictionaryModel[model],
			CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'y', (byte)'S', (byte)'1', dictionaryLevel[level],
			CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'y', (byte)'S', (byte)'2', (byte)cell
		});

		int length = data.Length;
		// The length is split low byte first: 300 bytes gives dataL 44 and dataH 1. The (byte)
		// cast keeps only the low 8 bits, so lengths of 65536 or more lose their upper bits.
		int dataL = length % 256;
		int dataH = length / 256;

		byteList.AddRange(new byte[] {
			CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'y', (byte)'D', (byte)'1', 0x00, (byte)dataL, (byte)dataH
		});

		byteList.AddRange(data);

		byteList.AddRange(new byte[] {
			CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'y', (byte)'P'
		});
	}

	public static void WriteQrCodeBitmap(List<byte> byteList, byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position)
	{
		if (null == data)
		{
			return;
		}

		Bitmap bitmap;

		while (2 > cell)
		{
			cell = 2;
		}

		if (8 < cell)
		{
			cell = 8;
		}

		// If the generator returns a null bitmap, the method ends with nothing appended.
		bitmap = BarcodeGenerator.CreateQrCodeBitmap(data, model, level, cell);

		if (null == bitmap)
		{
			return;
		}

		MonochromeRasterizer converter = new MonochromeRasterizer(bitmap, false, -1, true, BitmapConverterRotation.Normal);
		// The bitmap is disposed once converter exists; the bytes written come from converter and
		// position.
		bitmap.Dispose();

		RasterEncoder.WriteRasterBitmapLines(byteList, converter, position, true);
	}

	public static void WriteQrCodeFunction(List<byte> byteList, byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
	{
		if (null == data)
		{
			return;
		}

		Dictionary<QrCodeModel, byte> dictionaryModel = new Dictionary<QrCodeModel, byte>
		{
			{ QrCodeModel.No1, (byte)'1' },
			{ QrCodeModel.No2, (byte)'2' }
		};
		Dictionary<QrCodeLevel, byte> dictionaryLevel = new Dictionary<QrCodeLevel, byte>();
		dictionaryLevel.Add(QrCodeLevel.L, (byte)'0');
		dictionaryLevel.Add(QrCodeLevel.M, (byte)'1');
		dictionaryLevel.Add(QrCodeLevel.Q, (byte)'2');
		dictionaryLevel.Add(QrCodeLevel.H, (byte)'3');

		while (2 > cell)
		{
			cell = 2;
		}

		if (8 < cell)
		{
			cell = 8;
		}

		// In each block, pL pH count the bytes that follow them: 4 for '1','A',model,0 and 3 for
		// the level and cell blocks.
		byteList.AddRange(new byte[] {
			CommandBytes.GroupSeparatorByte, (byte)'(', (byte)'k', (byte)0x04, (byte)0x00, (byte)'1', (byte)'A', dictionaryModel[model], (byte)0x00
		});

		byteList.AddRange(new byte[] {
			CommandBytes.GroupSeparatorByte, (byte)'(', (byte)'k', (byte)0x03, (byte)0x00, (byte)'1', (byte)'E', dictionaryLevel[level]
		});

		byteList.AddRange(new byte[] {
			CommandBytes.GroupSeparatorByte, (byte)'(', (byte)'k', (byte)0x03, (byte)0x00, (byte)'1', (byte)'C', (byte)cell
		});

		// The block length covers the three bytes '1','P','0' plus the data: 10 data bytes give
		// 13, so pL is 13 and pH is 0.
		int length = 3 + data.Length;
		int dataL = length % 256;
		int dataH = length / 256;

		byteList.AddRange(new byte[] {
			CommandBytes.GroupSeparatorByte, (byte)'(', (byte)'k', (byte)dataL, (byte)dataH, (byte)'1', (byte)'P', (byte)'0'
		});

		byteList.AddRange(data);

		byteList.AddRange(new byte[] {
			CommandBytes.GroupSeparatorByte, (byte)'(', (byte)'k', (byte)0x03, (byte)0x00, (byte)'1', (byte)'Q', (byte)'0'
		});
	}

	public static void WriteQrCodeLegacy(List<byte> byteList, byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
	{
		if (null == data)
		{
			return;
		}

		Dictionary<QrCodeLevel, byte> dictionary = new Dictionary<QrCodeLevel, byte>();
		dictionary.Add(QrCodeLevel.L, (byte)0x4c);
		dictionary.Add(QrCodeLevel.M, (byte)0x4d);
		dictionary.Add(QrCodeLevel.Q, (byte)0x51);
		dictionary.Add(QrCodeLevel.H, (byte)0x48);

		while (2 > cell)
		{
			cell = 2;
		}

		if (8 < cell)
		{
			cell = 8;
		}

		byteList.AddRange(new byte[] { CommandBytes.GroupSeparatorByte, (byte)'Z', (byte)0x02 });

		int length = data.Length;
		int dataL = length % 256;
		int dataH = length / 256;

		// Level is sent as the ASCII letter L, M, Q or H, followed by cell and the data length,
		// low byte first.
		byteList.AddRange(new byte[] { CommandBytes.EscapeByte, (byte)'Z', (byte)0x00, dictionary[level], (byte)cell, (byte)dataL, (byte)dataH });

		byteList.AddRange(data);

		byteList.AddRange(new byte[] { CommandBytes.LineFeedByte });
	}
	
	public static void WriteQrCodeUnsupported(List<byte> byteList, byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
	{
	}
}
