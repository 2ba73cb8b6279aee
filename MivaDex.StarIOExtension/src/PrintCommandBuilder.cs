/*
 * Implements the command builder by forwarding each call to a static writer that appends to the
 * inherited CommandBytes buffer, so bytes appear in call order. The only state it keeps is
 * pageMode. BeginDocument, AppendInitialization and EndPageMode clear it, BeginPageMode sets it,
 * and AppendBitmap reads it to pick one of two raster encoders. The WithAbsolutePosition variants
 * emit the position command immediately before the symbol command.
 */
using System.Drawing;
using MivaDex.StarIOExtension;

internal class PrintCommandBuilder : CommandBuilderBase
{
	/// <summary>
	/// True from BeginPageMode until the next EndPageMode, BeginDocument or AppendInitialization; a
	/// new instance starts with it false.
	/// </summary>
	bool pageMode;

	public override void BeginDocument()
	{
		// The reset bytes go out first and the flag is then cleared. This way a builder left in
		// page mode starts its next document with bitmaps using the block encoder.
		DocumentCommands.WriteReset(CommandBytes);
		pageMode = false;
	}

	public override void EndDocument()
	{
		BuzzerCommands.WriteDocumentStartNoOp(CommandBytes);
	}

	public override void AppendInitialization(InitializationType type)
	{
		// Initialization also counts as leaving page mode, so later AppendBitmap calls use the
		// block encoder.
		InitializationCommands.WriteInitialize(CommandBytes, type);
		pageMode = false;
	}

	public override void Append(byte data)
	{
		ByteWriter.WriteByte(CommandBytes, data);
	}

	public override void Append(byte[] data)
	{
		ByteWriter.WriteBytes(CommandBytes, data);
	}

	public override void AppendFontStyle(FontStyleType type)
	{
		FontCommands.WriteFontSelect(CommandBytes, type);
	}

	public override void AppendCodePage(CodePageType type)
	{
		CodePageCommands.AppendCodePageWithTable(CommandBytes, type);
	}

	public override void AppendInternational(InternationalType type)
	{
		// Uses the full table, so Legal is sent as 64 and Ireland as 14.
		InternationalCommands.AppendInternationalCode(CommandBytes, type);
	}

	public override void AppendLineFeed()
	{
		LineFeedCommands.WriteLineFeedAlt(CommandBytes);
	}

	public override void AppendLineFeed(int line)
	{
		LineFeedCommands.WriteLineFeedCount(CommandBytes, line);
	}

	public override void AppendUnitFeed(int unit)
	{
		UnitFeedCommands.AppendUnitFeed(CommandBytes, unit);
	}

	public override void AppendCharacterSpace(int space)
	{
		CharacterSpacingCommands.AppendCharacterSpacing(CommandBytes, space);
	}

	public override void AppendLineSpace(int lineSpace)
	{
		LineSpacingCommands.WriteSpacingStandard(CommandBytes, lineSpace);
	}

	public override void AppendEmphasis(bool emphasis)
	{
		EmphasisCommands.WriteEmphasisFlag(CommandBytes, emphasis);
	}

	public override void AppendInvert(bool invert)
	{
		InvertCommands.WriteInvert(CommandBytes, invert);
	}

	public override void AppendMultiple(int width, int height)
	{
		TextCommands.SetCharacterExpansion(CommandBytes, width, height);
	}

	public override void AppendUnderLine(bool underLine)
	{
		UnderlineCommands.AppendUnderline(CommandBytes, underLine);
	}

	public override void AppendLogo(LogoSize size, int number)
	{
		LogoCommands.PrintLogoByKeyCode(CommandBytes, size, number);
	}

	public override void AppendAbsolutePosition(int position)
	{
		PositionCommands.AppendPrintPosition(CommandBytes, position);
	}

	public override void AppendAlignment(AlignmentPosition position)
	{
		AlignmentCommands.AppendAlignment(CommandBytes, position);
	}

	public override void AppendHorizontalTabPosition(int[] positions)
	{
		// Uses the 16-stop writer. Positions are clamped to 1..255 and de-duplicated, and only the
		// sixteen lowest remain.
		HorizontalTabCommands.WriteHorizontalTabs(CommandBytes, positions);
	}

