/*
 * One finished install: the update id, name, version, a status string and the date, serialized as
 * JSON.
 */
using System;

namespace DSAServiceCore.Models
{
    public class InstallHistoryRecord
    {
        public int UpdateId;
        public string Name;
        public string Version;
        public string Status;
        public DateTime Date;
    }
}
