using System.Collections.Generic;
using System.Linq;
using MivaDex.StarIOExtension;

/// <summary>
/// Base of the encoders that draw StarGraphic barcodes (Code39Encoder, Code93Encoder, and
/// BarcodeEncoder for Code128). Generate runs the encoder's print hook, which draws the symbol as
/// one raster row: the bars start after the left position given to the constructor, 8 dots a
/// byte, the first dot in the high bit. BarcodeEncoder names its hooks differently
/// (WriteBarcodeData, EncodeData, ToCodeString, EncodeToIndices); each of those names leads to
/// the one beside it here.
/// </summary>
internal abstract class BarcodeBlockSet
{
	/// <summary>
	/// Rows of the readable line under the bars. No glyph font is part of these sources, so
	/// GetTextRaster has no rows to give.
	/// </summary>
	public const int TextLineCount = 0;

	/// <summary>
	/// Code39 symbols by the characters Encode returns ('[' opens and closes the symbol): five
	/// bars and four spaces, bar first, '1' for a wide element.
	/// </summary>
	static readonly Dictionary<char, string> barWidthPatterns = new Dictionary<char, string>() {
		{ '0', "000110100" }, { '1', "100100001" }, { '2', "001100001" }, { '3', "101100000" }, { '4', "000110001" }, { '5', "100110000" }, { '6', "001110000" }, { '7', "000100101" }, { '8', "100100100" }, { '9', "001100100" },
		{ 'A', "100001001" }, { 'B', "001001001" }, { 'C', "101001000" }, { 'D', "000011001" }, { 'E', "100011000" }, { 'F', "001011000" }, { 'G', "000001101" }, { 'H', "100001100" }, { 'I', "001001100" }, { 'J', "000011100" },
		{ 'K', "100000011" }, { 'L', "001000011" }, { 'M', "101000010" }, { 'N', "000010011" }, { 'O', "100010010" }, { 'P', "001010010" }, { 'Q', "000000111" }, { 'R', "100000110" }, { 'S', "001000110" }, { 'T', "000010110" },
		{ 'U', "110000001" }, { 'V', "011000001" }, { 'W', "111000000" }, { 'X', "010010001" }, { 'Y', "110010000" }, { 'Z', "011010000" }, { '-', "010000101" }, { '.', "110000100" }, { ' ', "011000100" },
		{ '$', "010101000" }, { '/', "010100010" }, { '+', "010001010" }, { '%', "000101010" }, { '[', "010010100" }
	};

	/// <summary>
	/// Code93 symbols by the letters Encode returns (values 0-47, 'v' the start and stop
	/// symbol): nine modules, '1' for a dark one.
	/// </summary>
	static readonly Dictionary<char, string> modulePatterns = new Dictionary<char, string>() {
		{ 'A', "100010100" }, { 'B', "101001000" }, { 'C', "101000100" }, { 'D', "101000010" }, { 'E', "100101000" }, { 'F', "100100100" }, { 'G', "100100010" }, { 'H', "101010000" }, { 'I', "100010010" }, { 'J', "100001010" },
		{ 'K', "110101000" }, { 'L', "110100100" }, { 'M', "110100010" }, { 'N', "110010100" }, { 'O', "110010010" }, { 'P', "110001010" }, { 'Q', "101101000" }, { 'R', "101100100" }, { 'S', "101100010" }, { 'T', "100110100" },
		{ 'U', "100011010" }, { 'V', "101011000" }, { 'W', "101001100" }, { 'X', "101000110" }, { 'Y', "100101100" }, { 'Z', "100010110" }, { 'a', "110110100" }, { 'b', "110110010" }, { 'c', "110101100" }, { 'd', "110100110" },
		{ 'e', "110010110" }, { 'f', "110011010" }, { 'g', "101101100" }, { 'h', "101100110" }, { 'i', "100110110" }, { 'j', "100111010" }, { 'k', "100101110" }, { 'l', "111010100" }, { 'm', "111010010" }, { 'n', "111001010" },
		{ 'o', "101101110" }, { 'p', "101110110" }, { 'q', "110101110" }, { 'r', "100100110" }, { 's', "111011010" }, { 't', "111010110" }, { 'u', "100110010" }, { 'v', "101011110" }
	};

	readonly int leftPosition;

	// One bar row, or null when the data cannot be encoded.
	byte[] barcodeRaster;

	int dotWidth;

	protected BarcodeBlockSet(int option)
	{
		leftPosition = option;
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
		barcodeRaster = null;
		dotWidth = 0;
		Print(data, width);
	}

