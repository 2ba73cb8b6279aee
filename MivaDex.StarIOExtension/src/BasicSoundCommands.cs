/*
 * Checks a SoundSetting and emits one 13-byte ESC GS 's' 'O' command through the inherited
 * AddCommands, which plays a stored melody-speaker sound. Only the storage area, sound number,
 * count, delay and interval keys are accepted. Area and number must be set together or not at all,
 * and when neither is set sound 1 is used. This builder refuses raw sound data uploads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivaDex.StarIOExtension;

class BasicSoundCommands : MelodyCommandBuilder
{
    /// <summary>
    /// All three volume codes are -1 here, and AppendSound never reads a volume, because the key
    /// that Volume's setter records is not in the accepted list.
    /// </summary>
    protected override int OffVolumeCode
    {
        get { return -1; }
    }

    protected override int MinVolumeCode
    {
        get { return -1; }
    }

    protected override int MaxVolumeCode
    {
        get { return -1; }
    }

    public override void AppendSound(SoundSetting setting)
    {
        // A null setting is replaced by a fresh one, so the call plays sound 1 once with zero
        // delay and zero interval.
        if (setting == null) setting = new SoundSetting();

        // ExcludeKeys returns every recorded key outside this allowed list, and all of them are
        // reported together in one ArgumentException.
        var unexpectedParameters = setting.ExcludeKeys(new string[] { ResourceStrings.Lookup(14046), ResourceStrings.Lookup(14029), ResourceStrings.Lookup(14066), ResourceStrings.Lookup(14068), ResourceStrings.Lookup(14062) });
        if (unexpectedParameters.Length != 0)
        {
            throw new ArgumentException(JoinStrings(unexpectedParameters), ResourceStrings.Lookup(14134));
        }
        // The next two checks reject a setting where only one of SoundStorageArea and SoundNumber
        // was assigned, and each case uses its own parameter name.
        bool areaOnly = setting.HasKey(ResourceStrings.Lookup(14046));
        if (!setting.HasKey(ResourceStrings.Lookup(14029)) && areaOnly)
        {
            throw new ArgumentException(ResourceStrings.Lookup(14126), ResourceStrings.Lookup(14306));
        }
        if (!setting.HasKey(ResourceStrings.Lookup(14046)) && setting.HasKey(ResourceStrings.Lookup(14029)))
        {
            throw new ArgumentException(ResourceStrings.Lookup(14126), ResourceStrings.Lookup(14217));
        }

        // At this point a missing sound number also means no area was set, so the default sound
        // number 1 is used.
        int sound_num = setting.SoundNumber;
        if (!setting.HasKey(ResourceStrings.Lookup(14029)))
        {
            sound_num = 1;
        }

        // The sound number is sent as a single byte, so it must be 1 to 255; 0 is rejected.
        if (sound_num < 1 || 255 < sound_num)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(14217), string.Format(ResourceStrings.Lookup(14269), sound_num));
        }

        // Count, Delay and Interval are each sent as two bytes, so each must fit 16 bits. Count
        // must be at least 1, while Delay and Interval may be 0.
        if (setting.Count < 1 || 65535 < setting.Count)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(13400), string.Format(ResourceStrings.Lookup(13386), setting.Count));
        }
        if (setting.Delay < 0 || 65535 < setting.Delay)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(13419), string.Format(ResourceStrings.Lookup(13413), setting.Delay));
        }
        if (setting.Interval < 0 || 65535 < setting.Interval)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(13318), string.Format(ResourceStrings.Lookup(13413), setting.Interval));
        }

        // Any area other than these two makes the indexer below throw KeyNotFoundException.
        Dictionary<MelodySpeakerSoundStorageArea, byte> area_table = new Dictionary<MelodySpeakerSoundStorageArea, byte>()
        {
            { MelodySpeakerSoundStorageArea.Area1, 0x00 },
            { MelodySpeakerSoundStorageArea.Area2, 0x01 }
        };
        byte area = area_table[setting.SoundStorageArea];

        // Each 16-bit value is written low byte first; for example Count 300 gives 300 % 0x100 =
        // 0x2C, then 300 / 0x100 = 0x01.
        this.AddCommands(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, (byte)'s', (byte)'O', 0x00, area, (byte)sound_num, (byte)(setting.Count % 0x100), (byte)(setting.Count / 0x100), (byte)(setting.Delay % 0x100), (byte)(setting.Delay / 0x100), (byte)(setting.Interval % 0x100), (byte)(setting.Interval / 0x100) });
    }

    public override void AppendSoundData(byte[] data, SoundSetting setting)
    {
        // This always throws, so with this builder only stored sounds can be played.
        throw new InvalidOperationException(ResourceStrings.Lookup(13365));
    }
}
