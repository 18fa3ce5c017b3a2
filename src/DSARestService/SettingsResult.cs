/*
 * Carries one settings call's outcome: success flag, numeric code, optional URL.
 */
namespace DSARestService
{
    public class SettingsResult
    {
        public bool Success;

        public int ErrorCode;

        public string DsaUrl;
    }
}
