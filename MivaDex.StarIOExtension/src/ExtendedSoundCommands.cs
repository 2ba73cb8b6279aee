/*
 * Builds melody-speaker commands in two ways. AppendSound picks one of six two-byte sound
 * sequences from the combination of area, number and volume that was set. AppendSoundData uploads
 * a mono 12800 Hz PCM wave as an ESC GS 's' 'R' header followed by the sample bytes. Sequences,
 * codes and volume conversion go through the inherited AppendSoundSequences,
 * AppendMappedSoundCodes and ConvertVolume. Sound numbers must be 0 to 7, and converted volumes
 * must be 0 to 15.
 */
using System;
using System.Linq;
using MivaDex.StarIOExtension;

class ExtendedSoundCommands : MelodyCommandBuilder
{
    /// <summary>
    /// The off, minimum and maximum codes 0, 1 and 15 match the 0 to 15 range that every volume
    /// check in this class enforces on converted values.
    /// </summary>
    protected override int OffVolumeCode
    {
        get { return 0; }
    }

    protected override int MinVolumeCode
    {
        get { return 1; }
    }

    protected override int MaxVolumeCode
    {
        get { return 15; }
    }

    public override void AppendSound(SoundSetting setting)
    {
        if (setting == null) setting = new SoundSetting();

        // Only area, number and volume are accepted here. Setting Count, Delay or Interval makes
        // the call fail with ArgumentException.
        var unexpectedParameters = setting.ExcludeKeys(new string[] { ResourceStrings.Lookup(14046), ResourceStrings.Lookup(14029), ResourceStrings.Lookup(14073) });
        if (unexpectedParameters.Length != 0)
        {
            throw new ArgumentException(JoinStrings(unexpectedParameters), ResourceStrings.Lookup(14134));
        }

        bool areaOnly = setting.HasKey(ResourceStrings.Lookup(14046));
        if (!setting.HasKey(ResourceStrings.Lookup(14029)) && areaOnly)
        {
            throw new ArgumentException(ResourceStrings.Lookup(14126), ResourceStrings.Lookup(14306));
        }
        if (!setting.HasKey(ResourceStrings.Lookup(14046)) && setting.HasKey(ResourceStrings.Lookup(14029)))
        {
            throw new ArgumentException(ResourceStrings.Lookup(14126), ResourceStrings.Lookup(14217));
        }
        // Once the checks above ensure area and number come as a pair, the branches dispatch as
        // follows: area and number without volume plays a stored sound; volume alone plays the
        // default sound at that volume; all three play a stored sound at that volume; nothing set
        // plays the default sound.
        if (setting.SoundStorageArea == MelodySpeakerSoundStorageArea.Area1 && setting.HasKey(ResourceStrings.Lookup(14029)) && !setting.HasKey(ResourceStrings.Lookup(14073)))
        {
            this.AppendArea1Sound(setting.SoundNumber);
        }
        else if (setting.SoundStorageArea == MelodySpeakerSoundStorageArea.Area2 && setting.HasKey(ResourceStrings.Lookup(14029)) && !setting.HasKey(ResourceStrings.Lookup(14073)))
        {
            this.AppendArea2Sound(setting.SoundNumber);
        }
        else if (!setting.HasKey(ResourceStrings.Lookup(14046)) && !setting.HasKey(ResourceStrings.Lookup(14029)) && setting.HasKey(ResourceStrings.Lookup(14073)))
        {
            this.AppendDefaultSoundWithVolume(setting.Volume);
        }
        else if (setting.SoundStorageArea == MelodySpeakerSoundStorageArea.Area1 && setting.HasKey(ResourceStrings.Lookup(14029)) && setting.HasKey(ResourceStrings.Lookup(14073)))
        {
            this.AppendArea1SoundWithVolume(setting.SoundNumber, setting.Volume);
        }
        else if (setting.SoundStorageArea == MelodySpeakerSoundStorageArea.Area2 && setting.HasKey(ResourceStrings.Lookup(14029)) && setting.HasKey(ResourceStrings.Lookup(14073)))
        {
            this.AppendArea2SoundWithVolume(setting.SoundNumber, setting.Volume);
        }
        else if (!setting.HasKey(ResourceStrings.Lookup(14046)) && !setting.HasKey(ResourceStrings.Lookup(14029)) && !setting.HasKey(ResourceStrings.Lookup(14073)))
        {
            this.AppendDefaultSound();
        }
        else
        {
            new InvalidOperationException();
        }
    }

