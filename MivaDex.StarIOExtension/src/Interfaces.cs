using System.Drawing;

namespace MivaDex.StarIOExtension
{
	/// <summary>
	/// Builds the print commands of one emulation; StarIoExt.CreateCommandBuilder returns one.
	/// </summary>
	public interface ICommandBuilder
	{
		byte[] Commands { get; }

		void Clear();
		void BeginDocument();
		void EndDocument();
		void AppendRaw(byte data);
		void AppendRaw(byte[] data);
		/// <summary>
		/// InitializationType declares no members, so the only value available without a cast is
		/// default(InitializationType), which is 0.
		/// </summary>
		void AppendInitialization(InitializationType type);
		void Append(byte data);
		void Append(byte[] data);
		void AppendLineFeed(byte[] data);
		void AppendLineFeed(byte[] data, int line);
		void AppendUnitFeed(byte[] data, int unit);
		void AppendFontStyle(FontStyleType type);
		void AppendCodePage(CodePageType type);
		void AppendInternational(InternationalType type);
		void AppendLineFeed();
		void AppendLineFeed(int line);
		void AppendUnitFeed(int unit);
		void AppendCharacterSpace(int space);
		void AppendLineSpace(int lineSpace);
		void AppendEmphasis(byte[] data);
		void AppendInvert(byte[] data);
		void AppendMultiple(byte[] data, int width, int height);
		void AppendMultipleHeight(int height);
		void AppendMultipleHeight(byte[] data, int height);
		void AppendMultipleWidth(int width);
		void AppendMultipleWidth(byte[] data, int width);
		void AppendUnderLine(byte[] data);
		void AppendEmphasis(bool emphasis);
		void AppendInvert(bool invert);
		void AppendMultiple(int width, int height);
		void AppendUnderLine(bool underLine);
		void AppendLogo(LogoSize size, int number);
		void AppendAbsolutePosition(byte[] data, int position);
		void AppendAbsolutePosition(int position);
		void AppendAlignment(byte[] data, AlignmentPosition position);
		void AppendAlignment(AlignmentPosition position);
		void AppendHorizontalTabPosition(int[] positions);
		void AppendCutPaper(CutPaperAction action);
		void AppendPeripheral(PeripheralChannel channel);
		void AppendPeripheral(PeripheralChannel channel, int time);
		void AppendSound(SoundChannel channel, int repeat);
		void AppendSound(SoundChannel channel);
		void AppendSound(SoundChannel channel, int repeat, int driverTime, int delayTime);
		void AppendBarcodeWithAlignment(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, AlignmentPosition position);
		void AppendBarcode(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri);
		void AppendBarcodeWithAbsolutePosition(byte[] data, BarcodeSymbology symbology, BarcodeWidth width, int height, bool hri, int position);
		void AppendPdf417WithAlignment(byte[] data, int line, int column, Pdf417Level level, int module, int aspect, AlignmentPosition position);
		void AppendPdf417(byte[] data, int line, int column, Pdf417Level level, int module, int aspect);
		void AppendPdf417WithAbsolutePosition(byte[] data, int line, int column, Pdf417Level level, int module, int aspect, int position);
		void AppendQrCodeWithAlignment(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, AlignmentPosition position);
		void AppendQrCode(byte[] data, QrCodeModel model, QrCodeLevel level, int cell);
		void AppendQrCodeWithAbsolutePosition(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position);
		void AppendBitmap(Bitmap bitmap, bool diffusion, int width, bool bothScale, BitmapConverterRotation rotation);
		void AppendBitmap(Bitmap bitmap, bool diffusion, BitmapConverterRotation rotation);
		void AppendBitmap(Bitmap bitmap, bool diffusion, int width, bool bothScale);
		void AppendBitmap(Bitmap bitmap, bool diffusion);
		void AppendBitmapWithAbsolutePosition(Bitmap bitmap, bool diffusion, int width, bool bothScale, BitmapConverterRotation rotation, int position);
		void AppendBitmapWithAbsolutePosition(Bitmap bitmap, bool diffusion, BitmapConverterRotation rotation, int position);
		void AppendBitmapWithAbsolutePosition(Bitmap bitmap, bool diffusion, int width, bool bothScale, int position);
		void AppendBitmapWithAbsolutePosition(Bitmap bitmap, bool diffusion, int position);
		void AppendBitmapWithAlignment(Bitmap bitmap, bool diffusion, int width, bool bothScale, BitmapConverterRotation rotation, AlignmentPosition position);
		void AppendBitmapWithAlignment(Bitmap bitmap, bool diffusion, BitmapConverterRotation rotation, AlignmentPosition position);
		void AppendBitmapWithAlignment(Bitmap bitmap, bool diffusion, int width, bool bothScale, AlignmentPosition position);
		void AppendBitmapWithAlignment(Bitmap bitmap, bool diffusion, AlignmentPosition position);
		void AppendBlackMark(BlackMarkType type);
		void BeginPageMode(Rectangle rectangle, BitmapConverterRotation rotation);
		void EndPageMode();
		void AppendPageModeVerticalAbsolutePosition(int position);
		void AppendPageModeRotation(BitmapConverterRotation rotation);
		void AppendTopMargin(int margin);
		void AppendPrintableArea(PrintableAreaType type);
		/// <summary>
		/// A call with no fonts passes an empty array; only an explicit null arrives as null.
		/// </summary>
		void AppendCjkUnifiedIdeographFont(params CjkUnifiedIdeographFont[] fonts);
		void AppendHoldPrint(HoldPrintType type);
		void AppendPaperPresentStatus(PaperPresentStatusType type);
	}

