using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	#region Using dirs

	#endregion

	/// <summary>
	/// The i placeholders to values container.
	/// </summary>
	internal interface IPlaceholdersToValuesContainer
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the placehol ders to values.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> PlacheholdersToValues { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The try resolve placeholders.
        /// </summary>
        /// <returns>
        /// The <see cref="PVSRulesConfig"/>.
        /// </returns>
        PVSRulesConfig TryResolvePlaceholders();

        #endregion
    }
}
