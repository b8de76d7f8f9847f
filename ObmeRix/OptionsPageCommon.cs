/*
 * Presents general analyzer options in a property grid backed by the shared
 * SettingsManager.Instance.Settings. ThreadCount does the most work. Its getter repairs a
 * non-positive stored count. Its setter lets license rules adjust the request, gathers every note
 * about the result into one warning, falls back to a recommended count when no positive value
 * remains, and stores the outcome. OnApply saves the shared settings.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.VisualStudio.Shell.Interop;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix
{
    [Guid("00ec0c87-b36c-479b-8479-7d570ccae645")]
    public class OptionsPageCommon : PropertyGridOptionsPage
    {
        protected override string GetPageName() => @"Common Analyzer Settings";

        [ReadOnly(false)]
        [Description(@"EVBENOR-Studio can check for new releases on updates.example site.")]
        public bool CheckForNewVersions
        {
            get
            {
                return SettingsManager.Instance.Settings.CheckForNewVersions;
            }
            set
            {
                SettingsManager.Instance.Settings.CheckForNewVersions = value;
            }
        }

        [ReadOnly(false)]
        [Description(@"Enter the number of threads to be used for analysis. Number of processor cores is recommended by default.")]
        public int ThreadCount
        {
            get
            {
                // Reading has a side effect: a stored count of zero or less is replaced in the
                // settings by the recommended count (at least 1), so the grid never shows a
                // non-positive number.
                if (SettingsManager.Instance.Settings.ThreadCount <= 0)
                {
                    SettingsManager.Instance.Settings.ThreadCount = (int)Math.Max(1, EnvironmentUtilsSpecific.RecommendedThreadCount);
                }

                return SettingsManager.Instance.Settings.ThreadCount;
            }
            set
            {
                // Utils turns the typed value into the count to use for the current license type
                // and may return a message about the change; only a message with visible text is
                // kept.
                int requestThreadsCount = Utils.AdjustMaxThreadCountForLicenseType(
                    value,
                    SettingsManager.Instance.LicenseInfo.LicenseType,
                    out string adjustMessage
                );

                var adjustMessageBuilder = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(adjustMessage))
                {
                    adjustMessageBuilder.Append(adjustMessage);
                }

                if (Utils.TryGetMessageThreadCountMoreThanRecomended(requestThreadsCount, out string
                        messageAboutRecommendedCount))
                {
                    // Each further message is joined after a blank line, so a license note
                    // followed by a recommendation note become two paragraphs of one warning.
                    ApendDoubleNewLinesIfNotEmpty(adjustMessageBuilder).Append(messageAboutRecommendedCount);
                }

                // Enterprise licenses get an extra note when the count exceeds the processor
                // count. For example, 16 threads requested on 8 cores formats MaxThread with 8 and
                // 16, and the count of 16 is still stored.
                if (SettingsManager.Instance.LicenseInfo.LicenseType ==
                        LicenseInfoExtensions.LicenseTypes.EnterpriseLicense && requestThreadsCount >
                        Environment.ProcessorCount)
                {
                    ApendDoubleNewLinesIfNotEmpty(adjustMessageBuilder)
                        .AppendFormat(Resources.MaxThread, Environment.ProcessorCount, requestThreadsCount);
                }

                // This fallback runs after the checks above, so those checks see the adjusted
                // value before it is raised to the recommended count.
                if (requestThreadsCount <= 0)
                {
                    requestThreadsCount = (int)Math.Max(1, EnvironmentUtilsSpecific.RecommendedThreadCount);
                }

                SettingsManager.Instance.Settings.ThreadCount = requestThreadsCount;

                if (adjustMessageBuilder.Length > 0)
                {
                    // All collected notes are shown as one warning, and only after the count has
                    // already been stored.
                    Utility.WarningMessage(adjustMessageBuilder.ToString());
                }
            }
        }

        private StringBuilder ApendDoubleNewLinesIfNotEmpty(StringBuilder stringBuilder)
        {
            // An empty builder is returned as is, so the first message starts without leading
            // blank lines. Otherwise two line breaks are added, so "A" is followed by a blank line
            // before the next message.
            if (stringBuilder.Length <= 0)
            {
                return stringBuilder;
            }

            return stringBuilder.AppendLine().AppendLine();
        }

        [ReadOnly(false)]
        [Description(@"If you set this option to false, the C++ analyzer will generate command files for running the analysis of individual source files outside the command line. The C# analyzer will create performance log files for each analyzed source file.")]
        public bool RemoveIntermediateFiles
        {
            get
            {
                return SettingsManager.Instance.Settings.RemoveIntermediateFiles;
            }
            set
            {
                SettingsManager.Instance.Settings.RemoveIntermediateFiles = value;
            }
        }

        public override void SaveSettingsToStorage()
        {
        }

        public override void LoadSettingsFromStorage()
        {
        }

        public override void SaveSettingsToXml(IVsSettingsWriter writer)
        {
        }

        public override void LoadSettingsFromXml(IVsSettingsReader reader)
        {
        }

        protected override void OnDeactivate(CancelEventArgs e)
        {
        }

        protected override void OnApply(PageApplyEventArgs e)
        {
            SettingsManager.Instance.Save();
        }
    }
}
