namespace FenraLor
{
    /// <summary>
    /// Printer status that PrinterPort's checked-block calls fill in (level 2). The native layout
    /// is not in these sources, so only the member the code reads is declared: Offline is
    /// non-zero while the printer is offline.
    /// </summary>
    struct StarPrinterStatus
    {
        public uint Offline;
    }
}
