/*
 * Appends one timestamped line per call to a per-day log file, in a folder built from an
 * environment variable. Each call creates the folder if needed, deletes the file named for
 * tomorrow's date and, at month end, deletes some fixed-name files. It then drops the first line
 * of today's file once that file reaches 4 MiB, and appends the new line. Every exception is
 * swallowed, so a failed write is invisible to the caller.
 */
using System;
using System.IO;
using System.Linq;

static class DailyLogWriter {
    public static void WriteLogEntry(string label, string logContents) {
        try {
            // Set log file folder path
            String directoryPath = Environment.GetEnvironmentVariable(StringResources.ld(8721))
                                   + StringResources.ld(8709);

            // Make log file folder
            DirectoryInfo dInfo = Directory.CreateDirectory(directoryPath);

            // log save period
            DateTime LogPeriod = (DateTime.Now);

            // The file for tomorrow's date is cleared before today's is written. File.Delete does
            // nothing when that file does not exist.
            DateTimeOffset deleteDate = LogPeriod.AddDays(1);

            File.Delete(directoryPath + StringResources.ld(8719) + deleteDate.ToString(StringResources.ld(8753)) 
                        + StringResources.ld(8754));

            // Runs only when tomorrow is the 1st. Today the 28th deletes three fixed names, the
            // 29th deletes two, the 30th one and the 31st none.
            if (deleteDate.Day == 1) {
                switch (LogPeriod.Day){
                    case 28:
                        File.Delete(directoryPath + StringResources.ld(8793));
                        File.Delete(directoryPath + StringResources.ld(8745));
                        File.Delete(directoryPath + StringResources.ld(8761));
                        break;
                    case 29:
                        File.Delete(directoryPath + StringResources.ld(8745));
                        File.Delete(directoryPath + StringResources.ld(8761));
                        break;
                    case 30:
                        File.Delete(directoryPath + StringResources.ld(8761));
                        break;
                    default: break;
                }
                
            }

            // Create log file path
            String filePath = directoryPath
                              + StringResources.ld(8719) + LogPeriod.ToString(StringResources.ld(8753)) 
                              + StringResources.ld(8754);

            try {
                // FileInfo.Length throws when today's file does not exist yet; the inner catch
                // then skips the trim and the append below creates the file.
                long length = new System.IO.FileInfo(filePath).Length;

                // 4194304 bytes is 4 MiB. Only one line is dropped per call, so the file hovers
                // near the limit, and each call over it reads and rewrites the whole file.
                if (length >= 4194304) { // log file size check 4 Mbyte

                    var lines = File.ReadAllLines(filePath); 
                    lines = lines.Skip(1).ToArray(); 
                     
                    File.WriteAllLines(filePath, lines);
                }

            } catch { }
            // Opening in append mode creates the file if it is missing.
            using (StreamWriter sw = new StreamWriter(filePath, true)) {
                // The line's timestamp is the same LogPeriod used for the file name, so the time
                // in a line matches the file it lands in.
                sw.WriteLine(string.Format(StringResources.ld(8777), LogPeriod) + label
                             + StringResources.ld(8815) + logContents + StringResources.ld(8810));
            }
        } catch {}
    }
}
