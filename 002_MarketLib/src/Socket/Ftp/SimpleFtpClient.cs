using System;
using System.Net;
using System.IO;

namespace Market.Lib.Socket.Ftp
{

    /// <summary>
    /// Each operation builds a new request, but the request, response and stream live in instance
    /// fields, so one instance must not run two operations at once.
    /// </summary>
    public class SimpleFtpClient
    {
        // Public Events
        public event FtpTransferEvent BeginFileTransfer;
        public event FtpTransferEvent EndFileTransfer;
        public event FtpTransferEvent FileTransferProgress;

        /// FTP Server IP
        private string host;

        /// FTP Server User Name
        private string user;

        /// FTP Server Password
        private string pass;

        /// FTP Data Communication
        private FtpWebRequest ftpRequest = null;
        private FtpWebResponse ftpResponse = null;
        private Stream ftpStream = null;

        // Método auxiliar que cria um request
        private FtpWebRequest CreateFtpWebRequest(string remoteFile, string method)
        {
            FtpWebRequest result = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
            result.Credentials = new NetworkCredential(user, pass);
            // Binary keeps bytes unchanged, passive has the client open the data connection, and
            // KeepAlive reuses the control connection across requests.
            result.UseBinary = true;
            result.UsePassive = true;
            result.KeepAlive = true;
            result.Method = method;
            // Caching is disabled so every call reaches the server.
            result.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            return result;

        }

        /// <summary>
        /// Chunk size in bytes for reads and writes in both directions.
        /// </summary>
        int bufferSize = 5120;

        public SimpleFtpClient(string hostIP, string userName, string password)
        {
            host = hostIP;
            user = userName;
            pass = password;
        }



