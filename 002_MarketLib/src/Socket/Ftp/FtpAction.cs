/*
 * The two transfer directions that FtpWorkArgs.Action can hold.
 */
namespace Market.Lib.Socket.Ftp
{
    public enum FtpAction
    {
        Upload,
        Download
    }
}