	public byte[] GetBarcodeRaster()
	{
		return barcodeRaster;
	}

	/// <summary>
	/// Width of the bar row in dots, left position included.
	/// </summary>
	public int GetWidth()
	{
		return dotWidth;
	}

	public int GetByteWidth()
	{
		return (dotWidth + 7) / 8;
	}

	public byte[] GetTextRaster()
	{
		return null;
	}

	internal virtual void Print(byte[] data, BarcodeWidth width)
	{
		WriteBarcodeData(data, width);
	}

	internal virtual void WriteBarcodeData(byte[] data, BarcodeWidth width)
	{
	}

	protected virtual string Encode(byte[] data)
	{
		return ToCodeString(data);
	}

	protected virtual string ToCodeString(byte[] data)
	{
		return null;
	}

	protected virtual byte[] EncodeBytes(byte[] data)
	{
		return EncodeData(data);
	}

	protected virtual byte[] EncodeData(byte[] data)
	{
		return data;
	}

	/// <summary>
	/// The character codes of the readable line (128 stands for the start and stop symbol).
	/// </summary>
	protected virtual int[] ToBarPattern(byte[] data)
	{
		return EncodeToIndices(data);
	}

	protected virtual int[] EncodeToIndices(byte[] data)
	{
		return CreateDefaultBarPattern(data, data.Length);
	}

	protected virtual int GetWideBarWidth(BarcodeWidth width)
	{
		return GetNarrowBarWidth(width);
	}

	protected virtual int GetNarrowBarWidth(BarcodeWidth width)
	{
		return GetModuleWidth(width);
	}

	protected virtual int GetModuleWidth(BarcodeWidth width)
	{
		return 1;
	}

	/// <summary>
	/// Draws the symbols Encode names with a wide and a narrow width per element, one narrow space
	/// between symbols. No caller passes true for option and nothing in these sources says what it
	/// would change, so it changes nothing.
	/// </summary>
	protected void PrintWithBarWidths(byte[] data, BarcodeWidth width, bool option)
	{
		string code = Encode(EncodeBytes(data));
		if (code == null || code.Any(symbol => !barWidthPatterns.ContainsKey(symbol)))
		{
			return;
		}

		int wide = GetWideBarWidth(width);
		int narrow = GetNarrowBarWidth(width);
		List<bool> dots = new List<bool>();
		foreach (char symbol in code)
		{
			if (dots.Count > 0)
			{
				dots.AddRange(Enumerable.Repeat(false, narrow));
			}
			string pattern = barWidthPatterns[symbol];
			for (int element = 0; element < pattern.Length; element++)
			{
				dots.AddRange(Enumerable.Repeat(element % 2 == 0, pattern[element] == '1' ? wide : narrow));
			}
		}
		SetRaster(dots);
	}

	/// <summary>
	/// Draws the symbols Encode names module by module, each module the module width wide. option
	/// changes nothing, as in PrintWithBarWidths.
	/// </summary>
	protected void PrintWithModuleWidth(byte[] data, BarcodeWidth width, bool option)
	{
		byte[] values = EncodeBytes(data);
		string code = values == null ? null : Encode(values);
		if (code == null || code.Any(symbol => !modulePatterns.ContainsKey(symbol)))
		{
			return;
		}

		int module = GetModuleWidth(width);
		List<bool> dots = new List<bool>();
		foreach (char symbol in code)
		{
			foreach (char bit in modulePatterns[symbol])
			{
				dots.AddRange(Enumerable.Repeat(bit == '1', module));
			}
		}
		SetRaster(dots);
	}

	protected static int GetValueWithBarcodeWidth(BarcodeWidth width, Dictionary<BarcodeWidth, int> table)
	{
		return table[width];
	}

	/// <summary>
	/// The first length bytes of data as character codes.
	/// </summary>
	protected int[] CreateDefaultBarPattern(byte[] data, int length)
	{
		return data.Take(length).Select(character => (int)character).ToArray();
	}

	/// <summary>
	/// Packs the bar dots after the left position into the raster row.
	/// </summary>
	void SetRaster(List<bool> dots)
	{
		dots.InsertRange(0, Enumerable.Repeat(false, System.Math.Max(leftPosition, 0)));
		dotWidth = dots.Count;
		barcodeRaster = new byte[GetByteWidth()];
		for (int dot = 0; dot < dots.Count; dot++)
		{
			if (dots[dot])
			{
				barcodeRaster[dot / 8] |= (byte)(0x80 >> (dot % 8));
			}
		}
	}
}
