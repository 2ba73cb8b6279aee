/*
 * Computes barcode check values. It produces an ASCII Mod-10 digit, a Code 128 value modulo 103
 * and the two Code 93 values modulo 47.
 */
using System.Collections.Generic;
using System.Linq;

internal static class BarcodeChecksums
{
	/// <summary>
	/// Returns 0 when count exceeds the array length. Otherwise it weights the first count ASCII
	/// digits 3, 1, 3 and so on from the rightmost: "12" gives 2*3+1=7, so the check is '3' (0x33).
	/// </summary>
	internal static byte ComputeMod10CheckDigit(byte[] data, int count)
	{
		int length = data.Length;

		if (length < count)
		{
			return 0x0;
		}

		int sub = 0;

		int start = count - 1;

		for (int i = start; i >= 0; i--)
		{
			if ((i + (start % 2)) % 2 == 0)
			{
				sub += (data[i] - 0x30) * 3;
			}
			else
			{
				sub += data[i] - 0x30;
			}
		}

		sub = sub % 10;

		if (sub != 0)
		{
			sub = 10 - sub;
		}

		sub += 0x30;

		return (byte)sub;
	}

	internal static byte ComputeCode128CheckCharacter(List<byte> data)
	{
		int sub = 0;

		sub = sub + data[0];

		for (int j = 1; j < data.Count; j++)
		{
			sub = sub + (data[j] * j);
		}

		sub = sub % 103;

		return (byte)sub;
	}

	/// <summary>
	/// K is summed over the data with C appended, and both sums start at index 1.
	/// </summary>
	internal static byte[] ComputeCode93CheckCharacters(List<byte> data)
	{
		List<byte> sub = new List<byte>();

		sub.Add(ComputeCode93CheckC(data));

		List<byte> total = new List<byte>();

		total.AddRange(data);

		total.AddRange(sub);

		sub.Add(ComputeCode93CheckK(total));

		return sub.ToArray();
	}

	static byte ComputeCode93CheckC(List<byte> data)
	{
		int sub = 0;

		for (int i = 1; i < data.Count; i++)
		{
			sub = sub + data[i] * (((data.Count - i - 1) % 20) + 1);
		}

		sub = sub % 47;

		return (byte)sub;
	}

	static byte ComputeCode93CheckK(List<byte> data)
	{
		int sub = 0;

		for (int i = 1; i < data.Count; i++)
		{
			sub = sub + data[i] * (((data.Count - i - 1) % 15) + 1);
		}

		sub = sub % 47;

		return (byte)sub;
	}
}
