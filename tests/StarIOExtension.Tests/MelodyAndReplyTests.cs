/*
 * Covers the melody speaker builders and the reply parsers. The sound builders are checked by
 * their Commands bytes and by the exception each raises on input it refuses. Wave builds an 8-bit
 * PCM WAV in memory for the upload path. Each parser test passes reply bytes with an explicit
 * length, then checks the ParseResult and the values read out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MivaDex.StarIOExtension;
using Xunit;

namespace StarIOExtension.Tests
{
	public class MelodyAndReplyTests
	{
		/// <summary>
		/// Reuses the spaced uppercase format of CommandBuilderTests, so the expected strings in
		/// both files read alike.
		/// </summary>
		static string Hex(byte[] bytes)
		{
			return CommandBuilderTests.Hex(bytes);
		}

		[Fact]
		public void PlayStoredSoundAcceptsOnlyItsKeys()
		{
			IMelodySpeakerCommandBuilder builder = StarIoExt.CreateBasicSoundCommands();
			builder.AppendSound(new SoundSetting { SoundStorageArea = MelodySpeakerSoundStorageArea.Area2, SoundNumber = 3, Count = 2 });

			// The sound number 3 and the count 2 appear as 03 and 02.
			Assert.Equal("1B 1D 73 4F 00 01 03 02 00 00 00 00 00", Hex(builder.Commands));
			// Setting Volume makes the basic builder throw ArgumentException.
			Assert.Throws<ArgumentException>(() => builder.AppendSound(new SoundSetting { Volume = 3 }));
		}

		/// <summary>
		/// A WAV file as the parser reads it; the chunk tags are the ones it looks for.
		/// </summary>
		static byte[] Wave(short channels, byte[] samples)
		{
			var wav = new List<byte>();
			wav.AddRange(Encoding.ASCII.GetBytes(ResourceStrings.Lookup(14082)));
			// 36 is the header bytes after this size field: 4 for the format tag, 8 + 16 for the
			// format chunk and 8 for the data chunk header.
			wav.AddRange(BitConverter.GetBytes(36 + samples.Length));
			wav.AddRange(Encoding.ASCII.GetBytes(ResourceStrings.Lookup(14085)));
			wav.AddRange(Encoding.ASCII.GetBytes(ResourceStrings.Lookup(14136)));
			wav.AddRange(BitConverter.GetBytes(16));
			wav.AddRange(BitConverter.GetBytes((short)1));
			wav.AddRange(BitConverter.GetBytes(channels));
			wav.AddRange(BitConverter.GetBytes(12800));
			wav.AddRange(BitConverter.GetBytes(12800 * channels));
			// With 8-bit samples, a block is one byte per channel, so the block align equals the
			// channel count.
			wav.AddRange(BitConverter.GetBytes(channels));
			wav.AddRange(BitConverter.GetBytes((short)8));
			wav.AddRange(Encoding.ASCII.GetBytes(ResourceStrings.Lookup(14131)));
			wav.AddRange(BitConverter.GetBytes(samples.Length));
			wav.AddRange(samples);
			return wav.ToArray();
		}

		[Fact]
		public void UploadEightBitWaveFlipsTheSampleSign()
		{
			IMelodySpeakerCommandBuilder builder = StarIoExt.CreateExtendedSoundCommands();
			builder.AppendSoundData(Wave(1, new byte[] { 0x80, 0xFF, 0x00 }), new SoundSetting { Volume = SoundSetting.VolumeMax });

			// The last three bytes are the samples with their top bit flipped: 80→00, FF→7F and
			// 00→80.
			Assert.Equal("1B 1D 73 52 01 0F 03 00 00 00 7F 80", Hex(builder.Commands));
			// Two-channel data is refused with FormatException.
			Assert.Throws<FormatException>(() => builder.AppendSoundData(Wave(2, new byte[] { 0x80, 0x80 }), null));
		}

		[Fact]
		public void StatusParsersReadTheConnectedBit()
		{
			IPeripheralConnectParser b1 = StarIoExt.CreateStatusB1Parser();
			IPeripheralConnectParser ba = StarIoExt.CreateStatusBAParser();

			// The leading 0x00 is skipped, so the parser looks for the header and does not need it
			// at offset 0.
			Assert.Equal(ParseResult.Success, b1.Parse(new byte[] { 0x00, 0x1B, 0x1E, 0x42, 0x31, 0x06 }, 6));
			Assert.True(b1.IsConnected);
			Assert.Equal(ParseResult.Success, ba.Parse(new byte[] { 0x1B, 0x1E, 0x42, 0x41, 0x04 }, 5));
			Assert.False(ba.IsConnected);
			// The BA parser returns Invalid for a B1-style reply.
			Assert.Equal(ParseResult.Invalid, ba.Parse(new byte[] { 0x1B, 0x1E, 0x42, 0x31, 0x06 }, 5));
		}

		[Fact]
		public void DisplayConnectionReplyMustHoldItsWholePayload()
		{
			IPeripheralCommandParser parser = (IPeripheralCommandParser)StarIoExt.CreateConnectionResponseParser();
			byte[] reply = { 0x1B, 0x1D, 0x29, 0x49, 0x03, 0x00, 0x34, 0x02, 0x00, 0x41, 0x42 };

			Assert.Equal("1B 1D 29 49 03 00 34 00 00", Hex(parser.SendCommands));
			Assert.Equal(ParseResult.Success, parser.Parse(reply, 11));
			// The reply's 02 00 announces two payload bytes. With a length of 10 the last one is
			// missing, so the reply is Invalid.
			Assert.Equal(ParseResult.Invalid, parser.Parse(reply, 10));
		}

		[Fact]
		public void FramedReplyPayload()
		{
			IResponseParser parser = StarIoExt.CreatePayloadResponseParser();

			Assert.Equal("1B 1D 42 32", Hex(parser.SendCommands));
			// The reply header repeats the four sent bytes, then gives the payload length 02 00,
			// little-endian.
			Assert.Equal(ParseResult.Success, parser.Parse(new byte[] { 0x1B, 0x1D, 0x42, 0x32, 0x02, 0x00, 0x78, 0x79 }, 8));
			Assert.Equal("78 79", Hex(parser.Payload));
		}

		[Fact]
		public void FramedReplyAfterAnIncompleteHeaderIsFound()
		{
			IResponseParser parser = StarIoExt.CreatePayloadResponseParser();
			// The first header, at offset 2, announces 8 bytes, more than follow it.
			byte[] reply = { 0x00, 0x00, 0x1B, 0x1D, 0x42, 0x32, 0x08, 0x00, 0x1B, 0x1D, 0x42, 0x32, 0x01, 0x00, 0x41 };

			// The first header's payload would start at offset 8, but only 7 bytes remain in the
			// 15. The parser therefore moves on to the header at offset 8, whose length 01 00
			// covers the single 0x41.
			Assert.Equal(ParseResult.Success, parser.Parse(reply, reply.Length));
			Assert.Equal("41", Hex(parser.Payload));
		}
	}
}
