/*
 * Lists the stages of a queued package install, from Queued to its outcome.
 */
namespace DSARestService.ClientModels
{
    public enum InstallState
    {
        Queued,
        Installing,
        Installed,
        Failed,
        Cancelled
    }
}
