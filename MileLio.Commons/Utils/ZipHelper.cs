/*
 * Packs a list of files on disk into one zip archive at best compression, copying each file
 * through a 4 KB buffer into its own entry stamped with the current time.
 */
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
namespace MileLio.Commons.Utils
{
    public static class ZipHelper
    {
        public static void CreateZip(string outPathname, List<string> files)
        {
            // File.Create replaces any existing file at the output path.
            using (FileStream fsOut = File.Create(outPathname))
            {
                ZipOutputStream zipStream = new ZipOutputStream(fsOut);
                zipStream.SetLevel(Deflater.BEST_COMPRESSION);

                foreach (var file in files)
                {
                    // CleanName turns the file path into a relative entry name, with forward
                    // slashes and no drive or leading separator.
                    string entryName = ZipEntry.CleanName(file);
                    ZipEntry newEntry = new ZipEntry(entryName);
                    newEntry.DateTime = System.DateTime.Now;

                    // With Zip64 off, no Zip64 headers are written, so an entry past the classic
                    // size limits raises an error.
                    zipStream.UseZip64 = UseZip64.Off;
                    zipStream.PutNextEntry(newEntry);

                    byte[] buffer = new byte[4096];
                    using (FileStream streamReader = File.OpenRead(file))
                    {
                        StreamUtils.Copy(streamReader, zipStream, buffer);
                    }
                    zipStream.CloseEntry();
                }
                zipStream.IsStreamOwner = true; // Makes the Close also Close the underlying stream
                zipStream.Close();
            }
        }
    }
}
