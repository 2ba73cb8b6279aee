/*
 * Collects raw printer command bytes in call order and returns them as one array. AppendCommandB3
 * adds a fixed four-byte escape sequence that ends in 'B','3'.
 */
using System.Collections.Generic;

using MivaDex.StarIOExtension;

class CommandBuffer : IPrintCommandBuilder
{
    private List<byte> _commands = new List<byte>();
    public byte[] Bytes
    {
        // Every read copies the list, so bytes appended later don't show up in arrays already
        // returned.
        get { return _commands.ToArray(); }
    }

    public void AppendBytes(byte command)
    {
        _commands.Add(command);
    }

    public void AppendBytes(byte[] command)
    {
        _commands.AddRange(command);
    }

    public void AppendCommandB3()
    {
        AppendBytes(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'B', (byte)'3' });
    }
}