	public override void AppendCutPaper(CutPaperAction action)
	{
		CutPaperCommands.WriteCutPaper(CommandBytes, action);
	}

	public override void AppendPeripheral(PeripheralChannel channel, int time)
	{
		PeripheralCommands.WritePeripheralPulseTime(CommandBytes, channel, time);
	}

	public override void AppendSound(SoundChannel channel, int repeat, int driverTime, int delayTime)
	{
		SoundCommands.WriteSoundPattern(CommandBytes, channel, repeat, driverTime, delayTime);
	}

	public override void AppendBarcode(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
	{
		StarBarcodeEncoder.AppendBarcode(CommandBytes, data, symbology, width, height, hri);
	}

	public override void AppendBarcodeWithAbsolutePosition(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, int position)
	{
		// The position bytes must precede the barcode bytes in the buffer; swapping these calls
		// would position whatever follows instead.
		AppendAbsolutePosition(position);
		AppendBarcode(data, symbology, width, height, hri);
	}

	public override void AppendPdf417(byte[] data, int line, int column, Pdf417Level level, int module, int aspect)
	{
		Pdf417Commands.PrintPdf417Star(CommandBytes, data, line, column, level, module, aspect);
	}

	public override void AppendPdf417WithAbsolutePosition(byte[] data, int line, int column, Pdf417Level level, int module, int aspect, int position)
	{
		AppendAbsolutePosition(position);
		AppendPdf417(data, line, column, level, module, aspect);
	}

	public override void AppendQrCode(byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
	{
		QrCodeCommands.WriteQrCodeData(CommandBytes, data, model, level, cell);
	}

	public override void AppendQrCodeWithAbsolutePosition(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position)
	{
		AppendAbsolutePosition(position);
		AppendQrCode(data, model, level, cell);
	}

	internal override void AppendBitmap(MonochromeRasterizer converter, int position, bool absolutePosition, bool compression)
	{
		// Outside page mode bitmaps go through WriteRasterBlocksCompressed, and inside it through
		// WriteRasterRowsPacked. Both receive the same converter, position, absolutePosition and
		// compression arguments.
		if (!pageMode)
		{
			RasterEncoder.WriteRasterBlocksCompressed(CommandBytes, converter, position, absolutePosition, compression);
		}
		else
		{
			RasterEncoder.WriteRasterRowsPacked(CommandBytes, converter, position, absolutePosition, compression);
		}
	}

	public override void AppendBlackMark(BlackMarkType type)
	{
		BlackMarkCommands.AppendBlackMarkSettings(CommandBytes, type);
	}

	public override void BeginPageMode(Rectangle rectangle, BitmapConverterRotation rotation)
	{
		// The rectangle and rotation command is written before the flag is set. Every AppendBitmap
		// call after this uses the page-mode encoder until the flag is cleared.
		RasterRectCommands.SendRotatedRasterRect(CommandBytes, rectangle, rotation);
		pageMode = true;
	}

	public override void EndPageMode()
	{
		// Clearing the flag after the end command sends later bitmaps back to the block encoder.
		ControlCommands.SendEndPageMode(CommandBytes);
		pageMode = false;
	}

	public override void AppendPageModeVerticalAbsolutePosition(int position)
	{
		PositionCommands2.SetVerticalPosition(CommandBytes, position);
	}

	public override void AppendPageModeRotation(BitmapConverterRotation rotation)
	{
		RotationCommands.SendRotationCode(CommandBytes, rotation);
	}

	public override void AppendTopMargin(int margin)
	{
		TopMarginCommands.AppendTopMargin(CommandBytes, margin);
	}

	public override void AppendPrintableArea(PrintableAreaType type)
	{
		PrintableAreaCommands.AppendPrintableArea(CommandBytes, type);
	}

	public override void AppendCjkUnifiedIdeographFont(params CjkUnifiedIdeographFont[] fonts)
	{
		CjkFontCommands.AppendCjkFont(CommandBytes, fonts);
	}

	public override void AppendHoldPrint(HoldPrintType type)
	{
		HoldPrintCommands.AppendHoldPrintNone(CommandBytes, type);
	}

	public override void AppendPaperPresentStatus(PaperPresentStatusType type)
	{
		PaperPresentCommands.WritePaperPresentStatus(CommandBytes, type);
	}
}
