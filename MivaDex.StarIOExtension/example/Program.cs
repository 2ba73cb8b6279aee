/*
 * Writes one sample receipt for each Emulation value, so the command bytes of each emulation can
 * be compared. Main draws one logo, which every pass shares and which is disposed after the loop.
 * It hands a fresh builder to BuildReceipt, which appends the same steps in a fixed order between
 * BeginDocument and EndDocument and returns Commands. Each result overwrites
 * receipt_<emulation>.bin in the folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using MivaDex.StarIOExtension;

/// <summary>
/// The library's example: builds one receipt per emulation through StarIoExt, writes each to
/// receipt_&lt;emulation&gt;.bin in the folder given (default: the current one) and shows the
/// start of the bytes as hex.
/// </summary>
static class Program
{
	static void Main(string[] args)
	{
		string folder = args.Length > 0 ? args[0] : ".";

		using (Bitmap logo = CreateLogo())
		{
			foreach (Emulation emulation in Enum.GetValues(typeof(Emulation)))
			{
				byte[] commands = BuildReceipt(StarIoExt.CreateCommandBuilder(emulation), logo);
				string path = Path.Combine(folder, "receipt_" + emulation + ".bin");
				File.WriteAllBytes(path, commands);

				// Only the first 32 bytes are shown as hex, and " ..." marks that there are more.
				string hex = string.Join(" ", commands.Take(32).Select(b => b.ToString("X2")));
				Console.WriteLine("{0,-12} {1,6} bytes -> {2}", emulation, commands.Length, path);
				Console.WriteLine("             {0}{1}", hex, commands.Length > 32 ? " ..." : "");
			}
		}
	}

	static byte[] BuildReceipt(ICommandBuilder builder, Bitmap logo)
	{
		builder.BeginDocument();
		builder.AppendBitmapWithAlignment(logo, false, AlignmentPosition.Center);
		builder.AppendAlignment(AlignmentPosition.Center);
		builder.AppendLineFeed(Encoding.ASCII.GetBytes("Example Store"));
		builder.AppendLineFeed(Encoding.ASCII.GetBytes("Coffee  3.50"));
		// Left alignment is restored after the text, while the barcode and QR code carry their own
		// alignment.
		builder.AppendAlignment(AlignmentPosition.Left);
		builder.AppendBarcodeWithAlignment(Encoding.ASCII.GetBytes("12345"), BarcodeSymbology.Code39, BarcodeWidth.Mode2, 40, true, AlignmentPosition.Center);
		builder.AppendQrCodeWithAlignment(Encoding.ASCII.GetBytes("https://example.com/r/1"), QrCodeModel.No2, QrCodeLevel.M, 4, AlignmentPosition.Center);
		builder.AppendUnitFeed(32);
		builder.AppendCutPaper(CutPaperAction.PartialCutWithFeed);
		builder.AppendPeripheral(PeripheralChannel.No1);
		builder.EndDocument();
		return builder.Commands;
	}

	static Bitmap CreateLogo()
	{
		Bitmap bitmap = new Bitmap(64, 32);
		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			graphics.Clear(Color.White);
			// The 32-dot circle starts at x 16, so it is centred in the 64-dot width. The 8-dot
			// white bar from x 28 is also centred and leaves a hole.
			graphics.FillEllipse(Brushes.Black, 16, 0, 32, 32);
			graphics.FillRectangle(Brushes.White, 28, 8, 8, 16);
		}
		return bitmap;
	}
}
