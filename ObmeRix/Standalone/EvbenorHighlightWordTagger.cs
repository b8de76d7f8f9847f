namespace BelraVex.ObmeRix.Standalone
{
	/// <summary>
	/// The viewer's form of the warning-line highlight: the lines of the warning the editor was
	/// opened at carry the highlight marker, and only the last editor opened keeps them.
	/// </summary>
	public static class EvbenorHighlightWordTagger
	{
		public const int HIGHLIGHT_MARKER = 2;

		static Editor _highlighted;

		public static void HighlightLines(Editor editor, int[] lines)
		{
			if (_highlighted != null && !_highlighted.IsDisposed)
			{
				foreach (var line in _highlighted.Lines)
					line.MarkerDelete(HIGHLIGHT_MARKER);
			}
			_highlighted = editor;
			if (editor == null || lines == null)
				return;
			foreach (int line in lines)
			{
				if (line >= 0 && line < editor.Lines.Count)
					editor.Lines[line].MarkerAdd(HIGHLIGHT_MARKER);
			}
		}
	}
}
