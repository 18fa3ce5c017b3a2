/*
 * One page of install records, together with the count of all records rather than just this page.
 */
using System.Collections.Generic;

namespace DSAServiceCore.Models
{
    public class InstallHistoryPage
    {
        public int TotalCount;
        public List<InstallHistoryRecord> Records;
    }
}
