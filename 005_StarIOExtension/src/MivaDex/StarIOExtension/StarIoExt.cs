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
	}
}
