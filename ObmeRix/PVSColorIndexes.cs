using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace BelraVex.ObmeRix
{
	#region Types

	/// <summary>
	/// Custom colors used by PVS-Studio IDE or custom PVS-Studio window panes, using these
	/// colors instead of default IDE colors gives a visual separation between native IDE
	/// objects, error messages and navigation etc.
	/// </summary>
	public enum PVSColorIndexes
	{
		/// <summary>
		/// Header background of PVS-Studio grids.
		/// </summary>
		GridHeaderBackground = 0,
		
		/// <summary>
		/// Header text in PVS-Studio grids.
		/// </summary>
		GridHeaderText,

		/// <summary>
		/// Grid background.
		/// </summary>
		GridBackground,

		/// <summary>
		/// Regular grid text.
		/// </summary>
		GridText,

		/// <summary>
		/// Selected grid text.
		/// </summary>
		GridTextSelected,

		/// <summary>
		/// Links in grids.
		/// </summary>
		GridLink,

		/// <summary>
		/// Selected row in grids.
		/// </summary>
		GridSelection,

		/// <summary>
		/// Text of a retired message.
		/// </summary>
		RetiredMessageText,

		/// <summary>
		/// The color of a checked one.
		/// </summary>
		ToolStripCheckedButtonBackground,

		/// <summary>
		/// A background of a button with the mouse-over focus.
		/// </summary>
		ToolStripHoveredButtonBackground,

		/// <summary>
		/// The color of the hovered and checked button.
		/// </summary>
		ToolStripHoveredCheckedButtonBackground,

		/// <summary>
		/// The color of a pressed button.
		/// </summary>
		ToolStripPressedButtonBackground,

		/// <summary>
		/// The color of a pressed button's text.
		/// </summary>
		ToolStripPressedButtonText,

		/// <summary>
		/// The color of a pressed button border.
		/// </summary>
		ToolStripPressedButtonBorder,

		/// <summary>
		/// The color of the text of unpressed buttons.
		/// </summary>
		ToolStripUnPressedButtonText,

		/// <summary>
		/// The beginning of a toolstrip gradient.
		/// </summary>
		ToolStripBackgroundGradientBegin,

		/// <summary>
		/// The middle of a toolstrip gradient.
		/// </summary>
		ToolStripBackgroundGradientMiddle,

		/// <summary>
		/// The end of a toolstrip's gradient.
		/// </summary>
		ToolStripBackgroundGradientEnd,

		/// <summary>
		/// The highlight of toolstrip's separators.
		/// </summary>
		ToolStripSeparatorHighlight,

		/// <summary>
		/// The background of toolstrip's separators.
		/// </summary>
		ToolStripSeparatorBackground,

		/// <summary>
		/// The background color of the search field.
		/// </summary>
		SearchFieldBackground,

		/// <summary>
		/// The color of the search field text.
		/// </summary>
		SearchFieldText,

		/// <summary>
		/// The color of the default text placeholder in the search field.
		/// </summary>
		SearchFieldDefaultText,

		/// <summary>
		/// A common background for any control.
		/// </summary>
		ToolWindowBackgroundCommon,

		/// <summary>
		/// The color of a property grid border.
		/// </summary>
		PropertyGridBorder,

		/// <summary>
		/// The color of a bold text color in a property grid.
		/// </summary>
		PropertyGridTextBold,

		/// <summary>
		/// The color of a regular text color in a property grid.
		/// </summary>
		PropertyGridText,

		/// <summary>
		/// The color of a background in a property combobox.
		/// </summary>
		PropertyComboBoxBackground,

		/// <summary>
		/// The text color of a property combobox.
		/// </summary>
		PropertyComboBoxText,

		/// <summary>
		/// The beginning of a menu background gradient.
		/// </summary>
		MenuBackgroundGradientBegin,

		/// <summary>
		/// The end of a menu background gradient.
		/// </summary>
		MenuBackgroundGradientEnd,

		/// <summary>
		/// The color of a menu's submenu glyphs.
		/// </summary>
		MenuSubmenuGlyph,

		/// <summary>
		/// The color of a menu's separator background.
		/// </summary>
		MenuSeparatorBackground,

		/// <summary>
		/// The color of a regular menu text.
		/// </summary>
		MenuText,
		
		/// <summary>
		/// The main color of a menu's mouse-over highlight.
		/// </summary>
		MenuMouseOverColorMain,
		
		/// <summary>
		/// The color 1 of a menu's mouse-over highlight.
		/// </summary>
		MenuMouseOverColor1,
		
		/// <summary>
		/// The color 2 of a menu's mouse-over highlight.
		/// </summary>
		MenuMouseOverColor2,
		
		/// <summary>
		/// The color of a menu highlight border.
		/// </summary>
		MenuHoverBorder,
	}
	#endregion
}