        /// Download File between remote ftp server and local stream
        public void Download(string remoteFile, Stream destStream)
        {
            try
            {
                /* Create an FTP Request */
                ftpRequest = CreateFtpWebRequest(remoteFile, "RETR");

                /* Establish Return Communication with the FTP Server */
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();

                /* Get the FTP Server's Response Stream */
                ftpStream = ftpResponse.GetResponseStream();

                /* Buffer for the Downloaded Data */
                byte[] byteBuffer = new byte[bufferSize];
                // The first read comes before the loop, so a zero-byte file skips the loop and
                // writes nothing.
                int bytesRead = ftpStream.Read(byteBuffer, 0, bufferSize);

                /* Download the File by Writing the Buffered Data Until the Transfer is Complete */
                try
                {
                    // Read returns 0 only at end of stream; a short read is still written in full.
                    while (bytesRead > 0)
                    {
                        destStream.Write(byteBuffer, 0, bytesRead);
                        bytesRead = ftpStream.Read(byteBuffer, 0, bufferSize);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    // The outer catch below closes the stream and response after this rethrow.
                    throw ex;
                }

                /* Resource Cleanup */
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // The ?. guards cover a failure before the response or stream was obtained.
                ftpStream?.Close();
                ftpResponse?.Close();
                throw ex;
            }
            /* Return */

            return;
        }
        /// Download File between remote and local machine
        public void Download(string remoteFile, string localFile)
        {
            // FileMode.Create truncates an existing local file.
            using (FileStream destStream = new FileStream(localFile, FileMode.Create))
            {
                try
                {
                    Download(remoteFile, destStream);
                    destStream.Close();
                }
                catch (Exception e)
                {
                    destStream.Close();
                    // The stream is closed before the delete so the handle is released; a failed
                    // download leaves no partial local file.
                    File.Delete(localFile);
                    throw e;
                }
            }
        }

        /// Upload File between local machine and remote ftp server
        public void Upload(string remoteFile, Stream sourceStream)
        {
            // One FtpWorkArgs instance goes to all three events and changes between calls, so a
            // handler that keeps it sees later values.
            FtpWorkArgs ftpEvent = new FtpWorkArgs();
            ftpEvent.Action = FtpAction.Upload;
            // LocalPath is set only for FileStream sources; any other stream gives null.
            ftpEvent.LocalPath = sourceStream is FileStream ? ((FileStream)sourceStream).Name : null;
            ftpEvent.RemotePath = remoteFile;
            /* Create an FTP Request */
            ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
            /* Log in to the FTP Server with the User Name and Password Provided */
            ftpRequest.Credentials = new NetworkCredential(user, pass);
            /* When in doubt, use these options */
            ftpRequest.UseBinary = true;
            ftpRequest.UsePassive = true;
            ftpRequest.KeepAlive = true;
            /* Specify the Type of FTP Request */
            ftpRequest.Method = "STOR";
            /* Establish Return Communication with the FTP Server */
            ftpStream = ftpRequest.GetRequestStream();

            // Rewinding means the source must be seekable and is always sent whole, whatever its
            // position was. Length also needs a seekable stream.
            sourceStream.Position = 0;
            ftpEvent.FileSize = sourceStream.Length;

            // Fires after the data connection is open and before the first byte is sent.
            if (BeginFileTransfer != null)
                BeginFileTransfer(this, ftpEvent);

            DateTime last = DateTime.Now;
            // Counts bytes since the last rate sample, not the running total; TransferedSize holds
            // the total.
            double transfered = 0;

            //Upload
            int bytesRead;
            byte[] byteBuffer = new byte[bufferSize];
            do
            {
                //read a buffer
                bytesRead = sourceStream.Read(byteBuffer, 0, bufferSize);

                if (bytesRead != 0)
                {
                    ftpStream.Write(byteBuffer, 0, bytesRead);
                    ftpEvent.TransferedSize += bytesRead;

                    // Rate tracking runs only while a progress handler is attached.
                    if (FileTransferProgress != null)
                    {
                        transfered += bytesRead;

                        TimeSpan diff = DateTime.Now - last;
                        // The rate is resampled at most once a second, e.g. 1,200,000 bytes over
                        // 1.5 s gives 800,000 bytes/s. Between samples TransferRate keeps its
                        // previous value, 0 before the first.
                        if (diff.TotalSeconds > 1)
                        {
                            ftpEvent.TransferRate = (long)((transfered) / diff.TotalSeconds);
                            transfered = 0;
                            last = DateTime.Now;
                        }
                        FileTransferProgress(this, ftpEvent);
                    }
                }
            }
            while (bytesRead > 0);

            // Makes the final report equal FileSize whatever the loop counted.
            ftpEvent.TransferedSize = ftpEvent.FileSize;

            if (EndFileTransfer != null)
                EndFileTransfer(this, ftpEvent);

            /* Resource Cleanup */
            ftpStream.Close();
            ftpRequest = null;

            /* Return */
            return;
        }
        /// Upload File between local machine and remote ftp server
        public void Upload(string remoteFile, string localFile)
        {
            // Force file access to be writable
            File.SetAttributes(localFile, FileAttributes.Normal);

            // FileMode.Open needs the file to exist; SetAttributes above already throws if it does
            // not.
            using (FileStream sourceStream = new FileStream(localFile, FileMode.Open))
            {
                try
                {
                    Upload(remoteFile, sourceStream);
                }
                finally
                {
                    sourceStream.Close();
                }
            }

        }

        /// Delete File on remote FTP Server
        public void Delete(string deleteFile)
        {
            // Errors are logged to the console and rethrown with throw, which keeps the original
            // stack trace.
            try
            {
                /* Create an FTP Request */
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + deleteFile);
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                /* When in doubt, use these options */
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                /* Specify the Type of FTP Request */
                ftpRequest.Method = "DELE";
                /* Establish Return Communication with the FTP Server */
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                /* Resource Cleanup */
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
            /* Return */
            return;
        }

        /// Rename File on remote FTP Server
        public void Rename(string currentFileNameAndPath, string newFileName)
        {
            try
            {
                /* Create an FTP Request */
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + "/" + currentFileNameAndPath);
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                /* When in doubt, use these options */
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                /* Specify the Type of FTP Request */
                ftpRequest.Method = "RENAME";
                /* rename File */
                ftpRequest.RenameTo = newFileName;
                /* Establish Return Communication with the FTP Server */
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                /* Resource Cleanup */
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
            /* Return */
            return;
        }


        /// Create a New Directory on the FTP Server
        public void CreateDirectory(string newDirectory)
        {
            try
            {
                /* Create an FTP Request */
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + newDirectory);
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                /* When in doubt, use these options */
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                /* Specify the Type of FTP Request */
                ftpRequest.Method = "MKD";
                /* Establish Return Communication with the FTP Server */
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                /* Resource Cleanup */
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
            /* Return */
            return;
        }

        /// Obtain the Date and Time a File was Created
        public string GetFileCreatedDateTime(string fileName)
        {
            // Returns ftpResponse.LastModified as text in the current culture's format. Any
            // failure yields an empty string; if only the LastModified read fails, the result is
            // null.
            try
            {
                /* Create an FTP Request */
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(host + "/" + fileName);
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                /* When in doubt, use these options */
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                /* Specify the Type of FTP Request */
                ftpRequest.Method = "MDTM";
                /* Establish Return Communication with the FTP Server */
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                /* Establish Return Communication with the FTP Server */
                ftpStream = ftpResponse.GetResponseStream();
                /* Get the FTP Server's Response Stream */
                StreamReader ftpReader = new StreamReader(ftpStream);
                /* Store the Raw Response */
                string fileInfo = null;
                /* Read the modification date that the server answered */
                try
                {
                    fileInfo = ftpResponse.LastModified.ToString();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

                /* Resource Cleanup */
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;

                /* Return File Created Date Time */
                return fileInfo;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            /* Return an Empty string if an Exception Occurs */
            return "";
        }

        /// <summary>
        /// Unlike the other query methods, errors propagate to the caller. The size comes from the
        /// response's ContentLength.
        /// </summary>
        public long GetFileSize(string fileName)
        {
            ftpRequest = CreateFtpWebRequest(fileName, "SIZE");
            ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            long size = ftpResponse.ContentLength;
            ftpResponse.Close();
            return size;

        }

        /// Directory File List
        public string[] DirectoryListSimple(string directory)
        {
            // On failure this returns a one-element array holding an empty string, not an empty
            // array, so callers must tell that apart from an empty directory.
            try
            {
                /* Create an FTP Request */
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + directory);
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                /* When in doubt, use these options */
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                /* Specify the Type of FTP Request */
                ftpRequest.Method = "NLST";
                /* Establish Return Communication with the FTP Server */
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                /* Establish Return Communication with the FTP Server */
                ftpStream = ftpResponse.GetResponseStream();
                /* Get the FTP Server's Response Stream */
                StreamReader ftpReader = new StreamReader(ftpStream);
                /* Store the Raw Response */
                string directoryRaw = "";
                /* Read Each Line of the Response and Append a Pipe to Each Line for Easy Parsing */
                try
                {
                    // Peek returns -1 at end of stream. A '|' is appended after each line, so a
                    // name containing '|' comes back split.
                    while (ftpReader.Peek() != -1)
                    {
                        directoryRaw += ftpReader.ReadLine() + "|";
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                /* Resource Cleanup */
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                /* Return the Directory Listing as a string Array by Parsing 'directoryRaw' with the Delimiter you Append (I use | in This Example) */
                try
                {
                    // RemoveEmptyEntries drops the piece after the last '|', e.g. "a|b|" gives
                    // ["a","b"]; an empty listing gives an empty array.
                    string[] directoryList = directoryRaw.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    return directoryList;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            /* Return an Empty string Array if an Exception Occurs */
            return new string[] { "" };
        }

        /// Directory File List Detailed
        public string[] DirectoryListDetailed(string directory)
        {
            // Same flow as DirectoryListSimple, but each entry is a raw LIST line whose format
            // depends on the server.
            try
            {
                /* Create an FTP Request */
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + directory);
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                /* When in doubt, use these options */
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                /* Specify the Type of FTP Request */
                ftpRequest.Method = "LIST";
                /* Establish Return Communication with the FTP Server */
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                /* Establish Return Communication with the FTP Server */
                ftpStream = ftpResponse.GetResponseStream();
                /* Get the FTP Server's Response Stream */
                StreamReader ftpReader = new StreamReader(ftpStream);
                /* Store the Raw Response */
                string directoryRaw = "";
                /* Read Each Line of the Response and Append a Pipe to Each Line for Easy Parsing */
                try
                {
                    while (ftpReader.Peek() != -1)
                    {
                        directoryRaw += ftpReader.ReadLine() + "|";
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                /* Resource Cleanup */
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                /* Return the Directory Listing as a string Array by Parsing 'directoryRaw' with the Delimiter you Append (I use | in This Example) */
                try
                {
                    string[] directoryList = directoryRaw.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    return directoryList;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            /* Return an Empty string Array if an Exception Occurs */
            return new string[] { "" };
        }

    }
}
