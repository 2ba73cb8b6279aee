/*
 * Translates the builder's generic Append calls into bytes by handing each one to a static writer
 * that appends to the inherited CommandBytes buffer, so the output is the concatenation of the
 * calls in the order they are made. BeginDocument and AppendInitialization clear the pageMode
 * flag, BeginPageMode sets it and EndPageMode clears it again, and AppendBitmap reads it to choose
 * between two raster encoders. The absolute-position variants for barcodes, PDF417 and QR codes
 * are built from two other overrides, so the position bytes always come before the symbol bytes.
 * EndDocument appends nothing.
 */
using System.Drawing;
using System.Drawing.Imaging;
using MivaDex.StarIOExtension;

internal class BitmapCommandBuilder : CommandBuilderBase
{
    /// <summary>
    /// True from BeginPageMode until the next EndPageMode, BeginDocument or AppendInitialization;
    /// AppendBitmap is the only reader.
    /// </summary>
    private bool pageMode = false;

    public override void BeginDocument()
    {
        // Writes a reset, then a group-separator sequence with two parameter bytes, then a
        // file-separator sequence; AppendInitialization writes the same bytes without the middle
        // group-separator sequence.
        DocumentCommands.WriteStartDocument(CommandBytes);
        // Clearing the flag here means a document started while an earlier one was still in page
        // mode encodes its bitmaps with the non-page-mode writer.
        pageMode = false;
    }
    public override void EndDocument()
    {
        // WriteDocumentEndNoOp has an empty body, so any trailing feed or cut has to come from
        // earlier Append calls.
        BuzzerCommands.WriteDocumentEndNoOp(CommandBytes);
    }
    public override void AppendInitialization(InitializationType type)
    {
        // WriteInitializeWithCut ignores the type, so every InitializationType yields the same
        // five bytes.
        InitializationCommands.WriteInitializeWithCut(CommandBytes, type);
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
        // Writes escape, 0x4D and then 0 for FontStyleType.A or 1 for B; any other value throws
        // KeyNotFoundException from the lookup.
        FontCommands.WriteFontMode(CommandBytes, type);
    }
    public override void AppendCodePage(CodePageType type)
    {
        CodePageCommands.AppendCodePageSimple(CommandBytes, type);
    }
    public override void AppendInternational(InternationalType type)
    {
        InternationalCommands.AppendInternationalCodeLegacy(CommandBytes, type);
    }
    public override void AppendLineFeed()
    {
        LineFeedCommands.WriteLineFeed(CommandBytes);
    }
    public override void AppendLineFeed(int line)
    {
        // Clamps the count to 0..255 and writes the three-byte command even for 0; for example,
        // 300 is sent as 0xFF and -2 as 0.
        LineFeedCommands.WriteLineFeedLines(CommandBytes, line);
    }
    public override void AppendUnitFeed(int unit)
    {
        UnitFeedCommands.AppendUnitFeedTSP(CommandBytes, unit);
    }
    public override void AppendCharacterSpace(int space)
    {
        CharacterSpacingCommands.AppendCharacterSpacingRaw(CommandBytes, space);
    }
    public override void AppendLineSpace(int lineSpace)
    {
        // Clamps to 0..127 before writing escape, 0x33 and the value, so 200 is sent as 0x7F.
        LineSpacingCommands.WriteLineSpacing(CommandBytes, lineSpace);
    }
    public override void AppendEmphasis(bool emphasis)
    {
        // Three-byte form with a 0x01 or 0x00 parameter, not the two-byte
        // EmphasisCommands.WriteEmphasisFlag form.
        EmphasisCommands.WriteEmphasis(CommandBytes, emphasis);
    }
    public override void AppendInvert(bool invert)
    {
        // Group-separator form with a 0/1 parameter, not the two-byte escape form of
        // InvertCommands.WriteInvert.
        InvertCommands.WriteReverseColor(CommandBytes, invert);
    }
    public override void AppendMultiple(int width, int height)
    {
        TextCommands.SetCharacterSize(CommandBytes, width, height);
    }
    public override void AppendUnderLine(bool underLine)
    {
        UnderlineCommands.AppendUnderLineTSP(CommandBytes, underLine);
    }
    public override void AppendLogo(LogoSize size, int number)
    {
        LogoCommands.PrintLogoByKey(CommandBytes, size, number);
    }
    public override void AppendAbsolutePosition(int position)
    {
        PositionCommands.AppendAbsolutePosition(CommandBytes, position);
    }
    public override void AppendAlignment(AlignmentPosition position)
    {
        AlignmentCommands.AppendAlignmentCompact(CommandBytes, position);
    }
    public override void AppendHorizontalTabPosition(int[] positions)
    {
        HorizontalTabCommands.WriteCompactHorizontalTabs(CommandBytes, positions);
    }
    public override void AppendCutPaper(CutPaperAction action)
    {
        // Writes a line feed, then group separator, 0x56, the action byte and a trailing zero;
        // PartialCutWithFeed, for example, gives 0x0A 0x1D 0x56 0x42 0x00.
        CutPaperCommands.WriteCutPaperExtended(CommandBytes, action);
    }
    public override void AppendPeripheral(PeripheralChannel channel, int time)
    {
        PeripheralCommands.WritePeripheralPulse(CommandBytes, channel, time);
    }
    public override void AppendSound(SoundChannel channel, int repeat, int driverTime, int delayTime)
    {
        SoundCommands.WriteSoundPatternCopy(CommandBytes, channel, repeat, driverTime, delayTime);
    }
    public override void AppendBarcode(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
    {
        StarBarcodeEncoder.AppendBarcodeClamped(CommandBytes, data, symbology, width, height, hri);
    }
    public override void AppendBarcodeWithAbsolutePosition(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, int position)
    {
        // The position is written first so that it comes before the barcode bytes; both calls are
        // virtual overrides, so changing either one also changes this composite.
        AppendAbsolutePosition(position);
        AppendBarcode(data, symbology, width, height, hri);
    }
    public override void AppendPdf417(byte[] data, int line, int column, Pdf417Level level, int module, int aspect)
    {
        Pdf417Commands.PrintPdf417Graphic(CommandBytes, data, line, column, level, module, aspect);
    }
    public override void AppendPdf417WithAbsolutePosition(byte[] data, int line, int column, Pdf417Level level, int module, int aspect, int position)
    {
        // Same position-before-symbol order as the barcode variant.
        AppendAbsolutePosition(position);
        AppendPdf417(data, line, column, level, module, aspect);
    }
    public override void AppendQrCode(byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
    {
        QrCodeCommands.WriteQrCodeFunction(CommandBytes, data, model, level, cell);
    }
    public override void AppendQrCodeWithAbsolutePosition(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position)
    {
        AppendAbsolutePosition(position);
        AppendQrCode(data, model, level, cell);
    }
    internal override void AppendBitmap(MonochromeRasterizer converter, int position, bool absolutePosition, bool compression)
    {
        // The flag follows call order, not the rectangle, so a bitmap appended just before
        // BeginPageMode still goes through the grouped writer.
        if (!pageMode)
        {
            RasterEncoder.WriteRasterBytesGrouped(CommandBytes, converter, position, absolutePosition, compression);
        }
        else
        {
            RasterEncoder.WriteRasterRows24(CommandBytes, converter, position, absolutePosition, compression);
        }
    }
    public override void AppendBlackMark(BlackMarkType type)
    {
        BlackMarkCommands.AppendBlackMarkSelectionCompact(CommandBytes, type);
    }
    public override void BeginPageMode(Rectangle rectangle, BitmapConverterRotation rotation)
    {
        RasterRectCommands.SendRasterRect(CommandBytes, rectangle, rotation);

        // Set only after the rectangle bytes are in the buffer, so bitmaps appended from here on
        // use WriteRasterRows24.
        pageMode = true;
    }
    public override void EndPageMode()
    {
        ControlCommands.SendControlByte(CommandBytes);

        // Cleared after the closing control byte; later bitmaps go back to
        // WriteRasterBytesGrouped.
        pageMode = false;
    }
    public override void AppendPageModeVerticalAbsolutePosition(int position)
    {
        PositionCommands2.SetAbsolutePosition(CommandBytes, position);
    }
    public override void AppendPageModeRotation(BitmapConverterRotation rotation)
    {
        RotationCommands.SendRotationText(CommandBytes, rotation);
    }
    public override void AppendTopMargin(int margin)
    {
        TopMarginCommands.AppendTopMarginTSP(CommandBytes, margin);
    }
    public override void AppendPrintableArea(PrintableAreaType type)
    {
        PrintableAreaCommands.AppendPrintableAreaAlt(CommandBytes, type);
    }
    public override void AppendCjkUnifiedIdeographFont(params CjkUnifiedIdeographFont[] fonts)
    {
        CjkFontCommands.AppendCjkFontDisabled(CommandBytes, fonts);
    }
    public override void AppendHoldPrint(HoldPrintType type)
    {
        HoldPrintCommands.AppendHoldPrintEnabled(CommandBytes, type);
    }
    public override void AppendPaperPresentStatus(PaperPresentStatusType type)
    {
        PaperPresentCommands.WritePaperPresentStatusExtended(CommandBytes, type);
    }
}
