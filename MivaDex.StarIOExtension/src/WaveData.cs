/// <summary>
/// Encoding of a WAV file, from its format code (1, 2, 5, 6, 7). An unknown code reads as
/// default(AudioFormat), which is none of these.
/// </summary>
internal enum AudioFormat
{
	PCM = 1,
	CLAW = 2,
	GSM610 = 5,
	CCITT_ALAW = 6,
	CCITT_MLAW = 7
}

/// <summary>
/// Header fields and samples of a WAV file, as WaveFileParser reads them.
/// </summary>
internal class WaveData
{
	public int chunkSize;
	public AudioFormat format;
	public int channel;
	public int samplerate;
	public int bitrate;
	public int blockAlign;
	public int bitsPerSample;
	public int dataSize;
	public byte[] sample;
	public int lengthms;
}
