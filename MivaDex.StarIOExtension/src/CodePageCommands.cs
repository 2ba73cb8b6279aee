/*
 * These methods select a printer code page by looking up a byte for a CodePageType in a per-method
 * table and appending one command that carries it. Two command forms are used.
 * AppendCodePageWithTable and AppendCodePageUtf8 send four bytes, Esc, GS, 0x74 and the value,
 * while AppendCodePageSimple and AppendCodePageBasic send three bytes, Esc, 0x74 and the value.
 * Each table uses its own numbering, so a byte taken from one variant means nothing in another. No
 * state is shared between calls.
 */
using System.Collections.Generic;
using MivaDex.StarIOExtension;

class CodePageCommands
{
    /// <summary>
    /// Every CodePageType must have a key here, or the indexer throws KeyNotFoundException. Each
    /// table is built anew on every call. Several entries share a byte, such as CP999 and CP1252 at
    /// 32, so they select the same printer page.
    /// </summary>
    public static void AppendCodePageWithTable(List<byte> commands, CodePageType codePageType)
    {
        // This table holds 43 entries, and so does each of the other tables. Adding a CodePageType
        // member therefore means adding a key to all four tables, or that variant throws for the
        // new member. A key listed twice in an initializer makes the Dictionary constructor throw
        // ArgumentException at call time.
        Dictionary<CodePageType, byte> data = new Dictionary<CodePageType, byte>(){
            {CodePageType.CP437, 1},
            {CodePageType.CP737, 15},
            {CodePageType.CP772, 19},
            {CodePageType.CP774, 20},
            {CodePageType.CP851, 16},
            {CodePageType.CP852, 5},
            {CodePageType.CP855, 11},
            {CodePageType.CP857, 12},
            {CodePageType.CP858, 4},
            {CodePageType.CP860, 6},
            {CodePageType.CP861, 7},
            {CodePageType.CP862, 13},
            {CodePageType.CP863, 8},
            {CodePageType.CP864, 14},
            {CodePageType.CP865, 9},
            {CodePageType.CP866, 10},
            {CodePageType.CP869, 17},
            {CodePageType.CP874, 21},
            {CodePageType.CP928, 18},
            {CodePageType.CP932, 2},
            {CodePageType.CP998, 0},
            {CodePageType.CP999, 32},
            {CodePageType.CP1001, 72},
            {CodePageType.CP1250, 33},
            {CodePageType.CP1251, 34},
            {CodePageType.CP1252, 32},
            {CodePageType.CP2001, 73},
            {CodePageType.CP3001, 74},
            {CodePageType.CP3002, 75},
            {CodePageType.CP3011, 76},
            {CodePageType.CP3012, 77},
            {CodePageType.CP3021, 78},
            {CodePageType.CP3041, 79},
            {CodePageType.CP3840, 64},
            {CodePageType.CP3841, 65},
            {CodePageType.CP3843, 66},
            {CodePageType.CP3844, 67},
            {CodePageType.CP3845, 68},
            {CodePageType.CP3846, 69},
            {CodePageType.CP3847, 70},
            {CodePageType.CP3848, 71},
            {CodePageType.UTF8, 128},
            {CodePageType.Blank, 255}
        };

        // The lookup runs while the array is being built and before AddRange. So if a key is
        // missing, the exception leaves the list untouched. Example: CP858 appends Esc, GS, 0x74,
        // 4.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x74, data[codePageType] });
    }

    /// <summary>
    /// Ignores both arguments and appends nothing. A CodePageType missing from the tables causes no
    /// error here.
    /// </summary>
    public static void AppendCodePageNoop(List<byte> commands, CodePageType codePageType)
    {

    }

    /// <summary>
    /// Many code pages map to 0 here, so they are sent as the same page as CP437. Blank maps to
    /// 255.
    /// </summary>
    public static void AppendCodePageSimple(List<byte> commands, CodePageType codePageType)
    {
        // Only a handful of values other than 0 appear here: 1, 3, 4, 5, 16, 17, 18, 19 and 255.
        // CP999 and CP1252 both map to 16. The numbers differ from AppendCodePageWithTable, for
        // example CP852 is 18 here but 5 there.
        Dictionary<CodePageType, byte> data = new Dictionary<CodePageType, byte>(){
            {CodePageType.CP437, 0},
            {CodePageType.CP737, 0},
            {CodePageType.CP772, 0},
            {CodePageType.CP774, 0},
            {CodePageType.CP851, 0},
            {CodePageType.CP852, 18},
            {CodePageType.CP855, 0},
            {CodePageType.CP857, 0},
            {CodePageType.CP858, 19},
            {CodePageType.CP860, 3},
            {CodePageType.CP861, 0},
            {CodePageType.CP862, 0},
            {CodePageType.CP863, 4},
            {CodePageType.CP864, 0},
            {CodePageType.CP865, 5},
            {CodePageType.CP866, 17},
            {CodePageType.CP869, 0},
            {CodePageType.CP874, 0},
            {CodePageType.CP928, 0},
            {CodePageType.CP932, 1},
            {CodePageType.CP998, 0},
            {CodePageType.CP999, 16},
            {CodePageType.CP1001, 0},
            {CodePageType.CP1250, 0},
            {CodePageType.CP1251, 0},
            {CodePageType.CP1252, 16},
            {CodePageType.CP2001, 0},
            {CodePageType.CP3001, 0},
            {CodePageType.CP3002, 0},
            {CodePageType.CP3011, 0},
            {CodePageType.CP3012, 0},
            {CodePageType.CP3021, 0},
            {CodePageType.CP3041, 0},
            {CodePageType.CP3840, 0},
            {CodePageType.CP3841, 0},
            {CodePageType.CP3843, 0},
            {CodePageType.CP3844, 0},
            {CodePageType.CP3845, 0},
            {CodePageType.CP3846, 0},
            {CodePageType.CP3847, 0},
            {CodePageType.CP3848, 0},
            {CodePageType.UTF8, 0},
            {CodePageType.Blank, 255}
        };

        // This is the shorter form, with no group-separator byte. Example: CP860 appends Esc,
        // 0x74, 3.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x74, data[codePageType] });
    }

