/*
 * Substitutes property placeholders inside a project item value, using the pairs supplied by an
 * IPlaceholdersToValuesContainer. Any placeholder that occurs in the text but maps to a blank
 * value is left in place and logged as an error against the processed file.
 */
using Microsoft.VisualStudio.VCProjectEngine;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Microsoft.Build.Execution;
using Microsoft.Build.Evaluation;
using VCProject = Microsoft.VisualStudio.VCProjectEngine.VCProject;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	internal static class ProjectPropertiesResolver 
	{
		#region Csproj tools
		internal static string TryResolvePlaceholders(IProcessingResult processingResult, string itemValueWithPossiblePropertyPlaceholders, IPlaceholdersToValuesContainer placeholdersToValuesContainer)
		{
			var nullablePlaceholdersToValues = placeholdersToValuesContainer.PlacheholdersToValues;
			// A null or empty map means there is nothing to substitute, so the input is returned
			// as it is.
			if (nullablePlaceholdersToValues == null || nullablePlaceholdersToValues.Count() == 0)
			{
				return itemValueWithPossiblePropertyPlaceholders;
			}

			var placeholdersToValues = nullablePlaceholdersToValues.ToList();
			var resolvedItemValue = itemValueWithPossiblePropertyPlaceholders;
			var badPlaceholders = new HashSet<string>();
			// Each pair is applied to the running result, so a value inserted by an earlier pair
			// can itself be replaced by a later pair. Example: with {$(A): x, $(B): blank}, the
			// input $(A)\$(B) becomes x\$(B), and $(B) is reported.
			for (int i = 0; i < placeholdersToValues.Count; i++)
			{
				var placeholder = placeholdersToValues.ElementAt(i).Key;
				var value = placeholdersToValues.ElementAt(i).Value;
				if (!resolvedItemValue.Contains(placeholder))
					continue;

				if (string.IsNullOrWhiteSpace(value))
				{
					// A blank value is not substituted; the placeholder text stays in the result
					// and is collected for the single error message below.
					badPlaceholders.Add(placeholder);
				}
				else
				{
					resolvedItemValue = resolvedItemValue.Replace(placeholder, value);
				}
			}

			if (badPlaceholders.Any())
				EVBENORLogger.LogUniqueError($"No values ​​were found for the placeholders {string.Join(", ", badPlaceholders)} in the '{processingResult.RawInfo.FilePath}' file.");
			return resolvedItemValue;
		}
		#endregion
	}
}