    /// <summary>
    /// Sequence 0xFD 0x01 selects area 1, and the mapped codes carry the sound number plus a zero
    /// second byte. The range check runs first, so a bad number appends nothing.
    /// </summary>
    private void AppendArea1Sound(int no)
    {
        var sound = no;
        if (7 < no || no < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(14217), string.Format(ResourceStrings.Lookup(13513), no));
        }
        this.AppendSoundSequences(new byte[] { 0xFD, 0x01 });
        this.AppendMappedSoundCodes(new byte[] { (byte)sound, 0x00 });
    }

    /// <summary>
    /// This matches the area 1 path except that it uses sequence byte 0x03.
    /// </summary>
    private void AppendArea2Sound(int no)
    {
        var sound = no;
        if (7 < no || no < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(14217), string.Format(ResourceStrings.Lookup(13513), no));
        }
        this.AppendSoundSequences(new byte[] { 0xFD, 0x03 });
        this.AppendMappedSoundCodes(new byte[] { (byte)sound, 0x00 });
    }

    /// <summary>
    /// The range check applies to the value ConvertVolume returns, not to the raw Volume property,
    /// so the error message reports the converted number.
    /// </summary>
    private void AppendDefaultSoundWithVolume(int vol)
    {
        var volume = ConvertVolume(vol);
        if (volume < 0 || 15 < volume)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(13558), string.Format(ResourceStrings.Lookup(13543), volume));
        }
        this.AppendSoundSequences(new byte[] { 0xFD, 0x07 });
        this.AppendMappedSoundCodes(new byte[] { 0x00, (byte)volume });
    }

    /// <summary>
    /// Both checks run before anything is appended, so a failing call leaves the command buffer
    /// unchanged.
    /// </summary>
    private void AppendArea1SoundWithVolume(int no, int vol)
    {
        var sound = no;
        if (7 < no || no < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(14217), string.Format(ResourceStrings.Lookup(13513), no));
        }
        var volume = ConvertVolume(vol);
        if (volume < 0 || 15 < volume)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(13558), string.Format(ResourceStrings.Lookup(13543), volume));
        }
        this.AppendSoundSequences(new byte[] { 0xFD, 0x0F });
        this.AppendMappedSoundCodes(new byte[] { (byte)sound, (byte)volume });
    }

    private void AppendArea2SoundWithVolume(int no, int vol)
    {
        var sound = no;
        if (7 < no || no < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(14217), string.Format(ResourceStrings.Lookup(13513), no));
        }
        var volume = ConvertVolume(vol);
        if (volume < 0 || 15 < volume)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(13558), string.Format(ResourceStrings.Lookup(13543), volume));
        }
        this.AppendSoundSequences(new byte[] { 0xFD, 0x10 });
        this.AppendMappedSoundCodes(new byte[] { (byte)sound, (byte)volume });
    }

    /// <summary>
    /// With no keys set, the default sequence 0xFD 0x1F is sent with both code bytes zero.
    /// </summary>
    private void AppendDefaultSound()
    {
        this.AppendSoundSequences(new byte[] { 0xFD, 0x1F });
        this.AppendMappedSoundCodes(new byte[] { 0x00, 0x00 });
    }

    public override void AppendSoundData(byte[] data, SoundSetting setting)
    {
        // Volume is the only key accepted for uploads; area, number, count, delay and interval are
        // all rejected.
        if (setting == null) setting = new SoundSetting();

        var unexpectedParameters = setting.ExcludeKey(ResourceStrings.Lookup(14073));
        if (unexpectedParameters.Length != 0)
        {
            throw new ArgumentException(JoinStrings(unexpectedParameters), ResourceStrings.Lookup(14134));
        }

        WaveData header;
        // Any failure while parsing, such as a missing chunk tag or data that ends early, is
        // rethrown as FormatException.
        try
        {
            var parser = new WaveFileParser();
            parser.ReadWave(data);
            header = parser.Wave;
        }
        catch (Exception)
        {
            throw new FormatException(ResourceStrings.Lookup(13443));
        }

        // Format checks run before the size limit. At 12800 Hz mono, 128000 bytes is 10 seconds of
        // 8-bit audio or 5 seconds of 16-bit audio.
        this.CheckSoundData(header);
        if (128000 < header.sample.Length)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(13692), string.Format(ResourceStrings.Lookup(13687), header.sample.Length));
        }

        var bytes = header.sample;
        // 8-bit WAV samples are unsigned with silence at 128, and shifting by 128 turns them into
        // signed bytes; for example 200 becomes 72 and 0 becomes 128.
        if (header.bitsPerSample == 8)
        {
            bytes = Array.ConvertAll<byte, byte>(header.sample, d => d < 128 ? (byte)(d + 128) : (byte)(d - 128));
        }

        byte format = this.DecideFormat(header);
        // When Volume was not set, vol stays 0xFF. The converted default volume is still
        // range-checked even then.
        byte vol = 0xFF;
        int volume = this.ConvertVolume(setting.Volume);
        if (volume < 0 || 15 < volume)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(13558), string.Format(ResourceStrings.Lookup(13543), volume));
        }
        if (setting.HasKey(ResourceStrings.Lookup(14073)))
        {
            vol = (byte)volume;
        }

        // The length is sent as three little-endian bytes; for example 70000 gives high 1,
        // remainder 4464, middle 17 and low 112.
        int length = bytes.Length;
        int lengthHigh = length / 65536;
        int lengthRest = length - (lengthHigh * 65536);
        int lengthMiddle = lengthRest / 256;
        int lengthLow = lengthRest % 256;
        this.AddCommands(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'s', (byte)'R', format, vol, (byte)lengthLow, (byte)lengthMiddle, (byte)lengthHigh });
        this.AddCommands(bytes);
    }

    /// <summary>
    /// This returns 0x01 for 8-bit and 0x02 for 16-bit samples at 12800 Hz. In AppendSoundData,
    /// CheckSoundData has already rejected every other combination.
    /// </summary>
    private byte DecideFormat(WaveData header)
    {
        if (header.samplerate == 12800)
        {
            if (header.bitsPerSample == 8)
            {
                return 0x01;
            }
            else if (header.bitsPerSample == 16)
            {
                return 0x02;
            }
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// Requires PCM format, a 12800 Hz sample rate, 8 or 16 bits per sample and exactly one
    /// channel, and each failure has its own message.
    /// </summary>
    private void CheckSoundData(WaveData header)
    {
        var format = header.format;
        if (format != AudioFormat.PCM)
        {
            throw new FormatException(ResourceStrings.Lookup(13616));
        }

        if (header.samplerate != 12800)
        {
            throw new FormatException(ResourceStrings.Lookup(13701));
        }
        if (!(header.bitsPerSample == 8 || header.bitsPerSample == 16))
        {
            throw new FormatException(ResourceStrings.Lookup(12810));
        }
        if (header.channel != 1)
        {
            throw new FormatException(ResourceStrings.Lookup(12955));
        }
    }
}
