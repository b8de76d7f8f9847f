using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Threading;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp;
using PVSCMD;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The command line's C++ (.vcxproj) analysis behind the licence check: the core's configuration
    /// CppAnalyzer writes for a file of a project (its item metadata as the project parser reads it).
    /// </summary>
    public class CppAnalyzerConfigTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CppCfg" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void CfgOfCFileFollowsItsMetadataAndHoldsNoLicenceWithoutOne()
        {
            var task = new MSBuildAnalysisTask(Path.Combine(_dir, "main.c"), _dir, Path.Combine(_dir, "app.vcxproj"),
                new ApplicationSettings(), null, new CppProjectBox(null, ImmutableDictionary<string, string>.Empty))
            {
                TargetPlatform = "x64",
                FinalPreprocessor = PreprocessorEnum.VisualCPP,
                MetadataItems = { new ProjectMetadataItem("LanguageStandard_C", "stdc17") }
            };

            // The configuration is read back from the file CreateCfgFile returns, which lies in
            // the per-test folder removed in Dispose.
            string cfg = File.ReadAllText(ConfigFileHelper.CreateCfgFile(task, task.Settings, new LicenseInfo(),
                new List<string> { "rules.config" }, CancellationToken.None, false, "lic.lic", CppAnalysisRunMode.Default, false));

            Assert.Contains("i-file = " + task.PreprocessedFile, cfg);
            // The line end is normalized so the check holds on any platform, and matching up to it
            // keeps "language = C++" from passing as "language = C".
            Assert.Contains("language = C\r\n", cfg.Replace(Environment.NewLine, "\r\n"));
            // The item's LanguageStandard_C value "stdc17" is written as "std = c17".
            Assert.Contains("std = c17", cfg);
            Assert.Contains("preprocessor= visualcpp", cfg);
            Assert.Contains("rules-config=rules.config", cfg);
            // A licence file name is passed, yet with an empty LicenseInfo no lic-file entry is
            // written.
            Assert.DoesNotContain("lic-file", cfg);
        }
    }
}
