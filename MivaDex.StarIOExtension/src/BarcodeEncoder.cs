/*
 * Turns a Code 128 request string into output for a printer. Every input starts with '{' and a set
 * letter 'A', 'B' or 'C'. After that come data bytes, and '{' pairs that switch set, shift one
 * character ('S') or insert a function character ('1'–'4', '{'). Each encoder walks the input
 * once, tracking the current CodeSet, and every step is driven by the same helpers (set selection,
 * shift and return, per-set conversion). EncodeData builds full symbol values with start, check
 * and stop. EncodeToIndices and the two static entry points build escaped byte streams without
 * those framing values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MivaDex.StarIOExtension;

/// <summary>
/// All tables below are property getters that build a new dictionary on each access, so no lookup
/// table is shared or changed between calls.
/// </summary>
internal class BarcodeEncoder : BarcodeBlockSet
{
    /// <summary>
    /// SetA, SetB and SetC are the sets a request can name. SetD and SetE are set only by an 'S'
    /// shift and last for one data character. UnknownSet marks an invalid set letter.
    /// </summary>
    internal enum CodeSet
    {
        SetA, SetB, SetC, SetD, SetE, UnknownSet
    }

    /// <summary>
    /// Start symbol value for each set that may begin a barcode. Only the three sets that
    /// GetInitialCodeType can return have entries.
    /// </summary>
    static Dictionary<CodeSet, byte> STARTDic
    {
        get
        {
            return new Dictionary<CodeSet, byte>()
            {
                { CodeSet.SetA, 103 },
                { CodeSet.SetB, 104 },
                { CodeSet.SetC, 105 },
            };
        }
    }

    /// <summary>
    /// Symbol values emitted for "{x" escapes while in set A (or SetD, which reuses this table).
    /// For example, "{B" gives 100 and "{S" gives 98. Characters missing here fall through to 0 in
    /// getOneShotCharacterAsEncodedCode.
    /// </summary>
    static Dictionary<byte, byte> sub_ADic
    {
        get
        {
            return new Dictionary<byte, byte>()
            {
                { (byte)'1', 102 },
                { (byte)'2', 97 },
                { (byte)'3', 96 },
                { (byte)'4', 101 },
                { (byte)'B', 100 },
                { (byte)'C', 99 },
                { (byte)'S', 98 },
            };
        }
    }

    /// <summary>
    /// Escape table for set B (and SetE). It differs from set A in the values for '4' and 'A', and
    /// it also maps '{', giving 91, the set B value of the '{' character itself (0x7B − 32).
    /// </summary>
    static Dictionary<byte, byte> sub_BDic
    {
        get
        {
            return new Dictionary<byte, byte>()
            {
                { (byte)'1', 102 },
                { (byte)'2', 97 },
                { (byte)'3', 96 },
                { (byte)'4', 100 },
                { (byte)'A', 101 },
                { (byte)'C', 99 },
                { (byte)'S', 98 },
                { (byte)'{', 91 },
            };
        }
    }

    /// <summary>
    /// Escape table for set C. It holds only FNC1 and the switches to A and B, so any other escape
    /// in set C yields 0.
    /// </summary>
    static Dictionary<byte, byte> sub_CDic
    {
        get
        {
            return new Dictionary<byte, byte>()
            {
                { (byte)'1', 102 },
                { (byte)'A', 101 },
                { (byte)'B', 100 },
            };
        }
    }

    /// <summary>
    /// Gives one resource string for each symbol value 0–106. ToCodeString uses it to turn symbol
    /// values into text, and any value outside this key range makes ToCodeString fail.
    /// </summary>
    static Dictionary<int, string> codeInfoDict
    {
        get
        {
            return new Dictionary<int, string>()
            {
                { 0, ResourceStrings.Lookup(13160) },{ 1, ResourceStrings.Lookup(13156) },{ 2, ResourceStrings.Lookup(13072) },{ 3, ResourceStrings.Lookup(13068) },
                { 4, ResourceStrings.Lookup(13112) },{ 5, ResourceStrings.Lookup(13108) },{ 6, ResourceStrings.Lookup(13088) },{ 7, ResourceStrings.Lookup(13276) },
                { 8, ResourceStrings.Lookup(13256) },{ 9, ResourceStrings.Lookup(13252) },{ 10, ResourceStrings.Lookup(13296) },{ 11, ResourceStrings.Lookup(13292) },
                { 12, ResourceStrings.Lookup(13208) },{ 13, ResourceStrings.Lookup(13204) },{ 14, ResourceStrings.Lookup(13184) },{ 15, ResourceStrings.Lookup(13244) },
                { 16, ResourceStrings.Lookup(13224) },{ 17, ResourceStrings.Lookup(13220) },{ 18, ResourceStrings.Lookup(12368) },{ 19, ResourceStrings.Lookup(12364) },
                { 20, ResourceStrings.Lookup(12408) },{ 21, ResourceStrings.Lookup(12404) },{ 22, ResourceStrings.Lookup(12384) },{ 23, ResourceStrings.Lookup(12316) },
                { 24, ResourceStrings.Lookup(12296) },{ 25, ResourceStrings.Lookup(12292) },{ 26, ResourceStrings.Lookup(12336) },{ 27, ResourceStrings.Lookup(12332) },
                { 28, ResourceStrings.Lookup(12504) },{ 29, ResourceStrings.Lookup(12500) },{ 30, ResourceStrings.Lookup(12480) },{ 31, ResourceStrings.Lookup(12540) },
                { 32, ResourceStrings.Lookup(12520) },{ 33, ResourceStrings.Lookup(12516) },{ 34, ResourceStrings.Lookup(12432) },{ 35, ResourceStrings.Lookup(12428) },
                { 36, ResourceStrings.Lookup(12472) },{ 37, ResourceStrings.Lookup(12468) },{ 38, ResourceStrings.Lookup(12448) },{ 39, ResourceStrings.Lookup(12636) },
                { 40, ResourceStrings.Lookup(12616) },{ 41, ResourceStrings.Lookup(12612) },{ 42, ResourceStrings.Lookup(12656) },{ 43, ResourceStrings.Lookup(12652) },
                { 44, ResourceStrings.Lookup(12568) },{ 45, ResourceStrings.Lookup(12564) },{ 46, ResourceStrings.Lookup(12544) },{ 47, ResourceStrings.Lookup(12604) },
                { 48, ResourceStrings.Lookup(12584) },{ 49, ResourceStrings.Lookup(12580) },{ 50, ResourceStrings.Lookup(12752) },{ 51, ResourceStrings.Lookup(12748) },
                { 52, ResourceStrings.Lookup(12792) },{ 53, ResourceStrings.Lookup(12788) },{ 54, ResourceStrings.Lookup(12768) },{ 55, ResourceStrings.Lookup(12700) },
                { 56, ResourceStrings.Lookup(12680) },{ 57, ResourceStrings.Lookup(12676) },{ 58, ResourceStrings.Lookup(12720) },{ 59, ResourceStrings.Lookup(12716) },
                { 60, ResourceStrings.Lookup(15960) },{ 61, ResourceStrings.Lookup(15956) },{ 62, ResourceStrings.Lookup(15936) },{ 63, ResourceStrings.Lookup(15996) },
                { 64, ResourceStrings.Lookup(15976) },{ 65, ResourceStrings.Lookup(15972) },{ 66, ResourceStrings.Lookup(15888) },{ 67, ResourceStrings.Lookup(15884) },
                { 68, ResourceStrings.Lookup(15928) },{ 69, ResourceStrings.Lookup(15924) },{ 70, ResourceStrings.Lookup(15904) },{ 71, ResourceStrings.Lookup(16092) },
                { 72, ResourceStrings.Lookup(16072) },{ 73, ResourceStrings.Lookup(16068) },{ 74, ResourceStrings.Lookup(16112) },{ 75, ResourceStrings.Lookup(16108) },
                { 76, ResourceStrings.Lookup(16024) },{ 77, ResourceStrings.Lookup(16020) },{ 78, ResourceStrings.Lookup(16000) },{ 79, ResourceStrings.Lookup(16060) },
                { 80, ResourceStrings.Lookup(16040) },{ 81, ResourceStrings.Lookup(16036) },{ 82, ResourceStrings.Lookup(16208) },{ 83, ResourceStrings.Lookup(16204) },
                { 84, ResourceStrings.Lookup(16248) },{ 85, ResourceStrings.Lookup(16244) },{ 86, ResourceStrings.Lookup(16224) },{ 87, ResourceStrings.Lookup(16156) },
                { 88, ResourceStrings.Lookup(16136) },{ 89, ResourceStrings.Lookup(16132) },{ 90, ResourceStrings.Lookup(16176) },{ 91, ResourceStrings.Lookup(16172) },
                { 92, ResourceStrings.Lookup(16344) },{ 93, ResourceStrings.Lookup(16340) },{ 94, ResourceStrings.Lookup(16320) },{ 95, ResourceStrings.Lookup(16380) },
                { 96, ResourceStrings.Lookup(16360) },{ 97, ResourceStrings.Lookup(16356) },{ 98, ResourceStrings.Lookup(16272) },{ 99, ResourceStrings.Lookup(16268) },
                { 100, ResourceStrings.Lookup(16312) },{ 101, ResourceStrings.Lookup(16308) },{ 102, ResourceStrings.Lookup(16288) },{ 103, ResourceStrings.Lookup(15452) },
                { 104, ResourceStrings.Lookup(15432) },{ 105, ResourceStrings.Lookup(15428) },{ 106, ResourceStrings.Lookup(15472) }
            };
        }
    }

    /// <summary>
    /// Dot count per BarcodeWidth. Mode1–Mode5 and ExtMode1–ExtMode5 give 2 to 6 dots. Modes 6–9 of
    /// both groups all give 1.
    /// </summary>
    static Dictionary<BarcodeWidth, int> ModuleToDotDict
    {
        get
        {
            return new Dictionary<BarcodeWidth, int>()
            {
                { BarcodeWidth.Mode1, 2 },
                { BarcodeWidth.Mode2, 3 },
                { BarcodeWidth.Mode3, 4 },
                { BarcodeWidth.Mode4, 5 },
                { BarcodeWidth.Mode5, 6 },
                { BarcodeWidth.Mode6, 1 },
                { BarcodeWidth.Mode7, 1 },
                { BarcodeWidth.Mode8, 1 },
                { BarcodeWidth.Mode9, 1 },
                { BarcodeWidth.ExtMode1, 2 },
                { BarcodeWidth.ExtMode2, 3 },
                { BarcodeWidth.ExtMode3, 4 },
                { BarcodeWidth.ExtMode4, 5 },
                { BarcodeWidth.ExtMode5, 6 },
                { BarcodeWidth.ExtMode6, 1 },
                { BarcodeWidth.ExtMode7, 1 },
                { BarcodeWidth.ExtMode8, 1 },
                { BarcodeWidth.ExtMode9, 1 },
            };
        }
    }

    internal BarcodeEncoder(int id) : base(id)
    {
    }

    /// <summary>
    /// Printing goes through the base class with this encoder's module width table.
    /// </summary>
    internal override void WriteBarcodeData(byte[] data, BarcodeWidth Width)
    {
        PrintWithModuleWidth(data, Width, false);
    }

    /// <summary>
    /// Produces full Code 128 symbol values: start, data values, check character, stop 106. It
    /// returns null on a malformed header, an unknown set letter, a trailing '{', or an escape
    /// letter outside the nine allowed. Example: "{B" + "AB" → start 104, then 0x41−32=33 and
    /// 0x42−32=34, then the check value over [104,33,34], then 106.
    /// </summary>
    protected override byte[] EncodeData(byte[] data)
    {
        if (!VerifyPrintData(data))
        {
            return null;
        }

        // data[1] is always present here because VerifyPrintData rejects inputs shorter than two
        // bytes.
        CodeSet startType = GetInitialCodeType(data[1]);

        CodeSet nowCode = startType;
        if (nowCode == CodeSet.UnknownSet)
        {
            return null;
        }

        List<byte> res = new List<byte>();
        if (!STARTDic.ContainsKey(nowCode))
        {
            return null;
        }
        // The start value must be the first element, because the check character is computed over
        // the whole list built so far.
        res.Add(STARTDic[nowCode]);

        // Start from 2 because access to next byte if it is necessary (index of first print data is 2).
        // [0] - '{', [1] - startType.
        for (int i = 2; i < data.Length; i++)
        {
            byte nowByte = data[i];
            // A '{' starts a two-byte escape, and the byte after it selects the action.
            if (nowByte == (byte)'{')
            {
                // result byte has 2 bytes if there is '{' before command.
                int indexNextByte = i + 1;
                if (data.Length <= indexNextByte)
                {
                    return null;
                }

                byte dataCode = data[indexNextByte];
                if (!isSpecifyOneShotCharacter(dataCode))
                {
                    return null;
                }
                // Emit the escape's value with the set that is current before the switch, because
                // the tables depend on it. Only then update the set for the bytes that follow.
                res.Add(getOneShotCharacterAsEncodedCode(dataCode, nowCode));
                // Set switches and shifts change nowCode here. The function escapes clear any
                // pending SetD or SetE, so a shift followed by "{1" is consumed by the function
                // character.
                nowCode = getCodeTypeFromSpecifyOneShotCharacter(dataCode, nowCode);
                i++; // Increment explicitly because access to next byte if it is necessary.
            }
            else
            {
                // Bytes that have no value in the current set add nothing, so they vanish silently
                // instead of failing the encode.
                res.AddRange(getAsRawData(nowByte, nowCode));
                // Once one data character has been written in a shifted set, the encoder returns
                // to the base set.
                nowCode = largelyNotAffectingCode(nowCode);
            }
        }

        // Calculate check digit.
        res.Add(BarcodeChecksums.ComputeCode128CheckCharacter(res));

        // Stop character.
        res.Add(106);

        return res.ToArray();
    }

    /// <summary>
    /// Produces a byte-level stream as ints, not symbol values. It has no start, check or stop
    /// characters. Set switches emit nothing and only change state. Function escapes become single
    /// codes. Data bytes pass through getAsGS1Raw, so in set C one value becomes two ASCII digits.
    /// </summary>
    protected override int[] EncodeToIndices(byte[] data)
    {
        if (!VerifyPrintData(data))
        {
            return null;
        }

        CodeSet startType = GetInitialCodeType(data[1]);

        CodeSet nowCode = startType;
        if (nowCode == CodeSet.UnknownSet)
        {
            return null;
        }

        List<byte> byteList = new List<byte>();
        // The start dictionary is only consulted as a guard here, and no start value is added to
        // the output.
        if (!STARTDic.ContainsKey(nowCode))
        {
            return null;
        }

        // Start from 2 because access to next byte if it is necessary (index of first print data is 2).
        // [0] - '{', [1] - startType.
        for (int i = 2; i < data.Length; i++)
        {
            byte nowByte = data[i];
            if (nowByte == (byte)'{')
            {
                // result byte has 2 bytes if there is '{' before command.
                int indexNextByte = i + 1;
                if (data.Length <= indexNextByte)
                {
                    return null;
                }

                byte dataCode = data[indexNextByte];
                if (!isSpecifyOneShotCharacter(dataCode))
                {
                    return null;
                }
                // Only these five escapes produce output. The letter escapes A, B, C and S only
                // alter nowCode.
                if (dataCode == '{' || dataCode == '1' || dataCode == '2' || dataCode == '3' || dataCode == '4')
                {
                    // '1' ~ '4' & '{' are same int as 129 ~ 132 & 123. (convert)
                    byteList.Add((byte)getOneShotCharacterAsCodeNumber(dataCode));
                }
                else
                {
                    // An 'S' escape never moves into or out of SetC, and getAsGS1Raw treats only
                    // SetC differently. So in this method a shift does not change the output
                    // bytes.
                    nowCode = getCodeTypeFromSpecifyOneShotCharacter(dataCode, nowCode);
                }
                i++; // Increment explicitly because access to next byte if it is necessary.
            }
            else
            {
                // Unlike EncodeData, no range check applies here: outside set C, every data byte
                // is copied unchanged.
                byteList.AddRange(getAsGS1Raw(nowByte, nowCode));
                nowCode = largelyNotAffectingCode(nowCode);
            }
        }

        // The bytes are widened one by one so that callers receive an int array. Function codes
        // above 127 stay positive (129–132).
        int[] dataArray = new int [byteList.Count];
        for (int i = 0; i < byteList.Count; i++)
        {
            dataArray[i] = byteList[i];
        }
        return dataArray;
    }

    /// <summary>
    /// Concatenates the resource string for each symbol value in order, then appends one closing
    /// string. Input is expected to be symbol values such as those from EncodeData.
    /// </summary>
    protected override string ToCodeString(byte[] data)
    {
        var sb = new StringBuilder();
        foreach (var t in data)
        {
            if (codeInfoDict.ContainsKey(t))
            {
                var defaultString = codeInfoDict[t];
                sb.Append(defaultString);
            }
            else
            {
                // A single value outside 0–106 discards all text built so far.
                return null;
            }
        }
        // This string is appended once after all symbols, including for an empty input.
        sb.Append(ResourceStrings.Lookup(15468));
        return sb.ToString();
    }

    /// <summary>
    /// The base helper reads the dot count for this width from ModuleToDotDict.
    /// </summary>
    protected override int GetModuleWidth(BarcodeWidth x)
    {
        return GetValueWithBarcodeWidth(x, ModuleToDotDict);
    }

    /// <summary>
    /// Escaped byte stream with '%' escapes for '%', control characters and DEL, and function codes
    /// '%' followed by '1'–'4'.
    /// </summary>
    internal static byte[] EncodeStandard(byte[] data)
    {
        return EncodeCode128_irregular_dynamic(data, false);
    }

    /// <summary>
    /// Passes isGS1 = true, which sends raw bytes through unescaped and gives function codes '%'
    /// followed by 193–196.
    /// </summary>
    internal static byte[] EncodeExtended(byte[] data)
    {
        return EncodeCode128_irregular_dynamic(data, true);
    }


    /// <summary>
    /// Like EncodeToIndices, it writes no start, check or stop. Here, though, only '1'–'4' escapes
    /// emit bytes; "{{" and set letters emit nothing. isGS1 controls both how function codes are
    /// numbered and, passed on as isLegacyGS, whether data bytes are escaped.
    /// </summary>
    private static byte[] EncodeCode128_irregular_dynamic(byte[] data, bool isGS1)
    {
        if (!VerifyPrintData(data))
        {
            return null;
        }

        CodeSet startType = GetInitialCodeType(data[1]);

        CodeSet nowCode = startType;
        if (nowCode == CodeSet.UnknownSet)
        {
            return null;
        }

        List<byte> res = new List<byte>();

        // Start from 2 because access to next byte if it is necessary (index of first print data is 2).
        // [0] - '{', [1] - startType.
        for (int i = 2; i < data.Length; i++)
        {
            byte nowByte = data[i];
            if (nowByte == (byte)'{')
            {
                // result byte has 2 bytes if there is '{' before command.
                int indexNextByte = i + 1;
                if (data.Length <= indexNextByte)
                {
                    return null;
                }

                byte dataCode = data[indexNextByte];
                if (!isSpecifyOneShotCharacter(dataCode))
                {
                    return null;
                }

                // Appends two bytes for '1'–'4' and an empty array for the other seven escape
                // letters.
                res.AddRange(getOneShotCharacterAsEncodedCode_dynamic(dataCode, isGS1));
                nowCode = getCodeTypeFromSpecifyOneShotCharacter(dataCode, nowCode);
                i++; // Increment explicitly because access to next byte if it is necessary.
            }
            else
            {
                res.AddRange(getAsRawData_dynamic(nowByte, nowCode, isGS1));
                nowCode = largelyNotAffectingCode(nowCode);
            }
        }

        // Bytes that no helper accepts contribute empty arrays, so the result may be shorter than
        // the input data. For an input of only "{A", it is empty.
        return res.ToArray();
    }

    /// <summary>
    /// Checks only the length and the leading '{'. The set letter in data[1] is validated later by
    /// GetInitialCodeType.
    /// </summary>
    static bool VerifyPrintData(Byte[] data)
    {
        // Minimum print contents is '{' + specifyCode. (2 byte).
        int dataLen = data.Length;
        if (dataLen <= 1)
        {
            return false;
        }

        // First byte verification.
        if (data[0] != '{')
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Lowercase letters and any other byte map to UnknownSet, which makes every caller return
    /// null.
    /// </summary>
    static CodeSet GetInitialCodeType(byte dataCode)
    {
        CodeSet initialCodeType;
        switch (dataCode)
        {
            case (byte)'A':
                initialCodeType = CodeSet.SetA;
                break;
            case (byte)'B':
                initialCodeType = CodeSet.SetB;
                break;
            case (byte)'C':
                initialCodeType = CodeSet.SetC;
                break;
            default:
                // if invalid data or none designation, the code set is unknown.
                initialCodeType = CodeSet.UnknownSet;
                break;
        }
        return initialCodeType;
    }

    static Boolean isSpecifyOneShotCharacter(byte dataCode)
    {
        // The nine bytes that may follow '{'. A function escape ('1'–'4'), a set switch ('A', 'B',
        // 'C'), a shift ('S') or a literal '{'.
        return Array.IndexOf(new byte[9] { (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'A', (byte)'B', (byte)'C', (byte)'S', (byte)'{' }, dataCode) != -1;
    }

    /// <summary>
    /// Encodes function characters '1'–'4' as '%' followed by the digit's value plus an offset. Any
    /// other byte produces an empty array.
    /// </summary>
    static byte[] ConvertOneShotCodeToByteArray(byte oneShotCode, int gsStandardAdd)
    {
        List<byte> byteList = new List<byte>();
        // '1' ~ '4'
        if (49 <= oneShotCode && oneShotCode <= 52)
        {
            byteList.Add(37); // '%'
            // Example: '3' (51) with offset 48 gives 51−48+48 = 51, i.e. "%3". With offset 192 it
            // gives 195.
            byteList.Add((byte)(oneShotCode - 48 + gsStandardAdd));
        }

        return byteList.ToArray();
    }

    /// <summary>
    /// Picks the escape table from the set active before the escape. SetD uses the A table and SetE
    /// the B table.
    /// </summary>
    static byte getOneShotCharacterAsEncodedCode(byte dataCode, CodeSet nowCode)
    {
        Dictionary<byte, byte> subDic = null;
        switch (nowCode)
        {
            case CodeSet.SetA:
            case CodeSet.SetD:
                subDic = sub_ADic;
                break;

            case CodeSet.SetB:
            case CodeSet.SetE:
                subDic = sub_BDic;
                break;

            case CodeSet.SetC:
                subDic = sub_CDic;
                break;
        }

        if (subDic != null && subDic.ContainsKey(dataCode))
        {
            return subDic[dataCode];
        }
        // Reached for UnknownSet or an escape missing from the chosen table.
        return 0;
    }

    /// <summary>
    /// The offset 192 puts GS1 function codes at 193–196. The offset 48 gives the ASCII digits
    /// '1'–'4' back.
    /// </summary>
    static byte[] getOneShotCharacterAsEncodedCode_dynamic(byte dataCode, bool isGS1)
    {
        int gsStandardAdd;
        if (isGS1)
        {
            gsStandardAdd = 192;
        }
        else
        {
            gsStandardAdd = 48;
        }
        return ConvertOneShotCodeToByteArray(dataCode, gsStandardAdd);
    }

    /// <summary>
    /// Maps '{' to itself (123) and '1'–'4' to 129–132. Example: '3' → 129 + (51−49) = 131. Callers
    /// pass only these five bytes.
    /// </summary>
    static byte getOneShotCharacterAsCodeNumber(byte dataCode)
    {
        // '{' is '{'.
        if (dataCode == (byte)'{')
        {
            return dataCode;
        }

        // '1' ~ '4' is 129 ~ 132.
        return (byte)((byte)129 + (dataCode - (byte)49));
    }

    // Return newCodeType that is a change of code along with dataCode.
    static CodeSet getCodeTypeFromSpecifyOneShotCharacter(byte dataCode, CodeSet codeType)
    {
        // 'A', 'B' and 'C' switch sets permanently. 'S' starts a one-character shift. Every other
        // allowed escape only ends a pending shift.
        switch (dataCode)
        {
            case (byte)'A':
                codeType = CodeSet.SetA;
                break;

            case (byte)'B':
                codeType = CodeSet.SetB;
                break;

            case (byte)'C':
                codeType = CodeSet.SetC;
                break;

            case (byte)'S':
                // From SetC the shift leaves the set unchanged, because startSpecifiedCharacter
                // has no case for it.
                codeType = startSpecifiedCharacter(codeType);
                break;

            default:
                // Does not return SetD and SetE.
                codeType = largelyNotAffectingCode(codeType);
                break;
        }
        return codeType;
    }

    // Returns to the base code set after a single shifted character.
    static CodeSet largelyNotAffectingCode(CodeSet codeType)
    {
        // SetD (shift from B) goes back to SetB, SetE (shift from A) goes back to SetA.
        switch (codeType)
        {
            // A shifted state lasts one character: callers call this after each data byte and
            // after each function escape.
            case CodeSet.SetD:
                codeType = CodeSet.SetB;
                break;

            case CodeSet.SetE:
                codeType = CodeSet.SetA;
                break;
        }

        return codeType;
    }

    /// <summary>
    /// A shift always targets the opposite alphabet. From A it goes to SetE, which is read with the
    /// B tables. From B it goes to SetD, read with the A tables. SetC and UnknownSet are returned
    /// unchanged.
    /// </summary>
    static CodeSet startSpecifiedCharacter(CodeSet before)
    {
        CodeSet newCodeType = before;
        switch (before)
        {
            case CodeSet.SetA:
            case CodeSet.SetD:
                newCodeType = CodeSet.SetE;
                break;

            case CodeSet.SetB:
            case CodeSet.SetE:
                newCodeType = CodeSet.SetD;
                break;
        }

        return newCodeType;
    }

    /// <summary>
    /// Converts one data byte into a symbol value using the set the shift state points to. Example:
    /// in SetA after "{S", 'a' (0x61) is read as set B and gives 0x61−32 = 65.
    /// </summary>
    static byte[] getAsRawData(byte dataCode, CodeSet codeType)
    {
        byte[] res = new byte[0];

        switch (codeType)
        {
            case CodeSet.SetA:
            case CodeSet.SetD:
                res = getAsRawDataByCodeTypeA(dataCode);
                break;

            case CodeSet.SetB:
            case CodeSet.SetE:
                res = getAsEncodedBytesByCodeTypeB(dataCode);
                break;

            case CodeSet.SetC:
                res = getAsEncodedBytesByCodeTypeC(dataCode);
                break;
        }

        return res;
    }

    /// <summary>
    /// Example in set C: value 47 → '4' (52), '7' (55). Other sets return the byte unchanged.
    /// </summary>
    static byte[] getAsGS1Raw(byte dataCode, CodeSet codeType)
    {
        List<byte> res = new List<byte>();

        // CodeSet.SetC stores the value as two digits.
        if (codeType == CodeSet.SetC)
        {
            res.Add((byte)(dataCode / 10 + 48));
            res.Add((byte)(dataCode % 10 + 48));
        }
        else
        {
            res.Add(dataCode);
        }

        return res.ToArray();
    }

    /// <summary>
    /// The same dispatch as getAsRawData, but it outputs bytes rather than symbol values. Set C
    /// becomes two ASCII digits.
    /// </summary>
    static byte[] getAsRawData_dynamic(byte dataCode, CodeSet codeType, bool isLegacyGS)
    {
        var res = new List<byte>();

        switch (codeType)
        {
            case CodeSet.SetA:
            case CodeSet.SetD:
                res.AddRange(getAsRawDataByCodeTypeA(dataCode, isLegacyGS));
                break;

            case CodeSet.SetB:
            case CodeSet.SetE:
                res.AddRange(getAsEncodedBytesByCodeTypeB(dataCode, isLegacyGS));
                break;

            case CodeSet.SetC:
                res.AddRange(getAsDigitsByCodeTypeC(dataCode));
                break;
        }

        return res.ToArray();
    }

    /// <summary>
    /// Maps control characters 0x00–0x1F to symbol values 64–95 and 0x20–0x5F to 0–63. Example: CR
    /// (0x0D) → 77, 'A' (0x41) → 33.
    /// </summary>
    static byte[] getAsRawDataByCodeTypeA(byte dataCode)
    {
        List<byte> res = new List<byte>();

        // Bytes above 0x5F have no set A value, so an empty array is returned.
        if (dataCode <= 0x1F)
        {
            // If dataCode is between 0x00 and 0x1F, adds 64.
            res.Add((byte)(dataCode + 64));
        }
        else if (dataCode <= 0x5F)
        {
            // If dataCode is between 0x20 and 0x5F, subtracts 32.
            res.Add((byte)(dataCode - 32));
        }

        return res.ToArray();
    }

    /// <summary>
    /// With isLegacyGS, every byte up to 0x5F, control characters included, is copied as is.
    /// Without it, '%' and control characters are escaped so that '%' stays free as the escape
    /// marker.
    /// </summary>
    static byte[] getAsRawDataByCodeTypeA(byte dataCode, bool isLegacyGS)
    {
        List<byte> res = new List<byte>();

        if (isLegacyGS)
        {
            if (dataCode <= 0x5F)
            {
                res.Add(dataCode);
            }
        }
        else if (dataCode == 0x25)
        {
            // '%' is escaped as "%0".
            res.Add(0x25);
            res.Add(0x30);
        }
        else if (dataCode <= 0x1F)
        {
            // Control characters are escaped with '%'.
            res.Add(0x25);
            // Example: TAB (0x09) → '%', 0x49 ('I').
            res.Add((byte)(dataCode + 64));
        }
        else if (dataCode <= 0x5F)
        {
            res.Add(dataCode);
        }

        return res.ToArray();
    }

    /// <summary>
    /// Maps 0x20–0x7F to symbol values 0–95. For example, '~' (0x7E) → 94. Bytes outside that range
    /// yield an empty array.
    /// </summary>
    static byte[] getAsEncodedBytesByCodeTypeB(byte dataCode)
    {
        List<byte> res = new List<byte>();

        // ascii - 32 for 0x20 ~ 0x7F.
        if (0x20 <= dataCode && dataCode <= 0x7F)
        {
            res.Add((byte)(dataCode - 32));
        }

        return res.ToArray();
    }

    /// <summary>
    /// Without isLegacyGS, '%' and DEL get two-byte escapes and other printable bytes are copied.
    /// With it, '%' is copied raw and DEL (0x7F) is dropped, since it falls outside 0x20–0x7E.
    /// </summary>
    static byte[] getAsEncodedBytesByCodeTypeB(byte dataCode, bool isLegacyGS)
    {
        List<byte> res = new List<byte>();

        if (dataCode == 0x25 && !isLegacyGS)
        {
            // '%' is escaped as "%0".
            res.Add(0x25);
            res.Add(0x30);
        }
        else if (dataCode == 0x7F && !isLegacyGS)
        {
            // DEL is escaped as "%5".
            res.Add(0x25);
            res.Add(0x35);
        }
        else if (0x20 <= dataCode && dataCode <= 0x7E)
        {
            res.Add(dataCode);
        }

        return res.ToArray();
    }

    /// <summary>
    /// In set C each input byte is already a two-digit value 0–99 and becomes its own symbol value.
    /// Larger bytes are dropped.
    /// </summary>
    static byte[] getAsEncodedBytesByCodeTypeC(byte dataCode)
    {
        List<byte> res = new List<byte>();

        if (dataCode <= 99)
        {
            res.Add(dataCode);
        }

        return res.ToArray();
    }

    /// <summary>
    /// Example: 5 → '0', '5'. Values above 99 yield an empty array.
    /// </summary>
    static byte[] getAsDigitsByCodeTypeC(byte dataCode)
    {
        List<byte> res = new List<byte>();

        if (dataCode <= 99)
        {
            res.Add((byte)(dataCode / 10 + 48));
            res.Add((byte)(dataCode % 10 + 48));
        }

        return res.ToArray();
    }
}