	public interface IDisplayCommandBuilder
	{
		byte[] Commands { get; }
		byte[] PassThroughCommands { get; }

		void Append(byte data);
		void Append(byte[] data);
		void AppendBackSpace();
		void AppendHorizontalTab();
		void AppendLineFeed();
		void AppendCarriageReturn();
		void AppendBitmap(Bitmap bitmap, bool diffusion);
		void AppendInternational(DisplayInternationalType internationalType);
		void AppendCodePage(DisplayCodePageType codePageType);
		void AppendDeleteToEndOfLine();
		void AppendClearScreen();
		void AppendHomePosition();
		void AppendTurnOn(bool turnOn);
		void AppendSpecifiedPosition(int x, int y);
		void AppendCursorMode(DisplayCursorMode cursorMode);
		void AppendContrastMode(DisplayContrastMode contrastMode);
		void AppendUserDefinedCharacter(int index, int code, byte[] font);
		void AppendUserDefinedDbcsCharacter(int index, int code, byte[] font);
	}

	/// <summary>
	/// MelodyCommandBuilder implements this, and its Commands returns a new array on each read, so
	/// a caller's copy does not change as later commands are appended.
	/// </summary>
	public interface IMelodySpeakerCommandBuilder
	{
		byte[] Commands { get; }

		/// <summary>
		/// ExtendedSoundCommands accepts null here. Unexpected keys throw ArgumentException, and a
		/// sound number outside 0 to 7 or a volume outside 0 to 15 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		void AppendSound(SoundSetting setting);
		/// <summary>
		/// ExtendedSoundCommands wants a mono PCM WAV at 12800 Hz with 8- or 16-bit samples and at
		/// most 128000 sample bytes. Unreadable data or other formats raise FormatException, and
		/// oversize data raises ArgumentOutOfRangeException.
		/// </summary>
		void AppendSoundData(byte[] data, SoundSetting setting);
	}

	public interface IPrintCommandBuilder
	{
		byte[] Bytes { get; }

		void AppendBytes(byte command);
		void AppendBytes(byte[] command);
		void AppendCommandB3();
	}

	/// <summary>
	/// A reply parser: SendCommands is the request, Parse reads the printer's answer to it.
	/// </summary>
	public interface IPeripheralCommandParser
	{
		byte[] SendCommands { get; }

		ParseResult Parse(byte[] response, int length);
	}

	public interface IPeripheralConnectParser
	{
		bool IsConnected { get; }

		ParseResult Parse(byte[] response, int length);
	}

	public interface IResponseParser
	{
		byte[] SendCommands { get; }
		byte[] Payload { get; }

		ParseResult Parse(byte[] response, int length);
	}
}
