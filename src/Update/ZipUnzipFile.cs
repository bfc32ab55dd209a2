/*
 * ZIP helpers built on SharpZipLib. UnzipFile writes only the first entry of an archive to a given
 * file. ZipFile packs one file into a new archive at compression level 6.
 */
using System;
using System.IO;

namespace GetResource.Update
{
    using ICSharpCode.SharpZipLib.Zip;
    using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
    /// <summary>
    /// 压缩类
    /// </summary>
    class ZipUnzipFile
    {
        /// <summary>
        /// Returns -1 if the archive is missing and 0 otherwise. An archive with no entries also
        /// returns 0 and creates no output file.
        /// </summary>
        public static int UnzipFile(string zippedFileName, string unZippedFileName)
        {
            if (!File.Exists(zippedFileName))
                return -1;

            FileStream streamWriter = null;
            ZipInputStream s = null;
            try
            {
                s = new ZipInputStream(File.OpenRead(zippedFileName));
                ZipEntry theEntry = s.GetNextEntry();
                if (theEntry != null)
                {
                    /* Create the file */
                    streamWriter = File.Create(unZippedFileName);

                    // Copies in 2048-byte chunks until Read returns 0.
                    int size = 2048;
                    byte[] data = new byte[size];
                    while (true)
                    {
                        size = s.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            streamWriter.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    streamWriter.Close();
                    // Cleared so the finally block does not close the writer a second time.
                    streamWriter = null;
                }
                s.Close();
            }
            finally
            {
                if (streamWriter != null)
                    streamWriter.Close();
                if (s != null)
                    s.Close();
            }
            return 0;
        }
        /// <summary>
        /// 方法：压缩方法
        /// </summary>
        /// <param name="FileToZip">传入压缩文件完整路径名</param>
        /// <param name="ZipedFile">压缩后文件完整路径名</param>
        /// <returns>－1:文件不存在；－2：压缩文件出现异常；０:压缩成功</returns>
        public static int ZipFile(string FileToZip, string ZipedFile)
        {
            if (!File.Exists(FileToZip))
                return -1;

            // The source is opened twice. ZipFile supplies the bytes, and FileToZipStream supplies
            // only the length and the entry name.
            FileStream ZipFile = new FileStream(FileToZip, FileMode.Open, FileAccess.Read);
            FileStream ZipedFileStream = File.Create(ZipedFile);
            ZipOutputStream ZipOutStream = new ZipOutputStream(ZipedFileStream);
            FileStream FileToZipStream = File.OpenRead(FileToZip);
            // The buffer holds the whole file, so the first Read usually takes everything. For an
            // empty file count is 0, and the loop does not run.
            byte[] buffer = new byte[FileToZipStream.Length];
            try
            {
                // The entry name is FileStream.Name, which is the path as the file was opened.
                ZipEntry ZipEntryObj = new ZipEntry(FileToZipStream.Name);
                ZipOutStream.PutNextEntry(ZipEntryObj);
                ZipOutStream.SetLevel(6);
                int count = ZipFile.Read(buffer, 0, buffer.Length);
                ZipOutStream.Write(buffer, 0, count);
                // Keeps reading until the byte total reaches the file length.
                while (count < ZipFile.Length)
                {
                    int i = ZipFile.Read(buffer, 0, buffer.Length);

                    ZipOutStream.Write(buffer, 0, i);
                    count = count + i;
                }
            }
            catch (Exception)
            {
                FileToZipStream.Close();
                ZipOutStream.Finish();
                ZipOutStream.Close();
                ZipFile.Close();
                // Only exceptions inside the try map to -2. A failure while opening the files
                // propagates to the caller.
                return -2;
            }
            FileToZipStream.Close();
            ZipOutStream.Finish();
            ZipOutStream.Close();
            ZipFile.Close();
            return 0;
        }
    }
}
