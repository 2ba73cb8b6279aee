/*
 * Base class for speaker command builders. Subclasses implement AppendSound and AppendSoundData
 * and supply the three volume codes. This class provides the shared byte list and the translation
 * helpers. A sound index from 0x00 to 0x0F is first mapped to a format byte, and that byte is then
 * expanded into a fixed 14-byte sequence appended to the list. A value missing at either step is
 * skipped silently. ConvertVolume swaps the VolumeOff, VolumeMin and VolumeMax markers for
 * subclass codes. JoinStrings builds a delimited string from resource lookups.
 */
using System.Collections.Generic;
using System.Text;

using MivaDex.StarIOExtension;

abstract class MelodyCommandBuilder : IMelodySpeakerCommandBuilder
{

    /// <summary>
    /// The getter builds a new dictionary on every access, and AppendSoundSequences reads it twice
    /// for each input byte. Keys are the format bytes produced by _soundIndexToFormatIndex. No
    /// index maps to 0xff, so the 0xff entry is reached only by passing 0xff to AppendSoundSequence
    /// directly.
    /// </summary>
    private static Dictionary<byte, byte[]> _soundSequenceTable
    {
        get
        {
            return new Dictionary<byte, byte[]>()
        {
            {0x00, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x09, 0x01, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x01, 0x00}},
            {0x01, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x08, 0x02, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x01, 0x00}},
            {0x03, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x07, 0x03, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x01, 0x00}},
            {0x07, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x06, 0x04, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x01, 0x00}},
            {0x0f, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x05, 0x05, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x01, 0x00}},
            {0x10, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x04, 0x01, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x02, 0x00}},
            {0x1f, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x04, 0x06, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x01, 0x00}},
            {0x31, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x03, 0x02, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x02, 0x00}},
            {0x38, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x03, 0x03, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x02, 0x00}},
            {0x3f, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x03, 0x07, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x01, 0x00}},
            {0x79, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x02, 0x04, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x02, 0x00}},
            {0x7f, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x02, 0x08, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x01, 0x00}},
            {0xaa, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x01, 0x01, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x05, 0x00}},
            {0xee, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x01, 0x03, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x03, 0x00}},
            {0xf7, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x01, 0x04, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x02, 0x00}},
            {0xfb, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x01, 0x05, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x02, 0x00}},
            {0xfd, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x01, 0x06, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x02, 0x00}},
            {0xfe, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x01, 0x07, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x02, 0x00}},
            {0xff, new byte[]{0x1b, 0x1d, 0x19, 0x11, 0x02, 0x01, 0x09, 0x1b, 0x1d, 0x19, 0x12, 0x02, 0x01, 0x00}}
        };
        }
    }

    /// <summary>
    /// Covers the 16 indices 0x00 to 0x0F. For example, index 0x07 maps to 0x31, which then selects
    /// its 14-byte sequence.
    /// </summary>
    private static Dictionary<byte, byte> _soundIndexToFormatIndex
    {
        get
        {
            return new Dictionary<byte, byte>()
        {
            { 0x00, 0x00},
            { 0x01, 0x01},
            { 0x02, 0x03},
            { 0x03, 0x07},
            { 0x04, 0x0f},
            { 0x05, 0x10},
            { 0x06, 0x1f},
            { 0x07, 0x31},
            { 0x08, 0x38},
            { 0x09, 0x3f},
            { 0x0a, 0x79},
            { 0x0b, 0x7f},
            { 0x0c, 0xaa},
            { 0x0d, 0xee},
            { 0x0e, 0xf7},
            { 0x0f, 0xfb},
        };
        }
    }

    private List<byte> _commands = new List<byte>();

    public MelodyCommandBuilder()
    {
        _commands = new List<byte>();
    }

    /// <summary>
    /// Returns a copy, so callers can't change the list through the result.
    /// </summary>
    public byte[] Commands
    {
        get { return _commands.ToArray(); }
    }

    /// <summary>
    /// These three volume codes are read only by ConvertVolume.
    /// </summary>
    protected abstract int OffVolumeCode
    {
        get;
    }

    protected abstract int MinVolumeCode
    {
        get;
    }

    protected abstract int MaxVolumeCode
    {
        get;
    }

    /// <summary>
    /// Exposes the live list that AddCommand, AddCommands and the Append helpers write to.
    /// Assigning a new list redirects all later appends and everything Commands returns.
    /// </summary>
    protected List<byte> CommandList
    {
        get { return _commands; }
        set { _commands = value; }
    }

    public abstract void AppendSound(SoundSetting setting);

    public abstract void AppendSoundData(byte[] data, SoundSetting setting);

    protected void AddCommand(byte command)
    {
        _commands.Add(command);
    }

    protected void AddCommands(byte[] command)
    {
        _commands.AddRange(command);
    }

    protected void AppendSoundSequence(byte command)
    {
        AppendSoundSequences(new byte[] { command });
    }

    /// <summary>
    /// Each input byte is looked up on its own and the input order is kept. For example, {0x00,
    /// 0x02, 0x01} appends 28 bytes, because 0x02 is not a key. An empty array appends nothing.
    /// </summary>
    protected void AppendSoundSequences(byte[] command)
    {
        foreach (var data in command)
        {
            byte index = data;
            if (_soundSequenceTable.ContainsKey(index))
            {
                var replaceBytes = _soundSequenceTable[index];
                this.AddCommands(replaceBytes);
            }
        }
    }

    protected void AppendMappedSoundCode(byte command)
    {
        AppendMappedSoundCodes(new byte[] { command });
    }

    /// <summary>
    /// Each input byte goes through two lookups, index to format byte and then format byte to
    /// sequence. For example, index 0x02 maps to 0x03 and appends that sequence. Indices of 0x10
    /// and above append nothing.
    /// </summary>
    protected void AppendMappedSoundCodes(byte[] command)
    {
        foreach (var data in command)
        {
            byte index = data;
            if (_soundIndexToFormatIndex.ContainsKey(index))
            {
                var replaceByte = _soundIndexToFormatIndex[index];
                this.AppendSoundSequence(replaceByte);
            }
        }
    }

    /// <summary>
    /// The markers are checked in the order Off, Min, Max. Any other value, including one outside
    /// the device range, is returned unchanged.
    /// </summary>
    protected int ConvertVolume(int effectValue)
    {
        int value;

        if (effectValue == SoundSetting.VolumeOff)
        {
            value = this.OffVolumeCode;
        }
        else if (effectValue == SoundSetting.VolumeMin)
        {
            value = this.MinVolumeCode;
        }
        else if (effectValue == SoundSetting.VolumeMax)
        {
            value = this.MaxVolumeCode;
        }
        else
        {
            value = effectValue;
        }

        return value;
    }

    /// <summary>
    /// The result is a prefix string, then the items separated by another looked-up string, then a
    /// suffix string. An empty array gives only the prefix and suffix, and a single item gets no
    /// separator.
    /// </summary>
    protected string JoinStrings(string[] modeStrings)
    {
        var builder = new StringBuilder();

        builder.Append(ResourceStrings.Lookup(13920));

        for (int index = 0; index < modeStrings.Length; index++)
        {
            builder.Append(modeStrings[index]);
            if (index != modeStrings.Length - 1)
            {
                builder.Append(ResourceStrings.Lookup(13870));
            }
        }

        builder.Append(ResourceStrings.Lookup(13859));

        return builder.ToString();
    }
}
