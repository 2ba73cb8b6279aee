/*
 * Collects printer command bytes in one growing list that concrete subclasses fill by implementing
 * the abstract append methods, while this class supplies the shared convenience overloads. Most
 * data-taking wrappers bracket the data: they switch a style or alignment on, append the data,
 * then emit a reset, so the setting stops after that data. All public bitmap overloads build a
 * MonochromeRasterizer and funnel into the single internal AppendBitmap, filling in defaults for
 * omitted arguments. Commands reads the buffer at any point and Clear empties it, so one builder
 * can be reused for several jobs.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MivaDex.StarIOExtension;

/// <summary>
/// Abstract class that can use convert to StarPrinter command.
/// </summary>
internal abstract class CommandBuilderBase : ICommandBuilder
{
    // Field
    protected List<byte> CommandBytes;

    // Property
    public byte[] Commands
    {
        get
        {
            // ToArray copies the list, so a caller changing the returned array leaves the buffer
            // untouched, and later appends do not show up in an array already returned.
            return CommandBytes.ToArray();
        }
    }

    // Constructor
    public CommandBuilderBase()
    {
        // The list exists before any subclass constructor body runs, so subclasses can append
        // bytes as soon as they are constructed.
        CommandBytes = new List<byte>();
    }

    // Method
    public void Clear()
    {
        // Only empties the buffer and emits no command, so any printer state set by earlier bytes
        // is simply dropped from the next Commands result.
        CommandBytes.Clear();
    }

    /// @cond PrinterCommand

    // Others

    public abstract void BeginDocument();
    public abstract void EndDocument();

    public void AppendRaw(byte data)
    {
        // Writes straight to the buffer through ByteWriter, not through the subclass's Append
        // override, so the byte goes out exactly as given.
        ByteWriter.WriteByte(CommandBytes, data);
    }

    public void AppendRaw(byte[] data)
    {
        // Like the single-byte overload, this skips Append and adds the array unchanged.
        ByteWriter.WriteBytes(CommandBytes, data);
    }

    // Character

    public abstract void AppendInitialization(InitializationType type);
    public abstract void Append(byte data);
    public abstract void Append(byte[] data);

    /// <summary>
    /// The data is appended through Append, then the subclass's line feed follows, so the text and
    /// its feed stay in that order.
    /// </summary>
    public void AppendLineFeed(byte[] data)
    {
        Append(data);
        AppendLineFeed();
    }

    public void AppendLineFeed(byte[] data, int line)
    {
        Append(data);
        AppendLineFeed(line);
    }

    public void AppendUnitFeed(byte[] data, int unit)
    {
        Append(data);
        AppendUnitFeed(unit);
    }

    public abstract void AppendFontStyle(FontStyleType type);
    public abstract void AppendCodePage(CodePageType type);
    public abstract void AppendInternational(InternationalType type);

    public abstract void AppendLineFeed();
    public abstract void AppendLineFeed(int line);
    public abstract void AppendUnitFeed(int unit);
    public abstract void AppendCharacterSpace(int space);
    public abstract void AppendLineSpace(int lineSpace);

    public void AppendEmphasis(byte[] data)
    {
        // Emphasis is turned off afterwards, not restored, so if it was already on before this
        // call it ends up off.
        AppendEmphasis(true);
        Append(data);
        AppendEmphasis(false);
    }

    public void AppendInvert(byte[] data)
    {
        // Same on/data/off bracket as emphasis, so inversion is also left off after the data.
        AppendInvert(true);
        Append(data);
        AppendInvert(false);
    }

    public void AppendMultiple(byte[] data, int width, int height)
    {
        // Reset is to 1 by 1, not to the earlier size, so both dimensions return to normal even if
        // only one was changed.
        AppendMultiple(width, height);
        Append(data);
        AppendMultiple(1, 1);
    }

    public void AppendMultipleHeight(int height)
    {
        // Width is forced to 1, so calling this drops any wider setting made earlier.
        AppendMultiple(1, height);
    }

    public void AppendMultipleHeight(byte[] data, int height)
    {
        AppendMultipleHeight(height);
        Append(data);
        // AppendMultipleHeight(1) becomes AppendMultiple(1, 1). For example,
        // AppendMultipleWidth(2) followed by AppendMultipleHeight(data, 3) emits (1, 3), so the
        // data prints at width 1 and the reset is 1 by 1.
        AppendMultipleHeight(1);
    }

    public void AppendMultipleWidth(int width)
    {
        AppendMultiple(width, 1);
    }

    public void AppendMultipleWidth(byte[] data, int width)
    {
        // Mirror of the height case: height is forced to 1 both before and after the data.
        AppendMultipleWidth(width);
        Append(data);
        AppendMultipleWidth(1);
    }

    public void AppendUnderLine(byte[] data)
    {
        // Underline is switched off after the data, whatever its state was before the call.
        AppendUnderLine(true);
        Append(data);
        AppendUnderLine(false);
    }

    public abstract void AppendEmphasis(bool emphasis);
    public abstract void AppendInvert(bool invert);
    public abstract void AppendMultiple(int width, int height);
    public abstract void AppendUnderLine(bool underLine);

    // Logo

    public abstract void AppendLogo(LogoSize size, int number);

    // Alignment

    public void AppendAbsolutePosition(byte[] data, int position)
    {
        // Unlike the style wrappers, nothing here emits a command after the data.
        AppendAbsolutePosition(position);
        Append(data);
    }

    public abstract void AppendAbsolutePosition(int position);

    public void AppendAlignment(byte[] data, AlignmentPosition position)
    {
        AppendAlignment(position);
        Append(data);
        // Alignment is reset to Left, not to whatever was set before, so a caller who wanted
        // another alignment must set it again.
        AppendAlignment(AlignmentPosition.Left);
    }

    public abstract void AppendAlignment(AlignmentPosition position);

    public abstract void AppendHorizontalTabPosition(int[] positions);

    // Cutter

    public abstract void AppendCutPaper(CutPaperAction action);

    // Peripheral

    public void AppendPeripheral(PeripheralChannel channel)
    {
        // Passes 200 as the time for the abstract overload.
        AppendPeripheral(channel, 200);
    }

    public abstract void AppendPeripheral(PeripheralChannel channel, int time);

    // Sound

    public void AppendSound(SoundChannel channel, int repeat)
    {
        // Uses 200 for both the driver time and the delay time.
        AppendSound(channel, repeat, 200, 200);
    }

    public void AppendSound(SoundChannel channel)
    {
        // A single repeat combined with the 200/200 timing above.
        AppendSound(channel, 1);
    }

    public abstract void AppendSound(SoundChannel channel, int repeat, int driverTime, int delayTime);

    // Barcode

    public void AppendBarcodeWithAlignment(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, AlignmentPosition position)
    {
        // Alignment wraps only the barcode and is set back to Left afterwards, as in the text
        // alignment wrapper.
        AppendAlignment(position);
        AppendBarcode(data, symbology, width, height, hri);
        AppendAlignment(AlignmentPosition.Left);
    }

    public abstract void AppendBarcode(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri);
    public abstract void AppendBarcodeWithAbsolutePosition(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, int position);

    // PDF417

    public void AppendPdf417WithAlignment(byte[] data, int line, int column, Pdf417Level level, int module, int aspect, AlignmentPosition position)
    {
        // Same alignment bracket as barcodes, here around the PDF417 symbol.
        AppendAlignment(position);
        AppendPdf417(data, line, column, level, module, aspect);
        AppendAlignment(AlignmentPosition.Left);
    }

    public abstract void AppendPdf417(byte[] data, int line, int column, Pdf417Level level, int module, int aspect);
    public abstract void AppendPdf417WithAbsolutePosition(byte[] data, int line, int column, Pdf417Level level, int module, int aspect, int position);

    // QR Code

    public void AppendQrCodeWithAlignment(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, AlignmentPosition position)
    {
        // Same alignment bracket again, around the QR code.
        AppendAlignment(position);
        AppendQrCode(data, model, level, cell);
        AppendAlignment(AlignmentPosition.Left);
    }

    public abstract void AppendQrCode(byte[] data, QrCodeModel model, QrCodeLevel level, int cell);
    public abstract void AppendQrCodeWithAbsolutePosition(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position);

    // Bitmap

    public void AppendBitmap(Bitmap bitmap, bool diffusion, int width, bool bothScale, BitmapConverterRotation rotation)
    {
        // The rasterizer receives every sizing and rotation option, so the sink only sees the
        // converted image.
        MonochromeRasterizer converter = new MonochromeRasterizer(bitmap, diffusion, width, bothScale, rotation);
        // Position 0 with absolutePosition false, so no positioning is requested, and compression
        // is true.
        AppendBitmap(converter, 0, false, true);
    }

    public void AppendBitmap(Bitmap bitmap, bool diffusion, BitmapConverterRotation rotation)
    {
        // Omitted width is passed as -1 with bothScale true, and the same pair is used by every
        // short overload below.
        AppendBitmap(bitmap, diffusion, -1, true, rotation);
    }

    public void AppendBitmap(Bitmap bitmap, bool diffusion, int width, bool bothScale)
    {
        AppendBitmap(bitmap, diffusion, width, bothScale, BitmapConverterRotation.Normal);
    }

    public void AppendBitmap(Bitmap bitmap, bool diffusion)
    {
        AppendBitmap(bitmap, diffusion, -1, true, BitmapConverterRotation.Normal);
    }

    public void AppendBitmapWithAbsolutePosition(Bitmap bitmap, bool diffusion, int width, bool bothScale, BitmapConverterRotation rotation, int position)
    {
        MonochromeRasterizer converter = new MonochromeRasterizer(bitmap, diffusion, width, bothScale, rotation);
        // The only path that sets absolutePosition true, forwarding the caller's position, with
        // compression still true.
        AppendBitmap(converter, position, true, true);
    }

    public void AppendBitmapWithAbsolutePosition(Bitmap bitmap, bool diffusion, BitmapConverterRotation rotation, int position)
    {
        AppendBitmapWithAbsolutePosition(bitmap, diffusion, -1, true, rotation, position);
    }

    public void AppendBitmapWithAbsolutePosition(Bitmap bitmap, bool diffusion, int width, bool bothScale, int position)
    {
        AppendBitmapWithAbsolutePosition(bitmap, diffusion, width, bothScale, BitmapConverterRotation.Normal, position);
    }

    public void AppendBitmapWithAbsolutePosition(Bitmap bitmap, bool diffusion, int position)
    {
        AppendBitmapWithAbsolutePosition(bitmap, diffusion, -1, true, BitmapConverterRotation.Normal, position);
    }

    public void AppendBitmapWithAlignment(Bitmap bitmap, bool diffusion, int width, bool bothScale, BitmapConverterRotation rotation, AlignmentPosition position)
    {
        MonochromeRasterizer converter = new MonochromeRasterizer(bitmap, diffusion, width, bothScale, rotation);
        AppendAlignment(position);
        // This path passes compression false, unlike the plain and absolute-position paths, and
        // relies on the surrounding alignment commands for placement.
        AppendBitmap(converter, 0, false, false);
        AppendAlignment(AlignmentPosition.Left);
    }

    public void AppendBitmapWithAlignment(Bitmap bitmap, bool diffusion, BitmapConverterRotation rotation, AlignmentPosition position)
    {
        AppendBitmapWithAlignment(bitmap, diffusion, -1, true, rotation, position);
    }

    public void AppendBitmapWithAlignment(Bitmap bitmap, bool diffusion, int width, bool bothScale, AlignmentPosition position)
    {
        AppendBitmapWithAlignment(bitmap, diffusion, width, bothScale, BitmapConverterRotation.Normal, position);
    }

    public void AppendBitmapWithAlignment(Bitmap bitmap, bool diffusion, AlignmentPosition position)
    {
        AppendBitmapWithAlignment(bitmap, diffusion, -1, true, BitmapConverterRotation.Normal, position);
    }

    /// <summary>
    /// The single sink for every bitmap overload above, and the place where a subclass turns the
    /// rasterized image into printer bytes.
    /// </summary>
    internal abstract void AppendBitmap(MonochromeRasterizer converter, int position, bool absolutePosition, bool compression);

    // BlackMark

    public abstract void AppendBlackMark(BlackMarkType type);

    // Page mode

    public abstract void BeginPageMode(Rectangle rectangle, BitmapConverterRotation rotation);
    public abstract void EndPageMode();
    public abstract void AppendPageModeVerticalAbsolutePosition(int position);
    public abstract void AppendPageModeRotation(BitmapConverterRotation rotation);

    // Setting

    public abstract void AppendTopMargin(int margin);
    public abstract void AppendPrintableArea(PrintableAreaType type);
    /// <summary>
    /// Declared with params, so callers may list any number of fonts, including none.
    /// </summary>
    public abstract void AppendCjkUnifiedIdeographFont(params CjkUnifiedIdeographFont[] fonts);
    public abstract void AppendHoldPrint(HoldPrintType type);
    public abstract void AppendPaperPresentStatus(PaperPresentStatusType type);

    /// @endcond
}
