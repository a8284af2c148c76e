/*
 * Extension methods on string that append an ".exe" suffix, check a path against a fixed folder or
 * by its file name, create the folder a file path sits in, test colour text and delete a file.
 * Directory creation failures are logged through Profile.printGeneral instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using sdk;

namespace solnevo
{
    public static class StringExtension
    {
        /// <summary>
        /// These characters are rejected in the name part of a fixed-folder path. Both separators
        /// are listed, so a file inside a subfolder of the fixed folder fails.
        /// </summary>
        public static readonly List<char> BannedForPathChars = new List<char> { '\\', '/', '*', '?', '\"', ':', '<', '>', '|' };

        public static string appendExtension(this string fileName)
        {
            string fileNameWithExtension = fileName;
            string extension = ".exe";
            // ".exe" is appended unless the name ends with it. "a.exe" has index 1, which equals
            // 5-4, so it stays as it is, while "a.exe.txt" has index 1, not 5, and becomes
            // "a.exe.txt.exe".
            int lastIndexOf = fileName.LastIndexOf(extension);
            if (lastIndexOf == -1 
                || (lastIndexOf >= 0 && lastIndexOf != (fileName.Length - extension.Length)))
            {
                fileNameWithExtension = fileName + extension;
            }

            return fileNameWithExtension;
        }

        public static bool validateFilePath(this string path, bool useFixedPath, string fixedFilePath)
        {
            bool validFilePath = false;
            if (!path.isNullOrEmpty())
            {
                if (useFixedPath)
                {
                    // The path must begin with fixedFilePath plus a separator; only the remainder
                    // is checked for banned characters.
                    string fixedPrefix = fixedFilePath + Path.DirectorySeparatorChar;
                    // With fixedFilePath "C:\out" and a backslash separator, "c:\OUT\a.txt"
                    // matches the prefix ignoring case and leaves "a.txt". A path outside the
                    // folder gives null and fails.
                    string fileName = path.StartsWith(fixedPrefix, StringComparison.OrdinalIgnoreCase)
                        ? path.Substring(fixedPrefix.Length)
                        : null;
                    if (!fileName.isNullOrEmpty())
                    {
                        validFilePath = true;
                        if (fileName.Any(c => c.in_(BannedForPathChars)))
                        {
                            validFilePath = false;
                        }
                    }
                }
                else if (!Path.GetFileNameWithoutExtension(path).isNullOrEmpty())
                {
                    validFilePath = true;
                }
            }
            return validFilePath;
        }

        public static bool createFixedFileDirectory(this string path)
        {
            bool dirExists = false;
            if (!path.isNullOrEmpty())
            {
                // A bare name such as "a.txt" gives an empty directory name. CreateDirectory
                // rejects it, so the catch logs the error and false is returned.
                string directoryName = Path.GetDirectoryName(path);
                dirExists = Directory.Exists(directoryName);
                if (!dirExists)
                {
                    try
                    {
                        dirExists = Directory.CreateDirectory(directoryName).Exists;
                    }
                    catch (Exception ex)
                    {
                        Profile.printGeneral(-1, "CreateDirectory Failed - <{0}>{1}", path, ex.Message);
                    }
                }
            }

            return dirExists;
        }

        public static bool isValidHexRGB(this string rgbstr)
        {
            // Only the leading "#" and a length of 7 are tested, so the six characters after it
            // are not checked as hex digits.
            return !rgbstr.isNullOrEmpty() && rgbstr.StartsWith("#") && rgbstr.Length == 7;
        }

        public static bool isValidDecimalRGB(this string rgbstr)
        {
            // Accepts one channel value: "255" passes, while "256" and "-1" fail.
            int digiRGB;
            return !rgbstr.isNullOrEmpty()
                && int.TryParse(rgbstr, out digiRGB)
                && digiRGB >= 0 && digiRGB <= 255
                ;
        }

        /// <summary>
        /// Deletes the file at this path, e.g. a partly written section file; an empty path or a
        /// missing file is left alone. True when a file was deleted.
        /// </summary>
        public static bool remove(this string path)
        {
            bool removed = false;
            if (!path.isNullOrEmpty() && File.Exists(path))
            {
                // An exception from File.Delete, such as for a locked file, is not caught here.
                File.Delete(path);
                removed = true;
            }
            return removed;
        }
    }
}
