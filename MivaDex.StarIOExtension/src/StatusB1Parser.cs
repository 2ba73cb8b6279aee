/*
 * Looks for the first ESC RS 'B' '1' reply in a response and sets IsConnected from bit 0x02 of the
 * byte that follows it. SendCommands returns the matching four-byte query.
 */
using MivaDex.StarIOExtension;

class StatusB1Parser : IPeripheralConnectParser, IPeripheralCommandParser
{
    private bool isConnected;

    public StatusB1Parser()
    {
        IsConnected = false;
    }

    public bool IsConnected
    {
        get { return isConnected; }
        private set { isConnected = value; }
    }

    public ParseResult Parse(byte[] response, int length)
    {
        int responseLast = length;
        int sizeLength = 5;
        for (int i = 0; i < responseLast; i++)
        {
            // A match needs five bytes from i, the four-byte header plus the status byte, which
            // keeps the read of i + 4 inside the response.
            if (i > responseLast - sizeLength) { break; }
            byte checkByte = response[i];
            if (checkByte == CommandBytes.EscapeByte)
            {
                byte checkByte2 = response[i + 1];
                if (checkByte2 == CommandBytes.RecordSeparatorByte)
                {
                    if (response[i + 2] != 'B' || response[i + 3] != '1') { continue; }
                    byte tmpConnect = response[i + 4];
                    // For example, status 0x02 or 0x03 means connected, while 0x01 means not
                    // connected. When Invalid is returned, IsConnected keeps its previous value,
                    // which is false after construction.
                    IsConnected = ((tmpConnect & 0x02) == 0x02);
                    return ParseResult.Success;
                }
            }
        }
        return ParseResult.Invalid;
    }

    public byte[] SendCommands
    {
        get { return new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, (byte)'B', (byte)'1' }; }
    }

    public byte[] TrailingCommands
    {
        get { return null; }
    }
}
