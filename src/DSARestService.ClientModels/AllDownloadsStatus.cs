/*
 * Wraps the status of every tracked download into one response object.
 */
using System.Collections.Generic;

namespace DSARestService.ClientModels
{
    public class AllDownloadsStatus
    {
        public List<DownloadStatus> Downloads;
    }
}
