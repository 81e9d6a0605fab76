/*
 * Three severity levels, from None to Error, that DownloadFileAsync accepts.
 */
namespace Mimedor.BralaVo.Packaging.HttpClients
{
    public enum OutdatedServerNoticeLevel
    {
        None = 0,
        Warning = 1,
        Error = 2
    }
}
