using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace BelraVex.ObmeRix.UI.OptionsPages.DontCheckFiles
{
    /// <summary>
    /// A file-name mask: no folder part and no character a file name can't hold (the wildcards
    /// '*' and '?' aside). The trailing new row may stay empty.
    /// </summary>
    public class ValidiationFileNameMasks : ValidationRule
    {
        private readonly bool _isNewRow;

        public ValidiationFileNameMasks(bool isNewRow)
        {
            _isNewRow = isNewRow;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string mask = value as string ?? string.Empty;
            if (mask.Length == 0)
                return _isNewRow ? ValidationResult.ValidResult : new ValidationResult(false, "An empty mask is removed.");

            char[] invalid = Path.GetInvalidFileNameChars().Where(c => c != '*' && c != '?').ToArray();
            if (mask.IndexOf(Path.DirectorySeparatorChar) >= 0 || mask.IndexOf(Path.AltDirectorySeparatorChar) >= 0)
                return new ValidationResult(false, "A file name mask can't contain a folder.");
            if (mask.IndexOfAny(invalid) >= 0)
                return new ValidationResult(false, "The mask contains characters a file name can't hold.");

            return ValidationResult.ValidResult;
        }
    }

    /// <summary>
    /// A path mask: no character a path can't hold. The trailing new row may stay empty.
    /// </summary>
    public class ValidiationPathMasks : ValidationRule
    {
        private readonly bool _isNewRow;

        public ValidiationPathMasks(bool isNewRow)
        {
            _isNewRow = isNewRow;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string mask = value as string ?? string.Empty;
            if (mask.Length == 0)
                return _isNewRow ? ValidationResult.ValidResult : new ValidationResult(false, "An empty mask is removed.");

            if (mask.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return new ValidationResult(false, "The mask contains characters a path can't hold.");

            return ValidationResult.ValidResult;
        }
    }
}
