/*
 * Holds four alternative encodings of a paper-cut request, each of which appends a fixed byte
 * sequence chosen by the CutPaperAction to the caller's list. Three of them map the action through
 * a small dictionary built on every call, so an action outside the four mapped values throws
 * KeyNotFoundException. The legacy form uses a switch instead and treats any unlisted action like
 * the cuts without feed. BitmapCommandBuilder uses the extended form and RasterCommandBuilder the
 * legacy form.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
using MivaDex.StarIOExtension;

internal class CutPaperCommands
{
    public static void WriteCutPaper(List<byte> commands, CutPaperAction action)
    {
        Dictionary<CutPaperAction, byte> actions = new Dictionary<CutPaperAction, byte>()
                                                      {
                                                          {CutPaperAction.FullCut, 0x30},
                                                          {CutPaperAction.PartialCut, 0x31},
                                                          {CutPaperAction.FullCutWithFeed, 0x32},
                                                          {CutPaperAction.PartialCutWithFeed, 0x33},
                                                      };

        // Starts with a line feed, then escape, 0x64 and the mapped byte; FullCutWithFeed, for
        // example, gives 0x0A 0x1B 0x64 0x32.
        commands.AddRange(new byte[] { CommandBytes.LineFeedByte, CommandBytes.EscapeByte, 0x64, actions[action] });
    }
    public static void WriteCutPaperWithFeed(List<byte> commands, CutPaperAction action)
    {
        // Each value is a parameter ending in a null byte, and the entries differ in length, one
        // or two bytes before the terminator.
        Dictionary<CutPaperAction, byte[]> actions = new Dictionary<CutPaperAction, byte[]>();
        actions.Add(CutPaperAction.FullCut, new byte[] { 0x38, CommandBytes.NullByte });
        actions.Add(CutPaperAction.PartialCut, new byte[] { 0x31, 0x32, CommandBytes.NullByte });
        actions.Add(CutPaperAction.FullCutWithFeed, new byte[] { 0x39, CommandBytes.NullByte });
        actions.Add(CutPaperAction.PartialCutWithFeed, new byte[] { 0x31, 0x33, CommandBytes.NullByte });

        // The chosen parameter is written twice, after two four-byte escape prefixes that differ
        // only in their last byte; the first copy is followed by an escape, form-feed,
        // end-of-medium sequence.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x2A, 0x72, 0x65});
        commands.AddRange(actions[action]);
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.FormFeedByte, CommandBytes.EndOfMediumByte});

        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x2A, 0x72, 0x46});
        commands.AddRange(actions[action]);

        // The closing sequence ends with a null byte where the first one ended with end-of-medium.
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, CommandBytes.FormFeedByte, CommandBytes.NullByte});
    }
    public static void WriteCutPaperExtended(List<byte> commands, CutPaperAction action)
    {
        Dictionary<CutPaperAction, byte> actions = new Dictionary<CutPaperAction, byte>()
                                                      {
                                                          {CutPaperAction.FullCut, 0x30},
                                                          {CutPaperAction.PartialCut, 0x31},
                                                          {CutPaperAction.FullCutWithFeed, 0x41},
                                                          {CutPaperAction.PartialCutWithFeed, 0x42},
                                                      };

        // The action byte is followed by a zero parameter, and the with-feed actions map to 0x41
        // and 0x42 rather than the consecutive 0x32 and 0x33 that WriteCutPaper uses.
        commands.AddRange(new byte[] { CommandBytes.LineFeedByte, CommandBytes.GroupSeparatorByte, 0x56, actions[action], 0x00 });
    }
    public static void WriteCutPaperLegacy(List<byte> commands, CutPaperAction action)
    {
        // The action only decides how many line feeds come before the fixed escape, 0x7A, escape,
        // 0x79 tail, so FullCut and PartialCut produce the same bytes.
        switch (action)
        {
            case CutPaperAction.FullCutWithFeed:
            case CutPaperAction.PartialCutWithFeed:
                {
                    commands.AddRange(new byte[] { CommandBytes.LineFeedByte, CommandBytes.LineFeedByte, CommandBytes.LineFeedByte, CommandBytes.LineFeedByte });
                    break;
                }
            default :
                {
                    commands.AddRange(new byte[] { CommandBytes.LineFeedByte });
                   break;
                }
        }
        commands.AddRange(new byte[] { CommandBytes.EscapeByte, 0x7A, CommandBytes.EscapeByte, 0x79 });
    }
}
