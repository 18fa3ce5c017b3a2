/*
 * Carries the running and catalog versions and whether the running one is current.
 */
namespace DSARestService.ClientModels
{
    public class IsLatestResult
    {
        public bool IsLatest;
        public string CurrentVersion;
        public string LatestVersion;
    }
}
