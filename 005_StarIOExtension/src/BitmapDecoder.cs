using System.Drawing;
using MivaDex.StarIOExtension;

/// <summary>
/// Placeholder so the library compiles: the QR and PDF417 images drawn for the StarGraphic
/// builder are made by the barcode generator, which is not part of this library yet. Both return
/// null, and the callers then write nothing.
/// </summary>
internal static class BitmapDecoder
{
	public static Bitmap CreateQrCodeBitmap(byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
	{
		return null;
	}

	public static Bitmap uu(byte[] data, int xSize, int ySize, Pdf417Level level, int rows, int columns)
	{
		return null;
	}
}
