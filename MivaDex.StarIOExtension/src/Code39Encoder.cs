/*
 * Encodes Code 39 barcode data on top of BarcodeBlockSet. Encode checks each byte against a fixed
 * character table and wraps the mapped text in '[' on both sides, returning null on the first
 * unsupported byte. Bar sizes come from paired wide and narrow tables keyed by BarcodeWidth, read
 * through GetValueWithBarcodeWidth. EncodeFullAscii is a separate static step that rewrites
 * control bytes, 37 and 127 into two-byte sequences led by 0x25.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MivaDex.StarIOExtension;



class Code39Encoder : BarcodeBlockSet
{
	/// <summary>
	/// Each access builds a new dictionary. The keys are the byte values of the characters shown,
	/// so lowercase letters and other punctuation are absent.
	/// </summary>
	static Dictionary<byte, string> dictionaryAlphanumericCharset
	{
		get {
			return new Dictionary<byte, string> () {
				{ 32, " " }, { 36, "$" }, { 37, "%" }, { 43, "+" }, { 45, "-" }, { 46, "." }, { 47, "/" }, { 48, "0" }, { 49, "1" }, { 50, "2" }, { 51, "3" }, { 52, "4" }, { 53, "5" }, { 54, "6" }, { 55, "7" }, { 56, "8" }, { 57, "9" }, { 65, "A" }, { 66, "B" }, { 67, "C" }, { 68, "D" }, { 69, "E" }, { 70, "F" }, { 71, "G" }, { 72, "H" }, { 73, "I" }, { 74, "J" }, { 75, "K" }, { 76, "L" }, { 77, "M" }, { 78, "N" }, { 79, "O" }, { 80, "P" }, { 81, "Q" }, { 82, "R" }, { 83, "S" }, { 84, "T" }, { 85, "U" }, { 86, "V" }, { 87, "W" }, { 88, "X" }, { 89, "Y" }, { 90, "Z" }
			};
		}
	}

	/// <summary>
	/// Each ExtMode entry repeats its Mode counterpart. Against the narrow table, the
	/// wide-to-narrow ratio is 3 for Mode1 to Mode3 (6/2, 9/3, 12/4), between 2.5 and about 2.7 for
	/// Mode4 to Mode6, and 2 for Mode7 to Mode9.
	/// </summary>
	static Dictionary<BarcodeWidth, int> dictionaryWideBarWidth
	{
		get {
			return new Dictionary<BarcodeWidth, int>() {
				{ BarcodeWidth.Mode1, 6}, {BarcodeWidth.Mode2, 9}, {BarcodeWidth.Mode3, 12}, {BarcodeWidth.Mode4, 5}, {BarcodeWidth.Mode5, 8}, {BarcodeWidth.Mode6, 10}, {BarcodeWidth.Mode7, 4}, {BarcodeWidth.Mode8, 6}, {BarcodeWidth.Mode9, 8},
				{ BarcodeWidth.ExtMode1, 6}, {BarcodeWidth.ExtMode2, 9}, {BarcodeWidth.ExtMode3, 12}, {BarcodeWidth.ExtMode4, 5}, {BarcodeWidth.ExtMode5, 8}, {BarcodeWidth.ExtMode6, 10}, {BarcodeWidth.ExtMode7, 4}, {BarcodeWidth.ExtMode8, 6}, {BarcodeWidth.ExtMode9, 8}
			};
		}
	}

	static Dictionary<BarcodeWidth, int> dictionaryNarrowBarWidth
	{
		get {
			return new Dictionary<BarcodeWidth, int>() {
				{ BarcodeWidth.Mode1, 2}, {BarcodeWidth.Mode2, 3}, {BarcodeWidth.Mode3, 4}, {BarcodeWidth.Mode4, 2}, {BarcodeWidth.Mode5, 3}, {BarcodeWidth.Mode6, 4}, {BarcodeWidth.Mode7, 2}, {BarcodeWidth.Mode8, 3}, {BarcodeWidth.Mode9, 4},
				{ BarcodeWidth.ExtMode1, 2}, {BarcodeWidth.ExtMode2, 3}, {BarcodeWidth.ExtMode3, 4}, {BarcodeWidth.ExtMode4, 2}, {BarcodeWidth.ExtMode5, 3}, {BarcodeWidth.ExtMode6, 4}, {BarcodeWidth.ExtMode7, 2}, {BarcodeWidth.ExtMode8, 3}, {BarcodeWidth.ExtMode9, 4}
			};
		}
	}

	#region implemented abstract members of BarcodeBlockSet
	public Code39Encoder (int model) : base(model)
	{
	}

	internal override void Print (byte[] characters, BarcodeWidth barcodeWidth)
	{
		PrintWithBarWidths (characters, barcodeWidth, false);
	}

	protected override string Encode (byte[] characters)
	{
		StringBuilder parsedBarcodeData = new StringBuilder ();

		// The same '[' opens and closes the string. Any byte missing from the table aborts with
		// null instead of a partial string.
		parsedBarcodeData.Append (@"[");

		foreach (byte data in (byte[])characters) {
			if (dictionaryAlphanumericCharset.ContainsKey (data)) {
				string transformedData = dictionaryAlphanumericCharset[data];
				parsedBarcodeData.Append (transformedData);
			} else {
				return null;
			}
		}
		parsedBarcodeData.Append (@"[");


		return parsedBarcodeData.ToString ();
	}

	/// <summary>
	/// Wide widths come from dictionaryWideBarWidth, e.g. Mode2 gives 9, three times its narrow width of
	/// 3.
	/// </summary>
	protected override int GetWideBarWidth (BarcodeWidth barcodeWidth)
	{
		return GetValueWithBarcodeWidth (barcodeWidth, dictionaryWideBarWidth);
	}

	protected override int GetNarrowBarWidth (BarcodeWidth barcodeWidth)
	{
		return GetValueWithBarcodeWidth (barcodeWidth, dictionaryNarrowBarWidth);
	}

	protected override int[] ToBarPattern (byte[] characters)
	{
		return CreateDefaultBarPattern (characters, characters.Length);
	}
	#endregion

	/// <summary>
	/// The output can be up to twice as long as source, since each byte becomes one or two bytes.
	/// </summary>
	internal static byte[] EncodeFullAscii (byte[] source)
	{
		List<byte> destination = new List<byte> ();

		foreach (byte data in source) {
			destination.AddRange (Code39ExtModification (data));
		}

		return destination.ToArray ();
	}

	static byte[] Code39ExtModification (byte source)
	{
		List<byte> destination = new List<byte> ();

		// For example, 0x0D becomes 0x25 0x4D, 37 becomes 0x25 0x30 and 127 becomes 0x25 0x35.
		// Every other byte, including values above 127, is copied as a single byte.
		switch (source) {
			case 37 :
				destination.Add (0x25);
				destination.Add (0x30);
				break;
			case 127 :
				destination.Add (0x25);
				destination.Add (0x35);
				break;
			default :
				if (0 <= source && source <= 31) {
					destination.Add (0x25);
					destination.Add ((byte)(source + 0x40));
				} else {
					destination.Add (source);
				}
				break;
		}

		return destination.ToArray ();
	}
}
