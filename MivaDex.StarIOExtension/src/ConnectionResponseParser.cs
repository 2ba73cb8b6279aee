/*
 * Sends a fixed ESC GS ')' 'I' query and scans the reply for the matching header, which is
 * followed by a length-prefixed ASCII parameter. IsConnected becomes true when that parameter
 * contains the two marker strings joined together. Parse returns Success only when the header and
 * the whole parameter block are inside the reported length. Otherwise IsConnected keeps its
 * previous value.
 */
using System;
using System.Linq;
using MivaDex.StarIOExtension;

internal class ConnectionResponseParser : IPeripheralConnectParser, IPeripheralCommandParser
{
    private static readonly string connectedMarkerHead = ResourceStrings.Lookup(13857);
    private static readonly string connectedMarkerTail = ResourceStrings.Lookup(13860);

    private bool connected = false;

    public ParseResult Parse(byte[] response, int length)
    {
        // Stopping 10 bytes before length keeps the header bytes i through i+8 inside the reported
        // length.
        for (int i = 0; i <= length - 10; ++i)
        {
            if (response[i] != CommandBytes.EscapeByte) continue;

            if (response[i + 1] == CommandBytes.GroupSeparatorByte &&
                response[i + 2] == 41 &&
                response[i + 3] == 73 &&
                response[i + 4] == 3 &&
                response[i + 5] == 0 &&
                response[i + 6] == 52)
            {
                // The parameter length is little-endian, so bytes 2 and 1 give 2 + 1 * 256 = 258.
                int param_len = response[i + 7] + (response[i + 8] * 0x100);
                // A reply cut off inside the parameter counts as Invalid, not as a partial match.
                if (length < i + 9 + param_len) return ParseResult.Invalid;

                byte[] param = response.Skip(i + 9).Take(param_len).ToArray();
                string str = System.Text.Encoding.ASCII.GetString(param);
                IsConnected = str.Contains(connectedMarkerHead + connectedMarkerTail);

                return ParseResult.Success;
            }
        }

        return ParseResult.Invalid;
    }

    public bool IsConnected
    {
        get
        {
            return this.connected;
        }

        internal set
        {
            this.connected = value;
        }
    }

    public byte[] SendCommands
    {
        get
        {
            // The query carries a zero-length parameter, which is why its last two bytes are 0.
            return new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 41, 73, 3, 0, 52, 0, 0 };
        }
    }

    public byte[] ResponseCommands
    {
        get
        {
            return null;
        }
    }
}
