using System;

namespace MivaDex.StarIOExtension
{
	/// <summary>
	/// Entry point of the library: hands out the command builder of a printer emulation.
	/// </summary>
	public static class StarIoExt
	{
		public static ICommandBuilder CreateCommandBuilder(Emulation emulation)
		{
			switch (emulation)
			{
				case Emulation.StarPRNT:
				case Emulation.StarPRNTL:
					return new PrintCommandBuilder();
				case Emulation.StarLine:
					return new FullCommandBuilder();
				case Emulation.EscPos:
					return new BitmapCommandBuilder();
				case Emulation.EscPosMobile:
					return new RasterCommandBuilder();
				case Emulation.StarGraphic:
					return new ReducedCommandBuilder();
				default:
					throw new ArgumentOutOfRangeException("emulation");
			}
		}

		public static IDisplayCommandBuilder CreateDisplayCommandBuilder()
		{
			return new DisplayCommandBuilder();
		}

		public static IMelodySpeakerCommandBuilder CreateBasicSoundCommands()
		{
			return new BasicSoundCommands();
		}

		public static IMelodySpeakerCommandBuilder CreateExtendedSoundCommands()
		{
			return new ExtendedSoundCommands();
		}

		public static IPeripheralConnectParser CreateConnectionResponseParser()
		{
			return new ConnectionResponseParser();
		}

		public static IPeripheralConnectParser CreateStatusB1Parser()
		{
			return new StatusB1Parser();
		}

		public static IPeripheralConnectParser CreateStatusBAParser()
		{
			return new StatusBAParser();
		}

		public static IResponseParser CreatePayloadResponseParser()
		{
			return new PayloadResponseParser();
		}

		public static IPrintCommandBuilder CreateCommandBuffer()
		{
			return new CommandBuffer();
		}
	}
}
