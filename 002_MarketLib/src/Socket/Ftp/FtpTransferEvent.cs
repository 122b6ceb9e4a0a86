/*
 * Handler signature that gets the sender and an FtpWorkArgs progress record.
 */
namespace Market.Lib.Socket.Ftp
{
    public delegate void FtpTransferEvent(object sender, FtpWorkArgs e);
}
