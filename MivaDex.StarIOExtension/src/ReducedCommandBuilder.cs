/*
 * Routes each builder call to a static writer that appends to the shared CommandBytes list, so the
 * bytes follow the order of calls, with one writer variant picked per feature for this printer
 * family. Most overrides pass their arguments through unchanged. The positioned barcode, PDF417
 * and QR methods hand the position straight to their writer, while the plain forms pass 0, so
 * neither calls AppendAbsolutePosition. QR codes go through WriteQrCodeBitmap, which draws the
 * code and emits raster lines. The two Append overloads return without touching CommandBytes.
 */
using System.Drawing;
using MivaDex.StarIOExtension;

/// <summary>
/// Builder for printers with a narrow command set: QR and PDF417 are drawn as bitmaps and many
/// styling calls write nothing.
/// </summary>
internal class ReducedCommandBuilder : CommandBuilderBase
{
	/// <summary>
	/// The document opens with WriteInitializeStatus, where the full builder writes a reset.
	/// </summary>
	public override void BeginDocument()
	{
		DocumentCommands.WriteInitializeStatus(CommandBytes);
	}

	/// <summary>
	/// The document closes with WriteBuzzer, a different writer from the one the full builder uses
	/// here.
	/// </summary>
	public override void EndDocument()
	{
		BuzzerCommands.WriteBuzzer(CommandBytes);
	}

	public override void AppendInitialization(InitializationType type)
	{
        InitializationCommands.WriteInitializeNoOp(CommandBytes, type);
	}

	/// <summary>
	/// Raw bytes are dropped, so callers cannot push custom commands through this builder.
	/// </summary>
	public override void Append(byte data)
	{
		return;
	}

	/// <summary>
	/// The array is never read, so a null or empty array needs no handling.
	/// </summary>
	public override void Append(byte[] data)
	{
		return;
	}

	public override void AppendFontStyle(FontStyleType type)
	{
		FontCommands.WriteFontSelectNoOp(CommandBytes, type);
	}

	public override void AppendCodePage(CodePageType type)
	{
		CodePageCommands.AppendCodePageNoop(CommandBytes, type);
	}

	public override void AppendInternational(InternationalType type)
	{
		InternationalCommands.AppendInternationalCodeReserved(CommandBytes, type);
	}

	public override void AppendLineFeed()
	{
		LineFeedCommands.WriteLineFeedNoOp(CommandBytes);
	}

	public override void AppendLineFeed(int line)
	{
		LineFeedCommands.WriteLineFeedCountNoOp(CommandBytes, line);
	}

	public override void AppendUnitFeed(int unit)
	{
		// Unit feed uses the Alt writer rather than the full builder's WriteUnitFeed.
		UnitFeedCommands.WriteUnitFeedAlt(CommandBytes, unit);
	}

	/// <summary>
	/// Text is dropped here, so character spacing writes nothing.
	/// </summary>
	public override void AppendCharacterSpace(int space)
	{
		CharacterSpacingCommands.AppendCharacterSpacingNoop(CommandBytes, space);
	}

	public override void AppendLineSpace(int lineSpace)
	{
		LineSpacingCommands.WriteSpacingNoOp(CommandBytes, lineSpace);
	}

	// Font style

	public override void AppendEmphasis(bool emphasis)
	{
		EmphasisCommands.WriteEmphasisNoOp(CommandBytes, emphasis);
	}

	public override void AppendInvert(bool invert)
	{
		InvertCommands.WriteInvertNoOp(CommandBytes, invert);
	}

	public override void AppendMultiple(int width, int height)
	{
		TextCommands.NoOpCharacterExpansion(CommandBytes, width, height);
	}

	public override void AppendUnderLine(bool underLine)
	{
		UnderlineCommands.WriteUnderlineAlt(CommandBytes, underLine);
	}

	public override void AppendLogo(LogoSize size, int number)
	{
        LogoCommands.NoOpLogoSlot(CommandBytes, size, number);
	}

	public override void AppendAbsolutePosition(int position)
	{
		PositionCommands.AppendNoOp(CommandBytes, position);
	}

	public override void AppendAlignment(AlignmentPosition position)
	{
		AlignmentCommands.AppendNoOp(CommandBytes, position);
	}

	public override void AppendHorizontalTabPosition(int[] positions)
	{
		// Tab stops go through the legacy writer, not the extended one the full builder uses.
		HorizontalTabCommands.WriteHorizontalTabsLegacy(CommandBytes, positions);
	}

	public override void AppendCutPaper(CutPaperAction action)
	{
		// Cutting goes through the writer that also feeds, so a caller adds no feed of its own
		// before the cut.
		CutPaperCommands.WriteCutPaperWithFeed(CommandBytes, action);
	}

