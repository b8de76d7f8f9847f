/*
 * Builds the online and local documentation links shown for analyzer diagnostics. Every online
 * link is the site base plus a language segment, ru or en, chosen by isRusLang. GetVivaUrlCode
 * first checks for the license-related codes Renew and Update and otherwise falls back to the
 * per-diagnostic documentation page. CWE links are built from a CWE identifier string.
 */
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix.CommonTypes
{
    public static class ErrorCodeUrlHelper
    {
        private const string evbenorSiteUrlRUPostfix = "ru";
        private const string evbenorSiteUrlENPostfix = "en";
        private const string evbenorSiteUrlDocumentationPostfix = "docs/warnings";
        private const string evbenorStiteUrlBlogExamplePostfix = "blog/examples";

        private const string evbenorSiteUrlWithoutLangPostfix = "https://analyzer.example/";

        private const string urlRenewalPostfix = "renewal";

        /// <summary>
        /// Renew prefers the RenewLicenseAddress custom resource and falls back to the renewal
        /// page, and Update goes to the download page. Every other code gives an empty string,
        /// which GetVivaUrlCode treats as meaning the code is not license-related.
        /// </summary>
        public static string GetUrlAssociatedWithLicense(string errorCode, bool isRusLang)
        {
            var evbenorSiteUrl = evbenorSiteUrlWithoutLangPostfix + GetLanguagePostfix(isRusLang);

            if ("Renew".Equals(errorCode))
            {
                var addressFromResource = CustomResources.Get("RenewLicenseAddress");
                if (!string.IsNullOrEmpty(addressFromResource))
                    return addressFromResource;
                else
                    return GetEvbenorSiteRenewalUrl(isRusLang);
            }

            if ("Update".Equals(errorCode))
                return evbenorSiteUrl + "/product/download/";

            return string.Empty;
        }

        public static string GetOfflineDiagnosticsUrl(string errorCode, bool isRusLang)
        {

            if (string.IsNullOrWhiteSpace(errorCode))
                return string.Empty;

            // Backslashes in the module directory become forward slashes to form a file URI. The
            // error code is the page anchor, and the Russian page adds a _ru suffix.
            var path = EnvironmentUtilsSpecific.GetModuleDirectory(null).Replace("\\", "/");
            return $"file:///{path}/Documentation/warnings{(isRusLang ? "_ru" : "")}.html#{errorCode}";
        }

        /// <summary>
        /// Example: V501 in English gives the base plus en/docs/warnings/v501/. With isPrint set,
        /// print is appended after that final slash.
        /// </summary>
        public static string GetDiagnosticsUrl(string errorCode, bool isRusLang, bool isPrint = false)
        {
            if (string.IsNullOrWhiteSpace(errorCode))
                return string.Empty;

            var evbenorSiteUrlWithoutLang = evbenorSiteUrlWithoutLangPostfix + GetLanguagePostfix(isRusLang);

            var printPrefix = isPrint ? "print" : string.Empty;

            var errorCodeInLowerCase = errorCode.ToLower();

            return evbenorSiteUrlWithoutLang + "/" + evbenorSiteUrlDocumentationPostfix + "/" + errorCodeInLowerCase + "/" + printPrefix;
        }

        public static string GetVivaUrlCode(string errorCode, bool isRusLang, bool isPrint = false)
        {
            var urlForBadLicense = GetUrlAssociatedWithLicense(errorCode, isRusLang);
            if (urlForBadLicense != string.Empty)
                return urlForBadLicense;

            return GetDiagnosticsUrl(errorCode, isRusLang, isPrint);
        }

        public static string GetVivaExamplesUrlCode(string errorCode, bool isRusLang)
        {
            if (string.IsNullOrWhiteSpace(errorCode))
                return string.Empty;

            // Renew has no examples page, so the renewal page is returned instead.
            if ("Renew".Equals(errorCode))
                return GetEvbenorSiteRenewalUrl(isRusLang);

            var evbenorSiteUrlWithoutLang = evbenorSiteUrlWithoutLangPostfix + GetLanguagePostfix(isRusLang);

            var errorCodeInLowerCase = errorCode.ToLower();

            return $"{evbenorSiteUrlWithoutLang}/{evbenorStiteUrlBlogExamplePostfix}/{errorCodeInLowerCase}/";
        }

        /// <summary>
        /// Gets the CWE url.
        /// </summary>
        public static string GetCWEUrl(ErrorInfo errorInfo)
        {
            return GetCWEUrl(errorInfo.ToCWEString());
        }

        /// <summary>
        /// Accepts only names that start with CWE-; the rest names the page, so CWE-787 gives
        /// 787.html on the public CWE definitions site. Any other input gives an empty string.
        /// </summary>
        public static string GetCWEUrl(string cweFullName)
        {
            const string baseUrl = "https://cwe.mitre.org/data/definitions/";
            const string Prefix = "CWE-";

            if (string.IsNullOrWhiteSpace(cweFullName) || !cweFullName.StartsWith(Prefix))
                return string.Empty;

            return string.Format("{0}{1}.html", baseUrl, cweFullName.Substring(Prefix.Length));
        }

        private static string GetEvbenorSiteRenewalUrl(bool isRusLang)
        {
            return evbenorSiteUrlWithoutLangPostfix + GetLanguagePostfix(isRusLang) + "/" + urlRenewalPostfix + "/";
        }

        private static string GetLanguagePostfix(bool isRusLang)
        {
            return isRusLang ? evbenorSiteUrlRUPostfix : evbenorSiteUrlENPostfix;
        }
    }
}
