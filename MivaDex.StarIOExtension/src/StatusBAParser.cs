/*
 * Looks for the first ESC RS 'B' 'A' reply in a response and takes the connection state from bit
 * 0x02 of the next byte. SendCommands returns the matching four-byte query.
 */
using MivaDex.StarIOExtension;

class StatusBAParser : IPeripheralConnectParser, IPeripheralCommandParser
{
    private bool isConnected;

    public StatusBAParser()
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
            // Five bytes must remain from i, the four-byte header plus one status byte, so reading
            // i + 4 stays in bounds.
            if (i > responseLast - sizeLength) { break; }
            byte checkByte = response[i];
            if (checkByte == CommandBytes.EscapeByte)
            {
                byte checkByte2 = response[i + 1];
                if (checkByte2 == CommandBytes.RecordSeparatorByte)
                {
                    if (response[i + 2] != 'B' || response[i + 3] != 'A') { continue; }
                    byte tmpConnect = response[i + 4];
                    // For example, status 0x06 means connected, while 0x04 means not connected. If
                    // no reply is found, IsConnected is left as it was, which is false after
                    // construction.
                    IsConnected = ((tmpConnect & 0x02) == 0x02);
                    return ParseResult.Success;
                }
            }
        }
        return ParseResult.Invalid;
    }

    public byte[] SendCommands
    {
        get { return new byte[] { CommandBytes.EscapeByte, CommandBytes.RecordSeparatorByte, (byte)'B', (byte)'A' }; }
    }

    public byte[] TrailingCommands
    {
        get { return null; }
    }
}
