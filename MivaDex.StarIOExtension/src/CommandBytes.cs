using System.Drawing.Imaging;
using MivaDex.StarIOExtension;

/// <summary>
/// Named ASCII control bytes shared by every command writer here. Each field is static readonly
/// rather than const, so callers read it at run time and it cannot be used in a switch case label.
/// </summary>
internal class CommandBytes
{
    /// <summary>
    /// STX
    /// </summary>
    public static readonly byte StartOfTextByte = 0x02;
    /// <summary>
    /// SOH
    /// </summary>
    public static readonly byte StartOfHeadingByte = 0x01;
    /// <summary>
    /// NUL
    /// </summary>
    public static readonly byte NullByte = 0x00;
    /// <summary>
    /// ETX
    /// </summary>
    public static readonly byte EndOfTextByte = 0x03;
    /// <summary>
    /// EOT
    /// </summary>
    public static readonly byte EndOfTransmissionByte = 0x04;
    /// <summary>
    /// ENQ
    /// </summary>
    public static readonly byte EnquiryByte = 0x05;
    /// <summary>
    /// ACK
    /// </summary>
    public static readonly byte AcknowledgeByte = 0x06;
    /// <summary>
    /// BEL
    /// </summary>
    public static readonly byte BellByte = 0x07;
    /// <summary>
    /// BS
    /// </summary>
    public static readonly byte BackspaceByte = 0x08;
    /// <summary>
    /// HT
    /// </summary>
    public static readonly byte HorizontalTabByte = 0x09;
    /// <summary>
    /// LF
    /// </summary>
    public static readonly byte LineFeedByte = 0x0A;
    /// <summary>
    /// VT
    /// </summary>
    public static readonly byte VerticalTabByte = 0x0B;
    /// <summary>
    /// FF
    /// </summary>
    public static readonly byte FormFeedByte = 0x0C;
    /// <summary>
    /// CR
    /// </summary>
    public static readonly byte CarriageReturnByte = 0x0D;
    /// <summary>
    /// SO
    /// </summary>
    public static readonly byte ShiftOutByte = 0x0E;
    /// <summary>
    /// SI
    /// </summary>
    public static readonly byte ShiftInByte = 0x0F;
    /// <summary>
    /// DLE
    /// </summary>
    public static readonly byte DataLinkEscapeByte = 0x10;
    /// <summary>
    /// DC1
    /// </summary>
    public static readonly byte DeviceControl1Byte = 0x11;
    /// <summary>
    /// DC2
    /// </summary>
    public static readonly byte DeviceControl2Byte = 0x12;
    /// <summary>
    /// DC3
    /// </summary>
    public static readonly byte DeviceControl3Byte = 0x13;
    /// <summary>
    /// DC4
    /// </summary>
    public static readonly byte DeviceControl4Byte = 0x14;
    /// <summary>
    /// NAK
    /// </summary>
    public static readonly byte NegativeAcknowledgeByte = 0x15;
    /// <summary>
    /// SYN
    /// </summary>
    public static readonly byte SynchronousIdleByte = 0x16;
    /// <summary>
    /// ETB
    /// </summary>
    public static readonly byte EndOfTransmissionBlockByte = 0x17;
    /// <summary>
    /// CAN
    /// </summary>
    public static readonly byte CancelByte = 0x18;
    /// <summary>
    /// EM
    /// </summary>
    public static readonly byte EndOfMediumByte = 0x19;
    /// <summary>
    /// SUB
    /// </summary>
    public static readonly byte SubstituteByte = 0x1A;
    /// <summary>
    /// ESC
    /// </summary>
    public static readonly byte EscapeByte = 0x1B;
    /// <summary>
    /// FS
    /// </summary>
    public static readonly byte FileSeparatorByte = 0x1C;
    /// <summary>
    /// GS
    /// </summary>
    public static readonly byte GroupSeparatorByte = 0x1D;
    /// <summary>
    /// RS
    /// </summary>
    public static readonly byte RecordSeparatorByte = 0x1E;
    /// <summary>
    /// US
    /// </summary>
    public static readonly byte UnitSeparatorByte = 0x1F;
}