    /// <summary>
    /// Like the other tables, this one has a key for every CodePageType. Unlisted pages map to 0,
    /// and Blank also maps to 0 instead of 255.
    /// </summary>
    public static void AppendCodePageBasic(List<byte> commands, CodePageType codePageType)
    {
        // Values here stay within 0 to 17, and CP999 and CP1252 share 17. CP851, CP869 and CP928
        // map to 0 here even though they are nonzero in AppendCodePageWithTable. Example: CP874
        // gives 16.
        Dictionary<CodePageType, byte> data = new Dictionary<CodePageType, byte>(){
            {CodePageType.CP437, 0},
            {CodePageType.CP737, 13},
            {CodePageType.CP772, 14},
            {CodePageType.CP774, 15},
            {CodePageType.CP851, 0},
            {CodePageType.CP852, 6},
            {CodePageType.CP855, 9},
            {CodePageType.CP857, 10},
            {CodePageType.CP858, 2},
            {CodePageType.CP860, 3},
            {CodePageType.CP861, 7},
            {CodePageType.CP862, 11},
            {CodePageType.CP863, 4},
            {CodePageType.CP864, 12},
            {CodePageType.CP865, 5},
            {CodePageType.CP866, 8},
            {CodePageType.CP869, 0},
            {CodePageType.CP874, 16},
            {CodePageType.CP928, 0},
            {CodePageType.CP932, 1},
            {CodePageType.CP998, 0},
            {CodePageType.CP999, 17},
            {CodePageType.CP1001, 0},
            {CodePageType.CP1250, 0},
            {CodePageType.CP1251, 0},
            {CodePageType.CP1252, 17},
            {CodePageType.CP2001, 0},
            {CodePageType.CP3001, 0},
            {CodePageType.CP3002, 0},
            {CodePageType.CP3011, 0},
            {CodePageType.CP3012, 0},
            {CodePageType.CP3021, 0},
            {CodePageType.CP3041, 0},
            {CodePageType.CP3840, 0},
            {CodePageType.CP3841, 0},
            {CodePageType.CP3843, 0},
            {CodePageType.CP3844, 0},
            {CodePageType.CP3845, 0},
            {CodePageType.CP3846, 0},
            {CodePageType.CP3847, 0},
            {CodePageType.CP3848, 0},
            {CodePageType.UTF8, 0},
            {CodePageType.Blank, 0}
        };

        // This is the same three-byte form as AppendCodePageSimple, and only the table differs.
        // Example: CP437 appends Esc, 0x74, 0.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x74, data[codePageType] });
    }

    /// <summary>
    /// Same bytes as AppendCodePageWithTable except that Blank sends 0 instead of 255. UTF8 maps to
    /// 128.
    /// </summary>
    public static void AppendCodePageUtf8(List<byte> commands, CodePageType codePageType)
    {
        // Apart from Blank, this table copies AppendCodePageWithTable, so a change to one number
        // there needs the same change here. Because Blank is 0, it now sends the same byte as
        // CP998.
        Dictionary<CodePageType, byte> data = new Dictionary<CodePageType, byte>(){
            {CodePageType.CP437, 1},
            {CodePageType.CP737, 15},
            {CodePageType.CP772, 19},
            {CodePageType.CP774, 20},
            {CodePageType.CP851, 16},
            {CodePageType.CP852, 5},
            {CodePageType.CP855, 11},
            {CodePageType.CP857, 12},
            {CodePageType.CP858, 4},
            {CodePageType.CP860, 6},
            {CodePageType.CP861, 7},
            {CodePageType.CP862, 13},
            {CodePageType.CP863, 8},
            {CodePageType.CP864, 14},
            {CodePageType.CP865, 9},
            {CodePageType.CP866, 10},
            {CodePageType.CP869, 17},
            {CodePageType.CP874, 21},
            {CodePageType.CP928, 18},
            {CodePageType.CP932, 2},
            {CodePageType.CP998, 0},
            {CodePageType.CP999, 32},
            {CodePageType.CP1001, 72},
            {CodePageType.CP1250, 33},
            {CodePageType.CP1251, 34},
            {CodePageType.CP1252, 32},
            {CodePageType.CP2001, 73},
            {CodePageType.CP3001, 74},
            {CodePageType.CP3002, 75},
            {CodePageType.CP3011, 76},
            {CodePageType.CP3012, 77},
            {CodePageType.CP3021, 78},
            {CodePageType.CP3041, 79},
            {CodePageType.CP3840, 64},
            {CodePageType.CP3841, 65},
            {CodePageType.CP3843, 66},
            {CodePageType.CP3844, 67},
            {CodePageType.CP3845, 68},
            {CodePageType.CP3846, 69},
            {CodePageType.CP3847, 70},
            {CodePageType.CP3848, 71},
            {CodePageType.UTF8, 128},
            {CodePageType.Blank, 0}
        };

        // This is the same four-byte form as AppendCodePageWithTable. Example: UTF8 appends Esc,
        // GS, 0x74, 128.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.GroupSeparatorByte, 0x74, data[codePageType] });
    }
}
