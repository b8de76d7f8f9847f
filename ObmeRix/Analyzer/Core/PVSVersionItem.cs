/*
 * Holds the version requested by a PVS_VERSION line, together with the path of the config file it
 * came from. The pattern captures digits, a dot and digits. Equals needs both the version and the
 * path to match, but Dump writes only the version, so the path does not appear in the output.
 */
using System;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class PVSVersionItem : ConfigItemBase
    {
        /// <summary>
        /// Any text may come before the "//". After the "::" and optional whitespace, the line must
        /// end with digit runs joined by one dot; the text is captured in the "Version" group.
        /// </summary>
        public static readonly string UseVersionPattern = @".*//" + PVS_VERSION + @"::\s*\b(?<" + groupName + @">\d+\.\d+)\s*$";

        public override ConfigItemType TypeItem { get { return ConfigItemType.UseVersion; } }
        public string PVSVersion { get; } = String.Empty;
        public string PvsConfigFilePath { get; } = String.Empty;

        public const string PVS_VERSION = "PVS_VERSION";
        public const string groupName = "Version";

        public PVSVersionItem(string useVersion, string pvsConfigFilePath)
        {
            PVSVersion = useVersion;
            PvsConfigFilePath = pvsConfigFilePath;
            RuleCode = PVSVersionItem.UseVersionPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as PVSVersionItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // The version is compared ordinally, and the path is compared with the comparison that
            // EnvironmentUtils chooses for the operating system.
            return PVSVersion == item.PVSVersion && PvsConfigFilePath.Equals(item.PvsConfigFilePath, EnvironmentUtils.OSDependentPathComparisonOption);
        }

        public override int GetHashCode()
        {
            return this.PVSVersion.GetHashCode() ^ this.PvsConfigFilePath.GetHashCode();
        }

        public override string Dump()
        {
            // The file path is left out, so two items that differ only by path produce identical
            // text.
            return "//" + PVS_VERSION + "::" + PVSVersion;
        }
    }
}
