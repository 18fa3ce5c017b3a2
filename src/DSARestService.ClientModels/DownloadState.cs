/*
 * Lists the stages of a package download, which ends Completed, Failed or Cancelled.
 */
namespace DSARestService.ClientModels
{
    public enum DownloadState
    {
        Queued,
        Downloading,
        Completed,
        Failed,
        Cancelled
    }
}
