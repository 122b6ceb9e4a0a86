using System;

namespace Market.Lib.Socket.Ftp
{
    /// <summary>
    /// Andamento de uma transferência do FTP
    /// </summary>
    public class FtpWorkArgs : EventArgs
    {
        public FtpAction Action { get; set; }
        public string LocalPath { get; set; }
        public string RemotePath { get; set; }
        public long FileSize { get; set; }
        public long TransferedSize { get; set; }
        // Bytes por segundo
        public long TransferRate { get; set; }
    }
}
