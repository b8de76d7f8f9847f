#region Using directives

using System;

#endregion

namespace BelraVex.ObmeRix.Mru
{
	/// <summary>
	/// Type reprsenting MRU entry.
	/// </summary>
	public interface IMruMenuItem
	{
		/// <summary>
		/// Filename identifies the entry, and Text is what the menu shows.
		/// </summary>
		string Filename { get; set; }
		string Text     { get; set; }
	}
}
