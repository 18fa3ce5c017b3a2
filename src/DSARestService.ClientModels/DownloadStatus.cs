/*
 * Holds one download's live progress; the JSON converter writes the state as its name instead of a
 * number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DSARestService.ClientModels
{
    public class DownloadStatus
    {
        public int Id;

        [JsonConverter(typeof(StringEnumConverter))]
        public DownloadState State;

        public long BytesDownloaded;
        public long TotalBytes;
        public int Percent;
    }
}
