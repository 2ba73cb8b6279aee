/*
 * Encodes Code 93 barcode data on top of BarcodeBlockSet. EncodeBytes turns each byte from 0x00 to
 * 0x7F into one or two code values through dictionaryTransformedCharacter, frames them with '/'
 * bytes and appends check characters from BarcodeChecksums. Encode maps values 0 to 47 onto the
 * letters A–Z and a–v and appends a trailing "A". ToBarPattern frames raw values with 128 at both
 * ends. Module width per BarcodeWidth comes from dictionaryModuleWidth through
 * GetValueWithBarcodeWidth.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MivaDex.StarIOExtension;

class Code93Encoder : BarcodeBlockSet
{
	static Dictionary<int, string> dictionaryCharset
	{
		get {
			return new Dictionary<int, string> () {
				{ 0, "A" }, { 1, "B" }, { 2, "C" }, { 3, "D" }, { 4, "E" }, { 5, "F" }, { 6, "G" }, { 7, "H" }, { 8, "I" }, { 9, "J" }, { 10, "K" }, { 11, "L" }, { 12, "M" }, { 13, "N" }, { 14, "O" }, { 15, "P" }, { 16, "Q" }, { 17, "R" }, { 18, "S" }, { 19, "T" }, { 20, "U" }, { 21, "V" }, { 22, "W" }, { 23, "X" }, { 24, "Y" }, { 25, "Z" }, { 26, "a" }, { 27, "b" }, { 28, "c" }, { 29, "d" }, { 30, "e" }, { 31, "f" }, { 32, "g" }, { 33, "h" }, { 34, "i" }, { 35, "j" }, { 36, "k" }, { 37, "l" }, { 38, "m" }, { 39, "n" }, { 40, "o" }, { 41, "p" }, { 42, "q" }, { 43, "r" }, { 44, "s" }, { 45, "t" }, { 46, "u" }, { 47, "v" }
			};
		}
	}

	/// <summary>
	/// Mode1 to Mode5 give 2 to 6, Mode6 to Mode9 all give 1, and each ExtMode matches its Mode.
	/// </summary>
	static Dictionary<BarcodeWidth, int> dictionaryModuleWidth
	{
		get {
			return new Dictionary<BarcodeWidth, int>() {
				{ BarcodeWidth.Mode1, 2}, {BarcodeWidth.Mode2, 3}, {BarcodeWidth.Mode3, 4}, {BarcodeWidth.Mode4, 5}, {BarcodeWidth.Mode5, 6}, {BarcodeWidth.Mode6, 1}, {BarcodeWidth.Mode7, 1}, {BarcodeWidth.Mode8, 1}, {BarcodeWidth.Mode9, 1},
				{ BarcodeWidth.ExtMode1, 2}, {BarcodeWidth.ExtMode2, 3}, {BarcodeWidth.ExtMode3, 4}, {BarcodeWidth.ExtMode4, 5}, {BarcodeWidth.ExtMode5, 6}, {BarcodeWidth.ExtMode6, 1}, {BarcodeWidth.ExtMode7, 1}, {BarcodeWidth.ExtMode8, 1}, {BarcodeWidth.ExtMode9, 1}
			};
		}
	}

	/// <summary>
	/// Values below 100 are one code. Larger values pack two codes as hundreds and remainder, so
	/// 'a' (0x61) maps to 4610 and yields codes 46 and 10, while 'A' (0x41) yields just 10. Every
	/// resulting code lies between 0 and 46.
	/// </summary>
	static Dictionary<byte, int> dictionaryTransformedCharacter
	{
		get {
			return new Dictionary<byte, int>() {
				{ 0x00, 4430 }, { 0x01, 4310 }, { 0x02, 4311 }, { 0x03, 4312 }, { 0x04, 4313 }, { 0x05, 4314 }, { 0x06, 4315 }, { 0x07, 4316 }, { 0x08, 4317 }, { 0x09, 4318 }, { 0x0a, 4319 }, { 0x0b, 4320 }, { 0x0c, 4321 }, { 0x0d, 4322 }, { 0x0e, 4323 }, { 0x0f, 4324 }, { 0x10, 4325 }, { 0x11, 4326 }, { 0x12, 4327 }, { 0x13, 4328 }, { 0x14, 4329 }, { 0x15, 4330 }, { 0x16, 4331 }, { 0x17, 4332 }, { 0x18, 4333 }, { 0x19, 4334 }, { 0x1a, 4335 }, { 0x1b, 4410 }, { 0x1c, 4411 }, { 0x1d, 4412 }, { 0x1e, 4413 }, { 0x1f, 4414 },
				{ 0x20,   38 }, { 0x21, 4510 }, { 0x22, 4511 }, { 0x23, 4512 }, { 0x24,   39 }, { 0x25,   42 }, { 0x26, 4515 }, { 0x27, 4516 }, { 0x28, 4517 }, { 0x29, 4518 }, { 0x2a, 4519 }, { 0x2b,   41 }, { 0x2c, 4521 }, { 0x2d,   36 }, { 0x2e,   37 }, { 0x2f,   40 },
				{ 0x30,    0 }, { 0x31,    1 }, { 0x32,    2 }, { 0x33,    3 }, { 0x34,    4 }, { 0x35,    5 }, { 0x36,    6 }, { 0x37,    7 }, { 0x38,    8 }, { 0x39,    9 }, { 0x3a, 4535 }, { 0x3b, 4415 }, { 0x3c, 4416 }, { 0x3d, 4417 }, { 0x3e, 4418 }, { 0x3f, 4419 },
				{ 0x40, 4431 }, { 0x41,   10 }, { 0x42,   11 }, { 0x43,   12 }, { 0x44,   13 }, { 0x45,   14 }, { 0x46,   15 }, { 0x47,   16 }, { 0x48,   17 }, { 0x49,   18 }, { 0x4a,   19 }, { 0x4b,   20 },
				{ 0x4c,   21 }, { 0x4d,   22 }, { 0x4e,   23 }, { 0x4f,   24 }, { 0x50,   25 }, { 0x51,   26 }, { 0x52,   27 }, { 0x53,   28 }, { 0x54,   29 }, { 0x55,   30 }, { 0x56,   31 }, { 0x57,   32 }, { 0x58,   33 }, { 0x59,   34 }, { 0x5a,   35 }, { 0x5b, 4420 }, { 0x5c, 4421 }, { 0x5d, 4422 }, { 0x5e, 4423 }, { 0x5f, 4424 },
				{ 0x60, 4432 }, { 0x61, 4610 }, { 0x62, 4611 }, { 0x63, 4612 }, { 0x64, 4613 }, { 0x65, 4614 }, { 0x66, 4615 }, { 0x67, 4616 }, { 0x68, 4617 }, { 0x69, 4618 }, { 0x6a, 4619 }, { 0x6b, 4620 }, { 0x6c, 4621 }, { 0x6d, 4622 }, { 0x6e, 4623 }, { 0x6f, 4624 },
				{ 0x70, 4625 }, { 0x71, 4626 }, { 0x72, 4627 }, { 0x73, 4628 }, { 0x74, 4629 }, { 0x75, 4630 }, { 0x76, 4631 }, { 0x77, 4632 }, { 0x78, 4633 }, { 0x79, 4634 }, { 0x7a, 4635 }, { 0x7b, 4425 }, { 0x7c, 4426 }, { 0x7d, 4427 }, { 0x7e, 4428 }, { 0x7f, 4429 },
			};
		}
	}



	#region implemented abstract members of BarcodeBlockSet
	public Code93Encoder (int model) : base(model)
	{
	}

	internal override void Print (byte[] characters, BarcodeWidth barcodeWidth)
	{
		PrintWithModuleWidth (characters, barcodeWidth, false);
	}

	protected override byte[] EncodeBytes (byte[] characters)
	{
		// A null input is passed back as null rather than throwing.
		if (characters == null) {
			return null;
		}

		List<byte> data = new List<byte> ();

		// The leading '/' is already in the list when the check characters are computed, so they
		// cover it. The closing '/' is added afterwards and is not covered.
		data.Add ((byte)'/');
		foreach (byte character in characters) {
			byte[] transformedCharacter = ConvertToTransformedCharacter (character);

			// An empty result means the byte is above 0x7F, the only bytes the table lacks. The
			// whole encoding then fails with null.
			if (transformedCharacter.Length == 0) {
				return null;
			}

			data.AddRange (transformedCharacter);
		}
		data.AddRange (BarcodeChecksums.ComputeCode93CheckCharacters (data));
		data.Add ((byte)'/');

		return data.ToArray ();
	}

	protected override string Encode (byte[] characters)
	{
		StringBuilder parsedBarcodeData = new StringBuilder ();

		// Any value above 47 returns null. The trailing "A" is appended only after every byte has
		// mapped.
		foreach (byte data in (byte[])characters) {
			if (dictionaryCharset.ContainsKey ((int)data)) {
				string transformedData = dictionaryCharset[(int)data];
				parsedBarcodeData.Append (transformedData);
			} else {
				return null;
			}
		}
		parsedBarcodeData.Append (@"A");
		return parsedBarcodeData.ToString ();
	}

	protected override int[] ToBarPattern (byte[] source)
	{
		// For example, source {10, 11} becomes {128, 10, 11, 128}, and an empty source gives {128,
		// 128}.
		int[] destination = new int[source.Length + 2];

		destination[0] = 128;
		for (int sourceIndex = 0; sourceIndex < source.Length; sourceIndex++) {
			destination[sourceIndex + 1] = source[sourceIndex];
		}
		destination[destination.Length - 1] = 128;

		return destination;
	}

	protected override int GetModuleWidth (BarcodeWidth barcodeWidth)
	{
		return GetValueWithBarcodeWidth (barcodeWidth, dictionaryModuleWidth);
	}
	#endregion

	static byte[] ConvertToTransformedCharacter (byte source)
	{
		List<byte> destination = new List<byte> ();

		if (dictionaryTransformedCharacter.ContainsKey (source)) {
			int transformedCharacter = dictionaryTransformedCharacter[source];
			// Only four-digit table values produce a leading byte. The cast to byte stays in range
			// because the quotient is at most 46 and the remainder at most 35.
			if (100 <= transformedCharacter) {
				destination.Add ((byte)(transformedCharacter / 100));
			}
			destination.Add ((byte)(transformedCharacter % 100));
		}

		return destination.ToArray ();
	}
}
