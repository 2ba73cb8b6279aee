/*
 * Turns each CommandBuilderBase operation into bytes by handing the inherited CommandBytes list to
 * a static writer, one writer per operation. The builder declares no fields of its own, so the
 * buffer grows strictly in call order. The WithAbsolutePosition variants reuse the plain methods,
 * writing the position bytes before the symbol. Peripheral pulses and sounds go through
 * PeripheralCommands.WritePeripheralPulseTime and SoundCommands.WriteSoundPattern. QR codes go to
 * QrCodeCommands.WriteQrCodeUnsupported, whose body is empty. No call order is enforced here:
 * BeginDocument and EndDocument only append their bytes like any other method.
 */
using System.Drawing;
using MivaDex.StarIOExtension;

/// <summary>
/// Every override writes into the CommandBytes list inherited from CommandBuilderBase, and none of
/// them reads the list back.
/// </summary>
internal class FullCommandBuilder : CommandBuilderBase
{
	public override void BeginDocument()
	{
		DocumentCommands.WriteReset(CommandBytes);
	}

	public override void EndDocument()
	{
		BuzzerCommands.WriteDocumentStartNoOp(CommandBytes);
	}

	public override void AppendInitialization(InitializationType type)
	{
        InitializationCommands.WriteInitialize(CommandBytes, type);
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
		FontCommands.WriteFontPitch(CommandBytes, type);
	}

	public override void AppendCodePage(CodePageType type)
	{
		CodePageCommands.AppendCodePageUtf8(CommandBytes, type);
	}

	public override void AppendInternational(InternationalType type)
	{
		InternationalCommands.AppendInternationalCode(CommandBytes, type);
	}

	public override void AppendLineFeed()
	{
		LineFeedCommands.WriteLineFeedAlt(CommandBytes);
	}

	/// <summary>
	/// The line count goes out as ESC a n, which feeds n lines in the Star command set.
	/// </summary>
	public override void AppendLineFeed(int line)
	{
		LineFeedCommands.WriteLineFeedCount(CommandBytes, line);
	}

	public override void AppendUnitFeed(int unit)
	{
		UnitFeedCommands.WriteUnitFeed(CommandBytes, unit);
	}

	public override void AppendCharacterSpace(int space)
	{
		CharacterSpacingCommands.AppendCharacterSpacingDouble(CommandBytes, space);
	}

	public override void AppendLineSpace(int lineSpace)
	{
		LineSpacingCommands.WriteLineSpacingRaw(CommandBytes, lineSpace);
	}

	// Font style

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
		TextCommands.SetCharacterExpansionAndHighlight(CommandBytes, width, height);
	}

	public override void AppendUnderLine(bool underLine)
	{
		UnderlineCommands.WriteUnderline(CommandBytes, underLine);
	}

	public override void AppendLogo(LogoSize size, int number)
	{
        LogoCommands.PrintStoredLogo(CommandBytes, size, number);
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
		HorizontalTabCommands.WriteExtendedHorizontalTabs(CommandBytes, positions);
	}

	public override void AppendCutPaper(CutPaperAction action)
	{
		CutPaperCommands.WriteCutPaper(CommandBytes, action);
	}

	public override void AppendPeripheral(PeripheralChannel channel, int time)
	{
		// WritePeripheralPulseTime divides time by 10 and holds it to 1..127, so 200 becomes 20
		// and 5 becomes 1. That value is written twice, followed by BellByte for channel No1 or
		// SubstituteByte for No2.
		PeripheralCommands.WritePeripheralPulseTime(CommandBytes, channel, time);
	}

	public override void AppendSound(SoundChannel channel, int repeat, int driverTime, int delayTime)
	{
        // WriteSoundPattern holds repeat to 1..20 and sends driverTime and delayTime in truncated
        // units of 20, so 250 goes out as 12. The timing command is written before the repeat
        // command.
        SoundCommands.WriteSoundPattern(CommandBytes, channel, repeat, driverTime, delayTime);
	}

	public override void AppendBarcode(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
	{
		StarBarcodeEncoder.AppendBarcodeNoOp(CommandBytes, data, symbology, width, height, hri);
	}

	public override void AppendBarcodeWithAbsolutePosition(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, int position)
	{
		// The buffer is written strictly in call order, so the position bytes precede the barcode
		// bytes only because this call comes first; swapping the two calls would put the position
		// after the symbol.
		AppendAbsolutePosition(position);

		AppendBarcode(data, symbology, width, height, hri);
	}

	public override void AppendPdf417(byte[] data, int line, int column, Pdf417Level level, int module, int aspect)
	{
        Pdf417Commands.NoOpPdf417(CommandBytes, data, line, column, level, module, aspect);
	}

	public override void AppendPdf417WithAbsolutePosition(byte[] data, int line, int column, Pdf417Level level, int module, int aspect, int position)
	{
		// Same ordering as the barcode variant: position first, then the PDF417 symbol.
		AppendAbsolutePosition(position);

		AppendPdf417(data, line, column, level, module, aspect);
	}

	public override void AppendQrCode(byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
	{
        // WriteQrCodeUnsupported has an empty body, so this call leaves CommandBytes unchanged
        // whatever data, model, level or cell are passed, null data included.
        QrCodeCommands.WriteQrCodeUnsupported(CommandBytes, data, model, level, cell);
	}

	public override void AppendQrCodeWithAbsolutePosition(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position)
	{
		// Because AppendQrCode appends nothing, only the bytes from AppendAbsolutePosition reach
		// the buffer here.
		AppendAbsolutePosition(position);

		AppendQrCode(data, model, level, cell);
	}

	internal override void AppendBitmap(MonochromeRasterizer converter, int position, bool absolutePosition, bool compression)
	{
        // Internal, unlike the other overrides; all four arguments go to
        // RasterEncoder.WriteRasterRows8 unchanged.
        RasterEncoder.WriteRasterRows8(CommandBytes, converter, position, absolutePosition, compression);
	}

	public override void AppendBlackMark(BlackMarkType type)
	{
		BlackMarkCommands.AppendBlackMarkSelection(CommandBytes, type);
	}

	// Page mode
	public override void BeginPageMode(Rectangle rectangle, BitmapConverterRotation rotation)
	{
        RasterRectCommands.NoOpRasterRect(CommandBytes, rectangle, rotation);
	}

	public override void EndPageMode()
	{
        ControlCommands.NoOpControlByte(CommandBytes);
	}

	public override void AppendPageModeVerticalAbsolutePosition(int position)
	{
        PositionCommands2.NoOpAbsolutePosition(CommandBytes, position);
	}

	public override void AppendPageModeRotation(BitmapConverterRotation rotation)
	{
        RotationCommands.NoOpRotationText(CommandBytes, rotation);
	}


	// Feature
	public override void AppendTopMargin(int margin)
	{
        TopMarginCommands.WriteTopMargin(CommandBytes, margin);
	}

	public override void AppendPrintableArea(PrintableAreaType type)
	{
		PrintableAreaCommands.AppendPrintableArea(CommandBytes, type);
	}

	public override void AppendCjkUnifiedIdeographFont(params CjkUnifiedIdeographFont[] fonts)
	{
		CjkFontCommands.AppendCjkFontReset(CommandBytes, fonts);
	}

	public override void AppendHoldPrint(HoldPrintType type)
	{
		HoldPrintCommands.AppendHoldPrintReset(CommandBytes, type);
	}

	public override void AppendPaperPresentStatus(PaperPresentStatusType type)
	{
		PaperPresentCommands.WritePaperPresentStatusAlt(CommandBytes, type);
	}
}
