/*
 * Builds the usage text of a command-line tool from the option attributes of the derived class,
 * then appends a table of exit codes taken from the TRunState enum. GetUsage has the CommandLine
 * library auto-build help for "--help" on a fresh instance of the runtime type. It then drops
 * options marked with InternalHelpText and adds the subclass's return-value heading, the wrapped
 * enum table and any extra text. Derived classes fill in the heading and may supply a pre-options
 * line and trailing text through the protected hooks.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using CommandLine;
using CommandLine.Text;

namespace BelraVex.ObmeRix.CommonTypes {
    /// <summary>
    /// Each TRunState member that has a non-blank Description attribute becomes one entry of the
    /// exit-code table; members without one are left out.
    /// </summary>
    public abstract class CommandLineArguments<TRunState> where TRunState: struct, Enum, IConvertible {
        private const int DefaultDescriptionMargin = 10;

        private const int DefaultConsoleBufferWidth = 80;

        /// <summary>
        /// Option help containing exactly this text is removed from the usage output by GetUsage.
        /// </summary>
        protected const string InternalHelpText = "Internal use only.";

        protected abstract string GetUtilityReturnValuesDescription();

        public string GetUsage() {
            var usageText = new StringBuilder();
            // HelpWriter set to null keeps the parser from printing help on its own, so the text
            // can be captured and filtered here.
            using var parser = new Parser(settings => settings.HelpWriter = null);
            // Activator.CreateInstance(GetType()) needs a public parameterless constructor on the
            // derived class.
            var helpText = HelpText.AutoBuild(parser.ParseArguments<object>(() => Activator.CreateInstance(GetType()), new[] { "--help" }), h => h, e => e);
            helpText.Heading = EnvironmentUtils.GetEVBENORToolHeading(Assembly.GetEntryAssembly());

            helpText.AddPreOptionsLine(Environment.NewLine + Resources.AboutEVBENORStudio);

            var preOptionsLine = GetPreOptionsLine();
            if (!string.IsNullOrWhiteSpace(preOptionsLine)) {
                helpText.AddPreOptionsLine(preOptionsLine);
            }

            var helpTextLines = helpText.ToString().Split('\n');

            for (var i = 0; i < helpTextLines.Length; ++i) {
                var line = helpTextLines[i];
                // A line with the internal marker (or whose help wraps it onto the next line) is
                // dropped together with the lines after it up to the blank one, so an option
                // marked internal vanishes along with its description.
                if (line.Contains(InternalHelpText) || line.Trim().Length > 0 && i + 1 < helpTextLines.Length
                    && (line.Trim() + " " + helpTextLines[i + 1].Trim()).Contains(InternalHelpText)) {
                    // Skips to the next blank line; the loop's ++i then passes over that blank
                    // line too, so no double gap is left behind.
                    while (++i < helpTextLines.Length && helpTextLines[i].Trim().Length > 0) { }
                    continue;
                }
                usageText.AppendLine(line.TrimEnd());
            }

            usageText.AppendLine(GetUtilityReturnValuesDescription());
            usageText.AppendLine(string.Empty);
            usageText.AppendLine(FormatReturnValuesHelpText());
            usageText.AppendLine(string.Empty);

            var additionalOptionsDescription = GetAdditionalOptionsDescription();
            if (!string.IsNullOrWhiteSpace(additionalOptionsDescription)) {
                usageText.AppendLine(additionalOptionsDescription);
            }

            return usageText.ToString();        
        }
        
        protected virtual string GetAdditionalOptionsDescription() {
            return string.Empty;
        }

        protected virtual string GetPreOptionsLine() {
            return string.Empty;
        }

        private static string FormatReturnValuesHelpText() {
            var resultText = new StringBuilder();

            // Redirected streams get a fixed 80 columns instead of the live console buffer width.
            var consoleWidth = (Console.IsErrorRedirected || Console.IsOutputRedirected)
                ? DefaultConsoleBufferWidth
                : Console.BufferWidth;

            // With 80 columns the descriptions occupy 70 characters, starting at column 10.
            var descriptionLength = consoleWidth - DefaultDescriptionMargin;

            var type = typeof(TRunState);
            var names = Enum.GetNames(type);
            for (int i = 0; i < names.Length; ++i) {
                var name = names[i];
                var enumValue = Enum.Parse(type, name, true);
                // Shows the numeric value of the member, e.g. a member with value 2 gives "  '2'",
                // five characters long.
                var leftPart = string.Format("  '{0}'", Convert.ChangeType(enumValue, Enum.GetUnderlyingType(type)));
                var description = ReflectionUtils.GetAttributes<DescriptionAttribute, TRunState>(name, BindingFlags.Static | BindingFlags.Public, false)
                    .FirstOrDefault()?.Description;

                if (string.IsNullOrWhiteSpace(description)) continue;

                resultText.Append(leftPart);

                // Pads up to the margin: 80 - 5 - 70 = 5 spaces for the "  '2'" example, so
                // descriptions start at column 10.
                resultText.Append(new string(' ', consoleWidth - leftPart.Length - descriptionLength));

                // Word wrap: each pass writes as many whole words as fit in descriptionLength and
                // counts the characters written, spaces included. A word longer than the whole
                // column is cut only when it starts a line.
                do {
                    var length = 0;
                    var words = description.Split(' ');
                    for (var j = 0; j < words.Length; ++j) {
                        var word = words[j];
                        if (word.Length < descriptionLength - length) {
                            resultText.Append(word);
                            length += word.Length;
                            if (descriptionLength - length > 1 && j != words.Length - 1) {
                                resultText.Append(" ");
                                ++length;
                            }
                        }
                        else {
                            if (word.Length < descriptionLength || length != 0) {
                                break;
                            }
                            resultText.Append(word.Substring(0, descriptionLength));
                            length = descriptionLength;
                            break;
                        }
                    }

                    // Drops exactly the characters just written, then trims so the next line does
                    // not start with a space.
                    description = description.Substring(Math.Min(length, description.Length)).Trim();
                    // In a do-while, continue jumps to the condition; an empty remainder ends the
                    // loop.
                    if (description.Length <= 0) continue;
                    resultText.Append(Environment.NewLine);
                    resultText.Append(new string(' ', DefaultDescriptionMargin));
                } while (description.Length > descriptionLength);
                resultText.Append(description);

                // AppendLine of a newline leaves a blank line between entries, and none after the
                // last member.
                if (i < names.Length - 1) {
                    resultText.AppendLine(Environment.NewLine);
                }
            }
            return resultText.ToString();
        }
    }
}
