// Stand-in for the zip plug-ins src/ calls (ZipUtil, and lzip of the "zipper" plug-in), both in the
// global namespace, written for this build from the callers: they hand on to System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

public static class ZipUtil
{
    /// <summary>Extracts the zip file into targetFolder (made if missing), overwriting files already there.</summary>
    public static void Unzip(string zipFilePath, string targetFolder)
    {
        Directory.CreateDirectory(targetFolder);
        ZipFile.ExtractToDirectory(zipFilePath, targetFolder, true);
    }
}

#pragma warning disable CS8981 // the plug-in's lower-case class name, as the callers write it
public static class lzip
{
    /// <summary>
    /// Extracts a zip archive, read from the file zipArchive or, when fileBuffer is given, from
    /// those bytes, into outPath (made if missing), overwriting. progress[0], when given, counts the
    /// entries written. Returns 1 on success, -1 when the archive can't be read or written out
    /// (the error goes to the log). proc is the plug-in's per-file progress and stays untouched.
    /// </summary>
    public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] fileBuffer, int[] proc)
    {
        try
        {
            using (Stream stream = fileBuffer != null ? new MemoryStream(fileBuffer, false) : File.OpenRead(zipArchive))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                Directory.CreateDirectory(outPath);
                string root = Path.GetFullPath(outPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    if (!target.StartsWith(root, StringComparison.Ordinal)) { throw new IOException("zip entry outside the target folder: " + entry.FullName); }
                    if (entry.FullName.EndsWith("/")) { Directory.CreateDirectory(target); continue; }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                    if (progress != null && progress.Length > 0) { progress[0]++; }
                }
            }
            return 1;
        }
        catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
        {
            UnityEngine.Debug.LogError("lzip: " + e.Message);
            return -1;
        }
    }
}
