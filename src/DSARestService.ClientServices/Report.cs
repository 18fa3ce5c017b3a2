/*
 * Returns the stored system report, first running a full detect in the configured language when
 * none exists yet. The detect is awaited synchronously with a history page size of 0. If it stores
 * no report, null is still returned.
 */
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.Session;
using Intel.DSA.CommonCore;

namespace DSARestService.ClientServices
{
    public class Report
    {
        /// <summary>
        /// The latest system report, made first by a detect when there is none
        /// </summary>
        public string ReportHtml()
        {
            if (PersistentSession.GetInstance().GetSystemReport() == null)
            {
                var settings = new SettingsReadController();
                var userLanguage = Global.Localization.GetUserLanguageFromLanguageSetting(
                    settings.GetLanguageSetting(), settings.GetSystemDefaultLanguage());
                new Detect().GetProductsAndDownloads(userLanguage, 0, false).GetAwaiter().GetResult();
            }

            return PersistentSession.GetInstance().GetSystemReport();
        }
    }
}
