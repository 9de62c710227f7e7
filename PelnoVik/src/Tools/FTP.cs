/*
 * Uploads local files to an FTP server with FtpWebRequest, first gzip-compressing each one into a
 * temporary ".csgz" copy when compression is enabled. Every upload attempt appends one line to an
 * in-memory manifest, and writeManifest later writes all collected lines to a file and empties the
 * list, so callers run their uploads first and write the manifest afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;

namespace PelnoVik.Tools
{
    public class FTP
    {
        /// <summary>
        /// Size of each read from the local file; the upload loop sends the file in chunks of at
        /// most this many bytes.
        /// </summary>
        protected static int blockSize = 2048;

        protected string server = "localhost";
        protected string port = "21";
        protected string username = "username";
        protected string password = "password";
        protected bool useCompression = true;

        /// <summary>
        /// One entry per uploadFile call since the last writeManifest, in the format built in
        /// uploadFile.
        /// </summary>
        protected List<string> manifest = new List<string>();

        public FTP()
        {
            server = Config.get("FTP", "server", server);
            port = Config.get("FTP", "port", port);
            username = Config.get("FTP", "username", username);
            password = Config.get("FTP", "password", password);
            useCompression = Config.get("FTP", "useCompression", useCompression);
        }
        /// <summary>
        /// Reads no configuration, so port stays "21" and useCompression stays true.
        /// </summary>
        public FTP(string server, string username, string password)
        {
            this.server = server;
            this.username = username;
            this.password = password;
        }
        public void writeManifest(string filename)
        {
            StreamWriter sw = new StreamWriter(new FileStream(filename, FileMode.Create));
            foreach (string line in manifest)
            {
                sw.WriteLine(line);
            }
            sw.Close();
            // A fresh list means the next manifest holds only uploads made after this write.
            manifest = new List<string>();
        }
        public bool uploadFile(string remoteFilename, string localFilename)
        {
            try
            {
                Debug.writeLine("Opening FTP Connection", ErrorLevel.Notice, ErrorType.Network);
                Debug.writeLine("Reading local file '" + localFilename + "'", ErrorLevel.Information, ErrorType.Network);
                FileInfo fileInfo = new FileInfo(localFilename);
                // Captured before localFilename may be switched to the compressed copy, so this is
                // always the size of the caller's file.
                string originalUncompressedFileSize = fileInfo.Length.ToString();
                string compressionState = "0";
                if (useCompression)
                {
                    compressionState = "1";
                    Debug.writeLine("Using Compression", ErrorLevel.Information, ErrorType.Network);
                    string zipFilename = localFilename + ".csgz";
                    GZip.compressFile(localFilename, zipFilename);
                    localFilename = zipFilename;
                    remoteFilename += ".csgz";

                }
                // Re-read because localFilename may now name the compressed file, whose length is
                // what gets sent and declared in ContentLength.
                fileInfo = new FileInfo(localFilename);
                string compressedFileSize = fileInfo.Length.ToString();
                // Added before the transfer, so an upload that fails later is still listed; for
                // example, "data.txt.csgz|512|1|2048" is a 2048-byte file compressed to 512 bytes.
                manifest.Add(remoteFilename + "|" + compressedFileSize + "|" + compressionState + "|" +originalUncompressedFileSize);

                string ftpUri = "ftp://" + server + ":" + port + "/" + remoteFilename;
                Debug.writeLine("Connection '" + ftpUri + "'", ErrorLevel.Information, ErrorType.Network);
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpUri);
                // 3600000 ms is one hour, for both the request and the stream write below.
                request.Timeout = 3600000;
                request.Method = WebRequestMethods.Ftp.UploadFile;

                request.Credentials = new NetworkCredential(username, password);
                request.ContentLength = fileInfo.Length;

                using (Stream s = request.GetRequestStream())
                {
                    s.WriteTimeout = 3600000;
                    //Duplication.  request.mcontentlength is the same as fileInfo.length
                    //Waste not - copy links from http://stackoverflow.com/questions/3101453/ftpwebrequest-uploading-files-from-a-linux-source
                    //http://stackoverflow.com/questions/13449694/download-files-with-ftpwebrequest-or-ftpwebresponse

                    //Read the local file in blocks and write each block to the request stream
                    using (BinaryReader br = new BinaryReader(new FileStream(localFilename, FileMode.Open, FileAccess.Read)))
                    {
                        // ReadBytes returns an empty array only at end of file; a 5000-byte file
                        // goes out as 2048, 2048 and 904 bytes, then the loop stops.
                        while (true)
                        {
                            byte[] localBuffer = br.ReadBytes(blockSize);
                            if (localBuffer.Length == 0)
                                break;

                            s.Write(localBuffer, 0, localBuffer.Length);
                        }
                    }
                }

                //The response object gives a status report from the server.
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    Debug.writeLine("Server Reponse: '" + response.StatusDescription + "'", ErrorLevel.Information, ErrorType.Network);
                }

                // The compressed temporary copy is removed only on this success path; an exception
                // skips it.
                if(useCompression)
                    File.Delete(localFilename);

            }
            catch (Exception e)
            {
                // Failures are logged and reported as false rather than thrown; localFilename may
                // already be the ".csgz" name here.
                Debug.writeLine("Failed to upload: '" + localFilename + "' ", ErrorLevel.Error,ErrorType.Network,e);
                return false;
            }
            Debug.writeLine("Closing FTP Connection, Success",ErrorLevel.Notice,ErrorType.Network);
            return true;

        }
    }
}
