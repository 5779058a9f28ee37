/*
 * Static filesystem helpers that check for existence first, so creating an existing directory or
 * deleting a missing file or directory does nothing. DeleteDirectory removes a tree from the
 * bottom up, and ClearDirectory uses it to empty a directory.
 */
using System.IO;
using UnityEngine;

public class FileManager
{
    public static void CreateDirectory(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    public static void DeleteDirectory(string path)
    {
        if (Directory.Exists(path))
        {
            // get files and directories in the path
            string[] files = Directory.GetFiles(path);
            string[] dirs = Directory.GetDirectories(path);

            // remove files one by one
            foreach (string file in files)
            {
                // Clearing attributes first lets File.Delete remove read-only files, which it
                // otherwise refuses.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            // remove directories recursively
            foreach (string dir in dirs)
            {
                // Recursion empties and removes each subdirectory, so the non-recursive
                // Directory.Delete that follows finds the directory empty; it throws otherwise.
                DeleteDirectory(dir);
            }

            // delete directory itself
            Directory.Delete(path, false);
        }
    }

    public static void ClearDirectory(string path)
    {
        // A missing path stays missing; only an existing directory is deleted and recreated empty.
        if (Directory.Exists(path))
        {
            DeleteDirectory(path);
            Directory.CreateDirectory(path);
        }
    }

    public static void DeleteFile(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
