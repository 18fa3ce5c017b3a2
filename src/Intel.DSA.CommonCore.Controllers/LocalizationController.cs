/*
 * Converts between UserLanguage, culture names, URL language and country pairs, LanguageSetting
 * and CultureInfo. It relies on CultureNames listing cultures in UserLanguage order. A pair with
 * no exact match falls back to a culture of the same language, and anything unknown falls back to
 * English.
 */
using System;
using System.Globalization;
using System.Threading;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Controllers
{
    public class LocalizationController
    {
        /// <summary>
        /// Position i must hold the culture for UserLanguage value i; a new language must go at its
        /// matching position.
        /// </summary>
        private static readonly string[] CultureNames =
        {
            "en-US", "fr-FR", "de-DE", "es-ES", "id-ID", "pt-BR", "ja-JP", "th-TH", "vi-VN", "ko-KR", "zh-CN", "zh-TW"
        };

        public CultureInfo GetCultureInfo(UserLanguage userLanguage)
        {
            // A UserLanguage value outside 0 to 11 throws IndexOutOfRangeException.
            return CultureInfo.GetCultureInfo(CultureNames[(int)userLanguage]);
        }

        public void SetThreadCulture(UserLanguage userLanguage)
        {
            var culture = GetCultureInfo(userLanguage);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        public UserLanguage GetUserLanguageFromUriPath(string language, string country)
        {
            var cultureName = $"{language}-{country}";
            var index = Array.FindIndex(CultureNames, name => name.Equals(cultureName, StringComparison.OrdinalIgnoreCase));
            // Example: "fr" with "CA" has no exact match, so the prefix search finds fr-FR. For
            // "zh" with "HK", zh-TW is excluded, so zh-CN is chosen.
            if (index < 0)
            {
                // Countries without their own translation use the language's
                index = Array.FindIndex(CultureNames, name => name.StartsWith(language + "-", StringComparison.OrdinalIgnoreCase)
                                                              && !name.Equals("zh-TW", StringComparison.OrdinalIgnoreCase));
            }

            return index < 0 ? UserLanguage.En : (UserLanguage)index;
        }

        public UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefault)
        {
            return languageSetting == LanguageSetting.SystemDefault
                ? systemDefault
                : (UserLanguage)Enum.Parse(typeof(UserLanguage), languageSetting.ToString());
        }

        public UserLanguage GetUserLanguageFromCulture(CultureInfo culture)
        {
            var parts = culture.Name.Split('-');
            // The last part is taken as the country, so zh-Hant-TW gives zh and TW. A neutral
            // culture such as "fr" passes an empty country and falls back by language. The
            // invariant culture's empty name ends at En.
            return GetUserLanguageFromUriPath(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
        }
    }
}
