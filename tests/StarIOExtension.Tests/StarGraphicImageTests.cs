using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading;
using MivaDex.StarIOExtension;
using Xunit;
using ZXing;
using ZXing.Common;

namespace StarIOExtension.Tests
{
	/// <summary>
	/// StarGraphic draws barcodes, QR and PDF417 codes as raster rows; these read the rows back and
	/// decode them. The print-queue job monitor runs against the System.Printing stand-in.
	/// </summary>
	public class StarGraphicImageTests
	{
		static byte[] Ascii(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		/// <summary>
		/// The rows of StarGraphic commands ("b nL nH" + bytes, ESC * r Y ddd NUL for blank rows).
		/// </summary>
		static List<byte[]> Rows(byte[] commands)
		{
			var rows = new List<byte[]>();
			int i = 0;
			while (i < commands.Length)
			{
				if (commands[i] == 0x62)
				{
					int length = commands[i + 1] + commands[i + 2] * 256;
					rows.Add(commands.Skip(i + 3).Take(length).ToArray());
					i += 3 + length;
				}
				else
				{
					Assert.Equal("1B 2A 72 59", CommandBuilderTests.Hex(commands.Skip(i).Take(4).ToArray()));
					int blank = int.Parse(Encoding.ASCII.GetString(commands, i + 4, 3));
					rows.AddRange(Enumerable.Repeat(new byte[0], blank));
					i += 8;
				}
			}
			return rows;
		}

		/// <summary>
		/// Decodes the rows as an image with a white margin round it.
		/// </summary>
		static string Decode(List<byte[]> rows, BarcodeFormat format)
		{
			const int margin = 40;
			int width = rows.Max(row => row.Length) * 8 + 2 * margin;
			int height = rows.Count + 2 * margin;
			byte[] gray = Enumerable.Repeat((byte)255, width * height).ToArray();
			for (int y = 0; y < rows.Count; y++)
			{
				for (int x = 0; x < rows[y].Length * 8; x++)
				{
					if ((rows[y][x / 8] & (0x80 >> (x % 8))) != 0)
					{
						gray[(y + margin) * width + x + margin] = 0;
					}
				}
			}
			var reader = new BarcodeReaderGeneric { Options = { PossibleFormats = new[] { format }, TryHarder = true } };
			Result result = reader.Decode(new RGBLuminanceSource(gray, width, height, RGBLuminanceSource.BitmapFormat.Gray8));
			return result == null ? null : result.Text;
		}

		[Theory]
		[InlineData(BarcodeSymbology.Code39, "CODE-39 $/+%.", BarcodeFormat.CODE_39)]
		[InlineData(BarcodeSymbology.Code93, "Code93 x!", BarcodeFormat.CODE_93)]
		public void BarcodeIsDrawnAsRowsOfBars(BarcodeSymbology symbology, string data, BarcodeFormat format)
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarGraphic);
			builder.AppendBarcodeWithAbsolutePosition(Ascii(data), symbology, BarcodeWidth.Mode2, 40, false, 16);

			List<byte[]> rows = Rows(builder.Commands);
			Assert.Equal(40, rows.Count);
			Assert.All(rows, row => Assert.Equal(rows[0], row));
			// The bars start after the 16 dots of the position.
			Assert.Equal(new byte[] { 0, 0 }, rows[0].Take(2).ToArray());
			Assert.NotEqual(0, rows[0][2]);
			Assert.Equal(data, Decode(rows, format));
		}

		[Fact]
		public void BarcodeDataOutsideTheCharacterSetDrawsNothing()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarGraphic);
			builder.AppendBarcode(Ascii("abc"), BarcodeSymbology.Code39, BarcodeWidth.Mode2, 40, false);

			Assert.Empty(builder.Commands);
		}

		[Fact]
		public void QrCodeImageIsModulesTimesCell()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarGraphic);
			builder.AppendQrCode(Ascii("https://example.com/r/1"), QrCodeModel.No2, QrCodeLevel.M, 4);

			// 23 bytes at level M need version 2: 25 modules of 4 dots.
			List<byte[]> rows = Rows(builder.Commands);
			Assert.Equal(100, rows.Count);
			Assert.Equal(13, rows.Max(row => row.Length));
			Assert.Equal("https://example.com/r/1", Decode(rows, BarcodeFormat.QR_CODE));
		}

		[Fact]
		public void Pdf417ImageIsModulesTimesModuleAndAspect()
		{
			ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarGraphic);
			builder.AppendPdf417(Ascii("AB"), 6, 2, Pdf417Level.ECC2, 2, 3);

			// 6 rows of 3 modules, 2 dots a module; 2 data columns are (2 + 4) * 17 + 1 = 103 modules.
			List<byte[]> rows = Rows(builder.Commands);
			Assert.Equal(6 * 3 * 2, rows.Count);
			Assert.Equal((103 * 2 + 7) / 8, rows.Max(row => row.Length));
			Assert.Equal("AB", Decode(rows, BarcodeFormat.PDF_417));
		}

		[Fact]
		public void JobMonitorSignalsAddedRemovedAndAllCompleted()
		{
			PrintQueue queue = new PrintServer().InstallPrintQueue("TSP", "IP_127.0.0.1");
			// The monitor's port prefixes are hidden strings; the port name is built from the same
			// lookup the monitor makes.
			var monitor = new StarPrintPortJobMonitor(ResourceStrings.Lookup(9785) + "127.0.0.1");
			var events = new List<string>();
			var changed = new AutoResetEvent(false);
			monitor.PrintQueueJobIsAdded += (s, e) => { events.Add("added"); changed.Set(); };
			monitor.PrintQueueJobIsRemoved += (s, e) => { events.Add("removed"); changed.Set(); };
			monitor.PrintQueueAllJobsAreCompleted += (s, e) => { events.Add("completed"); changed.Set(); };
			Assert.True(monitor.Start());
			try
			{
				PrintSystemJobInfo first = queue.AddJob("first");
				Assert.True(changed.WaitOne(5000));
				PrintSystemJobInfo second = queue.AddJob("second");
				Assert.True(changed.WaitOne(5000));
				first.Cancel();
				Assert.True(changed.WaitOne(5000));
				Assert.Equal(1, monitor.JobCount);
				second.Cancel();
				Assert.True(changed.WaitOne(5000));
			}
			finally
			{
				Assert.True(monitor.Stop());
			}

			Assert.Equal(new[] { "added", "added", "removed", "completed" }, events);
			Assert.Equal(0, monitor.JobCount);
		}
	}
}
