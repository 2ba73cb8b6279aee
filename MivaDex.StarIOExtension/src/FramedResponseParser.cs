/*
 * Scans a device response for the first complete frame that starts with ESC GS 'B' '2', followed
 * by a two-byte low-then-high length. It records where that frame's payload starts and how long it
 * is, but does not copy the payload. Subclasses read the protected offset and length to extract
 * the payload. SendCommands gives the matching four-byte request, and ExtraCommands adds nothing.
 */
using MivaDex.StarIOExtension;

class FramedResponseParser : IResponseParser, IPeripheralCommandParser
{
    protected static readonly int HeaderLength = 6;
    private byte[] _payload = new byte[0];
    private int _payloadOffset = 0;
    private int _payloadLength = 0;

    public byte[] Payload
    {
        get { return _payload; }
        protected set { _payload = value; }
    }

    protected int PayloadOffset
    {
        get { return _payloadOffset; }
        set { _payloadOffset = value; }
    }

    protected int PayloadLength
    {
        get { return _payloadLength; }
        set { _payloadLength = value; }
    }

    public virtual ParseResult Parse(byte[] response, int responseLength)
    {
        int responseLast = responseLength;
        for (int i = 0; i < responseLast; i++)
        {
            // The scan stops once fewer than 6 bytes remain from i, which keeps the reads up to i
            // + 5 inside the response. For example, with responseLength 10 the last start checked
            // is i = 4.
            if (i > responseLast - HeaderLength) { break; }
            byte checkByte = response[i];
            if (checkByte == CommandBytes.EscapeByte)
            {
                byte checkByte2 = response[i + 1];
                if (checkByte2 == CommandBytes.GroupSeparatorByte)
                {
                    if (response[i + 2] != 'B' || response[i + 3] != '2') { continue; }
                    var checkLength = (response[i + 4] & 0xFF) + ((response[i + 5] & 0xFF) * 256);
                    // A frame whose declared length runs past responseLength is skipped, and the
                    // scan goes on from the next byte. When Invalid is returned, the offset,
                    // length and Payload are left unchanged.
                    if (i + HeaderLength + checkLength > responseLength) { continue; }

                    PayloadOffset = i + HeaderLength;
                    PayloadLength = checkLength;

                    return ParseResult.Success;
                }
            }
        }
        return ParseResult.Invalid;
    }

    public virtual byte[] SendCommands
    {
        get { return new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'B', (byte)'2' }; }
    }

    public virtual byte[] ExtraCommands
    {
        get { return null; }
    }
}
