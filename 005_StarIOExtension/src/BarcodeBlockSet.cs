using System.Collections.Generic;
using MivaDex.StarIOExtension;

/// <summary>
/// Base of the barcode image encoders (Code39Encoder, Code93Encoder, BarcodeEncoder) that draw
/// StarGraphic barcodes. Only the members they and StarBarcodeEncoder name are declared, so the
/// library compiles; drawing the bars is not written yet: GetBarcodeRaster and GetTextRaster
/// return null, so a StarGraphic barcode writes no bytes.
/// </summary>
internal abstract class BarcodeBlockSet
{
	public static readonly int TextLineCount = 0;

	protected BarcodeBlockSet(int option)
	{
	}

	public static BarcodeBlockSet Create(BarcodeSymbology symbology, int option)
	{
		switch (symbology)
		{
			case BarcodeSymbology.Code39:
				return new Code39Encoder(option);
			case BarcodeSymbology.Code93:
				return new Code93Encoder(option);
			case BarcodeSymbology.Code128:
				return new BarcodeEncoder(option);
			default:
				return null;
		}
	}

	public void Generate(byte[] data, BarcodeWidth width)
	{
	}

	public byte[] GetBarcodeRaster()
	{
		return null;
	}

	public int GetWidth()
	{
		return 0;
	}

	public int GetByteWidth()
	{
		return 0;
	}

	public byte[] GetTextRaster()
	{
		return null;
	}

	internal virtual void Print(byte[] data, BarcodeWidth width)
	{
	}

	internal virtual void WriteBarcodeData(byte[] data, BarcodeWidth width)
	{
	}

	protected virtual string Encode(byte[] data)
	{
		return null;
	}

	protected virtual string ToCodeString(byte[] data)
	{
		return null;
	}

	protected virtual byte[] EncodeBytes(byte[] data)
	{
		return data;
	}

	protected virtual byte[] EncodeData(byte[] data)
	{
		return data;
	}

	protected virtual int[] ToBarPattern(byte[] data)
	{
		return null;
	}

	protected virtual int[] EncodeToIndices(byte[] data)
	{
		return null;
	}

	protected virtual int GetWideBarWidth(BarcodeWidth width)
	{
		return 0;
	}

	protected virtual int GetNarrowBarWidth(BarcodeWidth width)
	{
		return 0;
	}

	protected virtual int GetModuleWidth(BarcodeWidth width)
	{
		return 0;
	}

	protected void PrintWithBarWidths(byte[] data, BarcodeWidth width, bool option)
	{
	}

	protected void PrintWithModuleWidth(byte[] data, BarcodeWidth width, bool option)
	{
	}

	protected void zd(byte[] data, BarcodeWidth width, bool option)
	{
	}

	protected static int GetValueWithBarcodeWidth(BarcodeWidth width, Dictionary<BarcodeWidth, int> table)
	{
		return table[width];
	}

	protected static int zf(BarcodeWidth width, Dictionary<BarcodeWidth, int> table)
	{
		return table[width];
	}

	protected int[] CreateDefaultBarPattern(byte[] data, int length)
	{
		return null;
	}
}
