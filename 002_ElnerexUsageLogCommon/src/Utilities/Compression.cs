/*
 * Turns one file into a gzip copy and a gzip file back into a plain file. Failures are returned as
 * false, with the exception's message in errMessage, instead of being thrown.
 */
namespace Elnerex.UsageLog.Common.Utilities
{
    using System;
    using System.IO.Compression;
    using System.IO;



    public static class Compression
    {

        /// <summary>
        /// Compress a file.
        /// </summary>
        public static bool CompressFile(ref string fullFileName, bool overwrite, ref string errMessage)
        {
            byte[] source;
            FileInfo fi;
            FileStream stream;
            GZipStream cmpStream;

            try
            {
                
                fi = new FileInfo(fullFileName);
                // The whole source file is read into one buffer. The int cast limits input to
                // files below 2 GB.
                source = new byte[(int)fi.Length];

                stream = new FileStream(fi.FullName, FileMode.Open);
                stream.Read(source, 0, (int)fi.Length);
                stream.Close();

                // The caller's variable changes before the output is opened, so after a failure
                // from here on it already names the .gzip path; report.txt becomes
                // report.txt.gzip. The source file is left in place.
                fullFileName = fullFileName + ".gzip";

                if (overwrite)
                {
                    stream = new FileStream(fullFileName, FileMode.Create);
                }
                else
                {
                    // CreateNew throws IOException if the .gzip file already exists; that error is
                    // caught below and returned as false.
                    stream = new FileStream(fullFileName, FileMode.CreateNew);
                }

                // Both streams are disposed even when Write throws, so no handle on the new file
                // stays open after a failure.
                using (stream)
                using (cmpStream = new GZipStream(stream, CompressionMode.Compress))
                {
                    cmpStream.Write(source, 0, source.Length);
                    cmpStream.Close();
                }

                return true;


            }
            catch(Exception ex)
            {
                errMessage = ex.Message;
                return false;

            }

        }

        /// <summary>
        /// Decompress a file
        /// </summary>
        public static bool DecompressFile(string inputFileName, string outputFileName, bool overwrite, ref string errMessage)
        {
            FileInfo fi;
            FileStream inputStream;
            FileStream outputStream;
            GZipStream dcmpStream;

            try
            {
                fi = new FileInfo(inputFileName);

                // The GZipStream is created with leaveOpen true, so inputStream is released by its
                // own using block rather than by the decompression stream.
                using (inputStream = new FileStream(fi.FullName, FileMode.Open))
                using (dcmpStream = new GZipStream(inputStream, CompressionMode.Decompress, true))
                // Like CompressFile, CreateNew refuses an existing file unless overwrite is set.
                using (outputStream = new FileStream(outputFileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    int nextByte;
                    // ReadByte returns -1 at the end of the compressed data, so the loop copies
                    // every decompressed byte one at a time.
                    while ((nextByte = dcmpStream.ReadByte()) != -1)
                    {
                        outputStream.WriteByte((byte)nextByte);
                    }

                    inputStream.Close();
                    outputStream.Close();
                    dcmpStream.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                errMessage = ex.Message;
                return false;
            }



        }

    }
}
