namespace MivaDex.StarIOExtension
{
	/// <summary>
	/// Printer command dialect; StarIoExt.CreateCommandBuilder picks the builder that writes it.
	/// </summary>
	public enum Emulation
	{
		StarPRNT,
		StarPRNTL,
		StarLine,
		EscPos,
		EscPosMobile,
		StarGraphic
	}

	/// <summary>
	/// Success is 0, so a ParseResult left at its default reads as Success rather than Invalid.
	/// </summary>
	public enum ParseResult
	{
		Success,
		Invalid
	}

	public enum BarcodeSymbology
	{
		UPCE,
		UPCA,
		JAN8,
		JAN13,
		Code39,
		ITF,
		Code128,
		Code93,
		NW7
	}

	/// <summary>
	/// Values are implicit, running from 0 for Mode1 to 17 for ExtMode9, so inserting a member
	/// renumbers everything after it.
	/// </summary>
	public enum BarcodeWidth
	{
		Mode1,
		Mode2,
		Mode3,
		Mode4,
		Mode5,
		Mode6,
		Mode7,
		Mode8,
		Mode9,
		ExtMode1,
		ExtMode2,
		ExtMode3,
		ExtMode4,
		ExtMode5,
		ExtMode6,
		ExtMode7,
		ExtMode8,
		ExtMode9
	}

	public enum BitmapConverterRotation
	{
		Normal,
		Right90,
		Left90,
		Rotate180
	}

	public enum QrCodeModel
	{
		No1,
		No2
	}

	public enum QrCodeLevel
	{
		L,
		M,
		Q,
		H
	}

	public enum Pdf417Level
	{
		ECC0,
		ECC1,
		ECC2,
		ECC3,
		ECC4,
		ECC5,
		ECC6,
		ECC7,
		ECC8
	}

	public enum AlignmentPosition
	{
		Left,
		Center,
		Right
	}

	public enum CutPaperAction
	{
		FullCut,
		PartialCut,
		FullCutWithFeed,
		PartialCutWithFeed
	}

	public enum PeripheralChannel
	{
		No1,
		No2
	}

	public enum SoundChannel
	{
		No1,
		No2
	}

	public enum LogoSize
	{
		Normal,
		DoubleWidth,
		DoubleHeight,
		DoubleWidthDoubleHeight
	}

	public enum FontStyleType
	{
		A,
		B
	}

	/// <summary>
	/// Ordinals follow declaration order, with UTF8 and Blank last, so a code page added mid-list
	/// shifts the values of all later ones.
	/// </summary>
	public enum CodePageType
	{
		CP437,
		CP737,
		CP772,
		CP774,
		CP851,
		CP852,
		CP855,
		CP857,
		CP858,
		CP860,
		CP861,
		CP862,
		CP863,
		CP864,
		CP865,
		CP866,
		CP869,
		CP874,
		CP928,
		CP932,
		CP998,
		CP999,
		CP1001,
		CP1250,
		CP1251,
		CP1252,
		CP2001,
		CP3001,
		CP3002,
		CP3011,
		CP3012,
		CP3021,
		CP3041,
		CP3840,
		CP3841,
		CP3843,
		CP3844,
		CP3845,
		CP3846,
		CP3847,
		CP3848,
		UTF8,
		Blank
	}

	public enum InternationalType
	{
		USA,
		France,
		Germany,
		UK,
		Denmark,
		Sweden,
		Italy,
		Spain,
		Japan,
		Norway,
		Denmark2,
		Spain2,
		LatinAmerica,
		Korea,
		Ireland,
		Legal
	}

	public enum CjkUnifiedIdeographFont
	{
		Japanese,
		SimplifiedChinese,
		TraditionalChinese,
		Hangul
	}

	public enum BlackMarkType
	{
		Invalid,
		Valid,
		ValidWithDetection
	}

	public enum PrintableAreaType
	{
		Standard,
		Type1,
		Type2,
		Type3,
		Type4
	}

	public enum HoldPrintType
	{
		Invalid,
		Valid,
		Default
	}

	public enum PaperPresentStatusType
	{
		Invalid,
		Valid,
		Default
	}

	/// <summary>
	/// The builders do not read the initialization type.
	/// </summary>
	public enum InitializationType
	{
	}

	public enum MelodySpeakerSoundStorageArea
	{
		Area1,
		Area2
	}

	/// <summary>
	/// The first fourteen members match InternationalType in name and value; that enum also has
	/// Ireland and Legal.
	/// </summary>
	public enum DisplayInternationalType
	{
		USA,
		France,
		Germany,
		UK,
		Denmark,
		Sweden,
		Italy,
		Spain,
		Japan,
		Norway,
		Denmark2,
		Spain2,
		LatinAmerica,
		Korea
	}

	public enum DisplayCodePageType
	{
		CP437,
		Katakana,
		CP850,
		CP860,
		CP863,
		CP865,
		CP1252,
		CP866,
		CP852,
		CP858,
		Japanese,
		SimplifiedChinese,
		TraditionalChinese,
		Hangul
	}

	public enum DisplayCursorMode
	{
		Off,
		Blink,
		On
	}

	/// <summary>
	/// Default has value 3, so default(DisplayContrastMode) is Minus3, not Default.
	/// </summary>
	public enum DisplayContrastMode
	{
		Minus3,
		Minus2,
		Minus1,
		Default,
		Plus1,
		Plus2,
		Plus3
	}
}
