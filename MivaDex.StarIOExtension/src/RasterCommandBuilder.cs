/*
 * Builds a command byte stream through the same CommandBuilderBase interface as
 * BitmapCommandBuilder, but picks a different writer for many of the calls, each of which appends
 * to the inherited CommandBytes buffer in call order. Document start is a bare reset, font style
 * and document end add nothing, cuts use the line-feed-based legacy form, and bitmaps go through a
 * single encoder that receives the page-mode flag as an argument. BeginPageMode, EndPageMode,
 * BeginDocument and AppendInitialization maintain that flag, and the absolute-position symbol
 * variants always write the position before the symbol.
 */
using System.Drawing;
using System.Drawing.Imaging;
using MivaDex.StarIOExtension;

internal class RasterCommandBuilder : CommandBuilderBase
{
    /// <summary>
    /// Set by BeginPageMode and cleared by EndPageMode, BeginDocument and AppendInitialization;
    /// here it is passed into the raster encoder rather than used to choose one.
    /// </summary>
    private bool pageMode = false;

    public override void BeginDocument()
    {
        // Writes only escape and 0x40, without the group-separator and file-separator sequences
        // that BitmapCommandBuilder adds at document start.
        DocumentCommands.WriteResetAlt(CommandBytes);
        pageMode = false;
    }
    public override void EndDocument()
    {
        // Appends nothing, because WriteDocumentEndNoOp has an empty body.
        BuzzerCommands.WriteDocumentEndNoOp(CommandBytes);
    }
    public override void AppendInitialization(InitializationType type)
    {
        // WriteInitializeAlt ignores the type and writes the same two bytes as BeginDocument.
        InitializationCommands.WriteInitializeAlt(CommandBytes, type);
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
        // The no-op writer leaves the buffer unchanged, so font style requests have no effect in
        // this builder.
        FontCommands.WriteFontModeNoOp(CommandBytes, type);
    }
    public override void AppendCodePage(CodePageType type)
    {
        CodePageCommands.AppendCodePageBasic(CommandBytes, type);
    }
    public override void AppendInternational(InternationalType type)
    {
        InternationalCommands.AppendInternationalCodeCompact(CommandBytes, type);
    }
    public override void AppendLineFeed()
    {
        LineFeedCommands.WriteLineFeed(CommandBytes);
    }
    public override void AppendLineFeed(int line)
    {
        // Same 0..255 clamp as the bitmap builder, and a count of 0 still writes the command.
        LineFeedCommands.WriteLineFeedLines(CommandBytes, line);
    }
    public override void AppendUnitFeed(int unit)
    {
        UnitFeedCommands.AppendUnitFeedSCII(CommandBytes, unit);
    }
    public override void AppendCharacterSpace(int space)
    {
        CharacterSpacingCommands.AppendCharacterSpacingRaw(CommandBytes, space);
    }
    public override void AppendLineSpace(int lineSpace)
    {
        // WriteLineSpacingLegacy writes exactly what WriteLineSpacing would: escape, 0x33 and the
        // value clamped to 0..127.
        LineSpacingCommands.WriteLineSpacingLegacy(CommandBytes, lineSpace);
    }
    public override void AppendEmphasis(bool emphasis)
    {
        // Emphasis and invert use the same writers as BitmapCommandBuilder, so those bytes match
        // across both builders.
        EmphasisCommands.WriteEmphasis(CommandBytes, emphasis);
    }
    public override void AppendInvert(bool invert)
    {
        InvertCommands.WriteReverseColor(CommandBytes, invert);
    }
    public override void AppendMultiple(int width, int height)
    {
        TextCommands.SetCharacterSize(CommandBytes, width, height);
    }
    public override void AppendUnderLine(bool underLine)
    {
        UnderlineCommands.AppendUnderLineSCII(CommandBytes, underLine);
    }
    public override void AppendLogo(LogoSize size, int number)
    {
        LogoCommands.FeedLines(CommandBytes, size, number);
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
        HorizontalTabCommands.WriteHorizontalTabsReserved(CommandBytes, positions);
    }
    public override void AppendCutPaper(CutPaperAction action)
    {
        // Gives four line feeds for the two with-feed actions and one for the others, followed by
        // the same tail, so full and partial cuts are not told apart here.
        CutPaperCommands.WriteCutPaperLegacy(CommandBytes, action);
    }
    public override void AppendPeripheral(PeripheralChannel channel, int time)
    {
        PeripheralCommands.WritePeripheralUnsupported(CommandBytes, channel, time);
    }
    public override void AppendSound(SoundChannel channel, int repeat, int driverTime, int delayTime)
    {
        SoundCommands.WriteSoundDisabled(CommandBytes, channel, repeat, driverTime, delayTime);
    }
    public override void AppendBarcode(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri)
    {
        StarBarcodeEncoder.AppendBarcodeWithText(CommandBytes, data, symbology, width, height, hri);
    }
    public override void AppendBarcodeWithAbsolutePosition(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, int position)
    {
        // The position comes first, and because both calls are virtual overrides, changing either
        // one changes this composite as well.
        AppendAbsolutePosition(position);
        AppendBarcode(data, symbology, width, height, hri);
    }
    public override void AppendPdf417(byte[] data, int line, int column, Pdf417Level level, int module, int aspect)
    {
        Pdf417Commands.PrintPdf417Legacy(CommandBytes, data, line, column, level, module, aspect);
    }
    public override void AppendPdf417WithAbsolutePosition(byte[] data, int line, int column, Pdf417Level level, int module, int aspect, int position)
    {
        AppendAbsolutePosition(position);
        AppendPdf417(data, line, column, level, module, aspect);
    }
    public override void AppendQrCode(byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
    {
        QrCodeCommands.WriteQrCodeLegacy(CommandBytes, data, model, level, cell);
    }
    public override void AppendQrCodeWithAbsolutePosition(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position)
    {
        AppendAbsolutePosition(position);
        AppendQrCode(data, model, level, cell);
    }
    internal override void AppendBitmap(MonochromeRasterizer converter, int position, bool absolutePosition, bool compression)
    {
        // One encoder serves both modes and receives pageMode directly, so any layout that depends
        // on the mode is decided inside RasterEncoder.
        RasterEncoder.WriteRasterBlockHeader(CommandBytes, converter, position, absolutePosition, compression, pageMode);
    }
    public override void AppendBlackMark(BlackMarkType type)
    {
        BlackMarkCommands.AppendBlackMarkNoopCompact(CommandBytes, type);
    }
    public override void BeginPageMode(Rectangle rectangle, BitmapConverterRotation rotation)
    {
        RasterRectCommands.SendRasterRect(CommandBytes, rectangle, rotation);

        // Set only after the rectangle bytes are written; from here on AppendBitmap passes true
        // until EndPageMode, BeginDocument or AppendInitialization runs.
        pageMode = true;
    }
    public override void EndPageMode()
    {
        ControlCommands.SendControlByte(CommandBytes);

        // Cleared after the closing control byte, so later bitmaps are encoded with pageMode
        // false.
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
        PrintableAreaCommands.AppendPrintableAreaReserved(CommandBytes, type);
    }
    public override void AppendCjkUnifiedIdeographFont(params CjkUnifiedIdeographFont[] fonts)
    {
        CjkFontCommands.AppendCjkFontDisabled(CommandBytes, fonts);
    }
    public override void AppendHoldPrint(HoldPrintType type)
    {
        HoldPrintCommands.AppendHoldPrintDefault(CommandBytes, type);
    }
    public override void AppendPaperPresentStatus(PaperPresentStatusType type)
    {
        PaperPresentCommands.WritePaperPresentStatusVariant(CommandBytes, type);
    }
}