	/// <summary>
	/// Same pulse writer as the full builder, with times in 10-unit steps up to 127.
	/// </summary>
	public override void AppendPeripheral(PeripheralChannel channel, int time)
	{
		// For example, 35 becomes 3 and anything under 20 becomes 1. A channel other than No1 or
		// No2 throws after four bytes are already in CommandBytes.
		PeripheralCommands.WritePeripheralPulseTime(CommandBytes, channel, time);
	}

	public override void AppendSound(SoundChannel channel, int repeat, int driverTime, int delayTime)
	{
        // Two commands go out per call, the pattern and then the repeat count. Repeat is held to
        // 1..20 and both times are cut to 20-unit steps, so a driverTime of 500 is sent as 25.
        SoundCommands.WriteSoundPattern(CommandBytes, channel, repeat, driverTime, delayTime);
	}

	public override void AppendBarcode(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
	{
		// Position 0 lets the plain and positioned barcode calls share one writer.
		StarBarcodeEncoder.AppendBarcodeBlocks(CommandBytes, data, symbology, width, height, hri, 0);
	}

	/// <summary>
	/// Position goes into the barcode writer itself, since the separate position command writes
	/// nothing here.
	/// </summary>
	public override void AppendBarcodeWithAbsolutePosition(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, int position)
	{
		StarBarcodeEncoder.AppendBarcodeBlocks(CommandBytes, data, symbology, width, height, hri, position);
	}

	public override void AppendPdf417(byte[] data, int line, int column, Pdf417Level level, int module, int aspect)
	{
		// PDF417 follows the barcode scheme: position 0 here, and the caller's position in the
		// positioned form.
		Pdf417Commands.PrintPdf417AsBitmap(CommandBytes, data, line, column, level, module, aspect, 0);
	}

	public override void AppendPdf417WithAbsolutePosition(byte[] data, int line, int column, Pdf417Level level, int module, int aspect, int position)
	{
		Pdf417Commands.PrintPdf417AsBitmap(CommandBytes, data, line, column, level, module, aspect, position);
	}

	public override void AppendQrCode(byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
	{
		// QR goes out as a raster image at position 0.
		QrCodeCommands.WriteQrCodeBitmap(CommandBytes, data, model, level, cell, 0);
	}

	public override void AppendQrCodeWithAbsolutePosition(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position)
	{
		// Null data, or a null bitmap from the generator, returns with nothing written. The cell
		// size is held to 2..8, so 1 becomes 2 and 12 becomes 8, and the raster lines always go
		// out with true as the last argument.
		QrCodeCommands.WriteQrCodeBitmap(CommandBytes, data, model, level, cell, position);
	}

	/// <summary>
	/// absolutePosition is not passed on; only position and compression reach the raster writer.
	/// </summary>
	internal override void AppendBitmap(MonochromeRasterizer converter, int position, bool absolutePosition, bool compression)
	{
		// compression fills the argument that WriteQrCodeBitmap always sets to true, so a plain
		// bitmap can be sent with false there.
		RasterEncoder.WriteRasterBitmapLines(CommandBytes, converter, position, compression);
	}

	public override void AppendBlackMark(BlackMarkType type)
	{
		BlackMarkCommands.AppendBlackMarkNoop(CommandBytes, type);
	}

	// Page mode
	public override void BeginPageMode(Rectangle rectangle, BitmapConverterRotation rotation)
	{
        RasterRectCommands.NoOpRotatedRect(CommandBytes, rectangle, rotation);
	}

	public override void EndPageMode()
	{
        ControlCommands.NoOpEndPageMode(CommandBytes);
	}

	public override void AppendPageModeVerticalAbsolutePosition(int position)
	{
		PositionCommands2.NoOpVerticalPosition(CommandBytes, position);
	}

	public override void AppendPageModeRotation(BitmapConverterRotation rotation)
	{
        RotationCommands.NoOpRotationCode(CommandBytes, rotation);
	}


	// Feature
	public override void AppendTopMargin(int margin)
	{
		TopMarginCommands.WriteTopMarginAlt(CommandBytes, margin);
	}

	public override void AppendPrintableArea(PrintableAreaType type)
	{
		// Printable area uses the same writer as the full builder, so both families get the same
		// bytes for it.
		PrintableAreaCommands.AppendPrintableArea(CommandBytes, type);
	}

	public override void AppendCjkUnifiedIdeographFont(params CjkUnifiedIdeographFont[] fonts)
	{
		CjkFontCommands.AppendCjkFontDefault(CommandBytes, fonts);
	}

	public override void AppendHoldPrint(HoldPrintType type)
	{
		HoldPrintCommands.AppendHoldPrintDisabled(CommandBytes, type);
	}

	public override void AppendPaperPresentStatus(PaperPresentStatusType type)
	{
		// Paper-present status uses the legacy writer, where the full builder uses the Alt
		// variant.
		PaperPresentCommands.WritePaperPresentStatusLegacy(CommandBytes, type);
	}
}
