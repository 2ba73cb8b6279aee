/*
 * Parses a wave byte array into a WaveData by searching the ASCII-decoded bytes for tags instead
 * of walking chunks. It first checks for the riff and wave tags. It then reads the format fields
 * right after the format chunk tag, and the size and sample bytes right after the data chunk tag.
 * ReadWave clears Wave first and sets it only on success, so after a failure Wave holds an empty
 * WaveData.
 */
using System;
using System.Linq;

internal class WaveFileParser
{
    private static readonly string riffTag = ResourceStrings.Lookup(14082);
    private static readonly string waveTag = ResourceStrings.Lookup(14085);
    private static readonly string formatChunkTag = ResourceStrings.Lookup(14136);
    private static readonly string dataChunkTag = ResourceStrings.Lookup(14131);

    private WaveData wave;
    public WaveData Wave
    {
        get
        {
            return this.wave;
        }

        set
        {
            this.wave = value;
        }
    }

    public WaveFileParser()
    {
        this.Wave = new WaveData();
    }

    public void ReadWave(byte[] data)
    {
        this.Wave = new WaveData();

        WaveData result = new WaveData();

        // ASCII decoding gives one character per byte, so string indexes double as byte offsets.
        // The riff and wave tags are matched case-sensitively, while the chunk searches run on an
        // upper-cased copy.
        string str = System.Text.Encoding.ASCII.GetString(data);
        if (!str.Contains(riffTag))
            throw new System.IO.InvalidDataException(ResourceStrings.Lookup(14053));
        if (!str.Contains(waveTag))
            throw new System.IO.InvalidDataException(ResourceStrings.Lookup(14014));

        int index = str.ToUpper().IndexOf(formatChunkTag);
        if (index < 0)
            throw new System.IO.InvalidDataException(ResourceStrings.Lookup(14167));

        // The fields follow in order with widths 4, 2, 2, 4, 4, 2, 2: chunk size, format,
        // channels, sample rate, byte rate, block align and bits per sample.
        index += formatChunkTag.Length;
        {
            // If the data ends early, Take returns fewer bytes than needed and BitConverter
            // throws, which aborts the parse.
            result.chunkSize = BitConverter.ToInt32(data.Skip(index).Take(4).ToArray(), 0);
            index += 4;

            int raw_format = BitConverter.ToInt16(data.Skip(index).Take(2).ToArray(), 0);
            result.format = GetFormat(raw_format);
            index += 2;

            result.channel = BitConverter.ToInt16(data.Skip(index).Take(2).ToArray(), 0);
            index += 2;

            result.samplerate = BitConverter.ToInt32(data.Skip(index).Take(4).ToArray(), 0);
            index += 4;

            result.bitrate = BitConverter.ToInt32(data.Skip(index).Take(4).ToArray(), 0);
            index += 4;

            result.blockAlign = BitConverter.ToInt16(data.Skip(index).Take(2).ToArray(), 0);
            index += 2;

            result.bitsPerSample = BitConverter.ToInt16(data.Skip(index).Take(2).ToArray(), 0);
        }

        index = str.ToUpper().IndexOf(dataChunkTag);
        if (index < 0)
            throw new System.IO.InvalidDataException(ResourceStrings.Lookup(14185));

        index += dataChunkTag.Length;
        {
            int dataSize = BitConverter.ToInt32(data.Skip(index).Take(4).ToArray(), 0);
            result.dataSize = dataSize;
            index += 4;

            // Take stops at the end of the array, so a truncated file gives fewer sample bytes
            // than dataSize says.
            result.sample = data.Skip(index).Take(dataSize).ToArray();
        }

        // The duration is dataSize divided by the byte-rate field, in milliseconds; 25600 bytes at
        // 25600 bytes per second gives 1000.
        result.lengthms = (int)((double)result.dataSize / (double)result.bitrate * 1000);

        this.Wave = result;
    }

    /// <summary>
    /// Unlisted format codes map to the enum's default value, not to an error.
    /// </summary>
    private AudioFormat GetFormat(int f)
    {
        switch (f)
        {
            case 1:
                return AudioFormat.PCM;
            case 2:
                return AudioFormat.CLAW;
            case 5:
                return AudioFormat.GSM610;
            case 6:
                return AudioFormat.CCITT_ALAW;
            case 7:
                return AudioFormat.CCITT_MLAW;

            default:
                return default(AudioFormat);
        }
    }
}
