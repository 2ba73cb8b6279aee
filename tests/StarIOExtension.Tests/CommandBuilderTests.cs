/*
 * Pins the exact bytes that each emulation's command builder writes. A test asks the factory for a
 * builder, appends commands, and compares the Commands bytes, rendered by Hex, with a spaced hex
 * string. The bitmap tests draw tiny images pixel by pixel, so the raster, band and feed bytes
 * they expect can be counted by hand. The customer display builder and the raw command buffer are
 * checked the same way through their own byte properties.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using MivaDex.StarIOExtension;
using Xunit;

namespace StarIOExtension.Tests
{
	public class CommandBuilderTests
	{
		/// <summary>
		/// Writes each byte as two uppercase hex digits and joins them with single spaces, so {
		/// 0x1B, 0x40 } gives "1B 40" and an empty array gives "". It is internal so that
		/// MelodyAndReplyTests can reuse it.
		/// </summary>
		internal static string Hex(byte[] bytes)
		{
			return string.Join(" ", bytes.Select(b => b.ToString("X2")));
		}

		static byte[] Ascii(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		/// <summary>
		/// Assert.IsType checks the exact runtime type and not a base type, so each emulation must
		/// map to exactly the builder class listed.
		/// </summary>
		[Theory]
		[InlineData(Emulation.StarPRNT, typeof(PrintCommandBuilder))]
		[InlineData(Emulation.StarPRNTL, typeof(PrintCommandBuilder))]
		[InlineData(Emulation.StarLine, typeof(FullCommandBuilder))]
		[InlineData(Emulation.EscPos, typeof(BitmapCommandBuilder))]
		[InlineData(Emulation.EscPosMobile, typeof(RasterCommandBuilder))]
		[InlineData(Emulation.StarGraphic, typeof(ReducedCommandBuilder))]
		public void FactoryHandsOutTheBuilderOfEachEmulation(Emulation emulation, Type builder)
		{
			Assert.IsType(builder, StarIoExt.CreateCommandBuilder(emulation));
		}

		[Fact]
		public void TextWithAlignmentAndUnderline()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarPRNT);
			builder.BeginDocument();
			builder.AppendAlignment(Ascii("AB"), AlignmentPosition.Center);
			builder.AppendUnderLine(Ascii("C"));
			builder.AppendLineFeed();
			builder.EndDocument();

			// The alignment is set before AB and set back after it, and the underline is switched
			// on and off around C, so no style is left on past its text. EndDocument adds nothing
			// here, because the string ends with the line feed's 0A.
			Assert.Equal("1B 40 1B 1D 61 31 41 42 1B 1D 61 30 1B 2D 01 43 1B 2D 00 0A", Hex(builder.Commands));
		}

		/// <summary>
		/// A single dot feed byte holds at most 255, so 300 dots become FF (255) plus 2D (45).
		/// StarGraphic instead writes three ASCII digits per command: 132 becomes 31 30 30 (100)
		/// and then 30 33 32 (032).
		/// </summary>
		[Theory]
		[InlineData(Emulation.StarPRNT, 300, "1B 49 FF 1B 49 2D")]
		[InlineData(Emulation.StarLine, 300, "1B 4A FF 1B 4A 2D")]
		[InlineData(Emulation.EscPos, 300, "1B 4A FF 1B 4A 2D")]
		[InlineData(Emulation.EscPosMobile, 300, "1B 4A FF 1B 4A 2D")]
		[InlineData(Emulation.StarGraphic, 132, "1B 2A 72 59 31 30 30 00 1B 2A 72 59 30 33 32 00")]
		public void UnitFeedUsesTheDotFeedOfEachDialect(Emulation emulation, int units, string expected)
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(emulation);
			builder.AppendUnitFeed(units);

			Assert.Equal(expected, Hex(builder.Commands));
		}

		[Fact]
		public void BarcodeInStarAndEscPosDialects()
		{
			ICommandBuilder star = StarIoExt.CreateCommandBuilder(Emulation.StarPRNT);
			star.AppendBarcode(Ascii("12345"), BarcodeSymbology.Code39, BarcodeWidth.Mode2, 40, true);
			ICommandBuilder escPos = StarIoExt.CreateCommandBuilder(Emulation.EscPos);
			escPos.AppendBarcode(Ascii("12345"), BarcodeSymbology.Code39, BarcodeWidth.Mode2, 40, true);

			// 0x28 is the height of 40 in both dialects. Star ends the data with 1E, while ESC/POS
			// puts the data length 05 ahead of the five digits.
			Assert.Equal("1B 62 34 32 32 28 31 32 33 34 35 1E", Hex(star.Commands));
			Assert.Equal("1D 48 32 1D 68 28 1D 77 03 1D 6B 45 05 31 32 33 34 35", Hex(escPos.Commands));
		}

		[Fact]
		public void QrCode()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarPRNT);
			builder.AppendQrCode(Ascii("AB"), QrCodeModel.No2, QrCodeLevel.M, 4);

			// After the model, level and cell size (04) settings, the data command carries its
			// length as two little-endian bytes, 02 00 for "AB". The print command comes last.
			Assert.Equal("1B 1D 79 53 30 02 1B 1D 79 53 31 01 1B 1D 79 53 32 04 1B 1D 79 44 31 00 02 00 41 42 1B 1D 79 50", Hex(builder.Commands));
		}

		[Fact]
		public void QrCodeFunctionParametersCountInBinary()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.EscPos);
			builder.AppendQrCode(Ascii("AB"), QrCodeModel.No2, QrCodeLevel.M, 4);

			// GS ( k pL pH: model (4 parameter bytes), level and cell size (3 each), store, print.
			Assert.Equal("1D 28 6B 04 00 31 41 32 00 1D 28 6B 03 00 31 45 31 1D 28 6B 03 00 31 43 04 "
				+ "1D 28 6B 05 00 31 50 30 41 42 1D 28 6B 03 00 31 51 30", Hex(builder.Commands));
		}

		[Fact]
		public void StarCode93DataIsSentAsGiven()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarPRNT);
			builder.AppendBarcode(Ascii("a%b\t"), BarcodeSymbology.Code93, BarcodeWidth.Mode2, 40, true);

			// Lowercase letters, % and a tab reach the output as 61 25 62 09, neither escaped nor
			// rejected.
			Assert.Equal("1B 62 37 32 32 28 61 25 62 09 1E", Hex(builder.Commands));
		}

		[Fact]
		public void Pdf417()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarPRNT);
			builder.AppendPdf417(Ascii("AB"), 0, 0, Pdf417Level.ECC2, 3, 2);

			// The data command again prefixes "AB" with its length as 02 00, little-endian.
			Assert.Equal("1B 1D 78 53 30 01 00 01 1B 1D 78 53 31 02 1B 1D 78 53 32 03 1B 1D 78 53 33 02 1B 1D 78 44 02 00 41 42 1B 1D 78 50", Hex(builder.Commands));
		}

		/// <summary>
		/// At one bit a pixel, row 0 packs to FF 00 and row 1 to 00 00, so a drawn row can be told
		/// from a blank one.
		/// </summary>
		static Bitmap TwoRows()
		{
			// 16 x 2: the left half of the first row is black, the rest white.
			Bitmap bitmap = new Bitmap(16, 2);
			for (int x = 0; x < 16; x++)
			{
				bitmap.SetPixel(x, 0, x < 8 ? Color.Black : Color.White);
				bitmap.SetPixel(x, 1, Color.White);
			}
			return bitmap;
		}

		[Fact]
		public void BitmapOutsideAndInsidePageMode()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarPRNT);
			builder.AppendBitmap(TwoRows(), false);
			string outside = Hex(builder.Commands);
			// Clear empties the collected bytes, so the page mode output below is compared on its
			// own.
			builder.Clear();
			builder.BeginPageMode(new Rectangle(0, 0, 300, 100), BitmapConverterRotation.Normal);
			builder.AppendPageModeVerticalAbsolutePosition(640);
			builder.AppendBitmap(TwoRows(), false);
			builder.EndPageMode();

			// Outside page mode: one run-length compressed raster block, then a one-dot feed for
			// the blank row. Inside: a 24-row ESC k band trimmed to one byte a row.
			Assert.Equal("1B 1D 58 01 01 00 01 00 02 00 00 00 00 00 FF 1B 49 01", outside);
			// 2C 01 and 64 00 are the rectangle's 300 and 100 as little-endian words, and 80 02 is
			// the vertical position 640 (0x280). The band is followed by a feed of 02, the
			// bitmap's two rows.
			Assert.Equal("1B 1D 50 30 1B 1D 50 32 30 1B 1D 50 33 00 00 00 00 2C 01 64 00 1B 1D 50 34 80 02 "
				+ "1B 6B 01 00 FF" + string.Concat(Enumerable.Repeat(" 00", 23)) + " 1B 49 02 1B 1D 50 37", Hex(builder.Commands));
		}

		[Fact]
		public void BitmapBlockEndingOnABlankRowHoldsOnlyTheRowsItCounts()
		{
			// 16 x 3: rows black, white, black.
			Bitmap bitmap = new Bitmap(16, 3);
			for (int x = 0; x < 16; x++)
			{
				bitmap.SetPixel(x, 0, Color.Black);
				bitmap.SetPixel(x, 1, Color.White);
				bitmap.SetPixel(x, 2, Color.Black);
			}
			// In the ESC/POS block header, 02 00 01 00 gives a width of two bytes and a height of
			// one row. So each block holds only its own row's FF FF, and the white middle row
			// becomes a one-dot feed in both dialects.
			ICommandBuilder escPos = StarIoExt.CreateCommandBuilder(Emulation.EscPos);
			escPos.AppendBitmap(bitmap, false);
			ICommandBuilder star = StarIoExt.CreateCommandBuilder(Emulation.StarPRNT);
			star.AppendBitmap(bitmap, false);

			// A one-row block, a one-dot feed for the blank row, then the last row's block.
			Assert.Equal("1D 76 30 00 02 00 01 00 FF FF 1B 4A 01 1D 76 30 00 02 00 01 00 FF FF", Hex(escPos.Commands));
			Assert.Equal("1B 1D 58 01 02 00 01 00 03 00 00 00 00 01 FF FF 1B 49 01 1B 1D 58 01 02 00 01 00 03 00 00 00 00 01 FF FF", Hex(star.Commands));
		}

		[Fact]
		public void EscPosPageModeBitmapFeedsItsBlankBand()
		{
			// 8 x 26: a blank 24-row band, then two black rows.
			Bitmap bitmap = new Bitmap(8, 26);
			for (int y = 0; y < 26; y++)
			{
				for (int x = 0; x < 8; x++)
				{
					bitmap.SetPixel(x, y, y < 24 ? Color.White : Color.Black);
				}
			}
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.EscPos);
			builder.BeginPageMode(new Rectangle(0, 0, 8, 26), BitmapConverterRotation.Normal);
			// Clear drops the bytes written by BeginPageMode but leaves the builder in page mode,
			// which is why the bitmap comes out as ESC * bands.
			builder.Clear();
			// Each of the eight columns is three bytes of a 24-dot band, top dot first. C0 sets
			// the band's top two dots, which are the black rows 24 and 25.
			builder.AppendBitmap(bitmap, false);

			// ESC J 24 for the blank band, then the ESC * 33 band and ESC J 2 for its two rows.
			Assert.Equal("1B 4A 18 1B 2A 21 08 00" + string.Concat(Enumerable.Repeat(" C0 00 00", 8)) + " 1B 4A 02", Hex(builder.Commands));
		}

		[Fact]
		public void StarGraphicCharacterSpaceWritesNothing()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarGraphic);
			builder.AppendCharacterSpace(3);

			// The StarGraphic builder takes the call but writes no bytes for it.
			Assert.Empty(builder.Commands);
		}

		[Fact]
		public void CutDrawerAndBuzzer()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarPRNT);
			builder.AppendCutPaper(CutPaperAction.PartialCutWithFeed);
			builder.AppendPeripheral(PeripheralChannel.No1);
			builder.AppendSound(SoundChannel.No2);

			// The partial cut with feed starts with a line feed (0A) ahead of its cut command.
			Assert.Equal("0A 1B 64 33 1B 07 14 14 07 1B 1D 19 11 32 0A 0A 1B 1D 19 12 32 01 00", Hex(builder.Commands));
		}

		[Fact]
		public void CustomerDisplayPassThrough()
		{
			IDisplayCommandBuilder display = StarIoExt.CreateDisplayCommandBuilder();
			display.AppendClearScreen();
			display.AppendSpecifiedPosition(3, 2);
			display.Append(Ascii("Hi"));

			// 0C is the count of wrapped bytes that follow: 4 for the clear, 6 for the position
			// and 2 for "Hi". The position call's arguments 3 and 2 appear in reverse order, as 02
			// ... 03.
			Assert.Equal("1B 1D 42 40 0C 00 1B 5B 32 4A 1B 5B 02 3B 03 48 48 69", Hex(display.PassThroughCommands));
		}

		[Fact]
		public void CustomerDisplayHomePosition()
		{
			IDisplayCommandBuilder display = StarIoExt.CreateDisplayCommandBuilder();
			display.AppendHomePosition();

			// Commands holds the bare command, without the 1B 1D 42 40 wrapper that
			// PassThroughCommands adds.
			Assert.Equal("1B 5B 48", Hex(display.Commands));
		}

		[Fact]
		public void RawBuffer()
		{
			IPrintCommandBuilder buffer = StarIoExt.CreateCommandBuffer();
			buffer.AppendBytes(0x41);
			buffer.AppendBytes(new byte[] { 0x42 });
			buffer.AppendCommandB3();

			// Single bytes and arrays are appended as given, and AppendCommandB3 adds its four
			// bytes after them.
			Assert.Equal("41 42 1B 1D 42 33", Hex(buffer.Bytes));
		}
	}
}
