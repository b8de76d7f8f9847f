/*
 * Highlights a set of lines in one editor buffer at a time. Each span covers a line's text without
 * its leading and trailing spaces and tabs, and the first listed line is flagged. All taggers
 * share one static tuple holding the target buffer, the line numbers, the tagger that claimed the
 * highlight and the document that was active. HighlightLines fills that tuple with no owner, and
 * the first tagger for the matching buffer to run GetTags records itself as owner. Buffer edits,
 * snapshot changes, focus moves and errors clear the highlight and raise TagsChanged, so the
 * editor asks for tags again. The provider creates a tagger only for a view's own top-level
 * buffer.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.Collections.Generic;
using System.Reflection;
using EnvDTE;

namespace BelraVex.ObmeRix.CommonTypes
{
	///This tagger provides highlight tags for the lines passed to HighlightLines.
	public class EvbenorHighlightWordTagger : ITagger<EVBENORHighlightTag>
	{
		/// <summary>
		/// The buffer this tagger serves. GetTags returns spans only when the shared highlight
		/// targets this same buffer.
		/// </summary>
		private ITextBuffer _buffer;
		/// <summary>
		/// Shared by every tagger. Item1 is the target buffer and Item2 the zero-based line
		/// numbers. Item3 is the owning tagger, null until a GetTags call claims it, and Item4 is
		/// the document that was active when HighlightLines ran. A null tuple means nothing is
		/// highlighted.
		/// </summary>
		private static Tuple<ITextBuffer, int[], EvbenorHighlightWordTagger, Document> _currentHighlight;

		/// <summary>
		/// Raised for the whole buffer by TagsMarkDirty.
		/// </summary>
		public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

		/// <summary>
		/// Creates new <see cref="EVBENORHighlightTag"/> for <see cref="EvbenorHighlightWordTagger"/>
		/// </summary>
		/// <param name="view">Text view.</param>
		/// <param name="sourceBuffer">Source buffer.</param>
		public EvbenorHighlightWordTagger(ITextView view, ITextBuffer sourceBuffer)
		{
			// Any exception while subscribing is swallowed, leaving the tagger with whatever
			// handlers were attached before the failure.
			try
			{
				_buffer = sourceBuffer;
				// Any edit to this buffer clears the shared highlight, because the stored line
				// numbers may no longer match the text.
				_buffer.Changing += (s, a) =>
				{
					_currentHighlight = null;
					TagsMarkDirty();
				};

				//subscribe to the Caret.PositionChanged event to track caret move
				view.Caret.PositionChanged += (s, a) =>
					{
						// Caret moves only ask for tags again and leave the highlight in place.
						TagsMarkDirty();
					};

				// When this view gains focus while a different tagger owns the highlight, the
				// highlight is cleared and both taggers raise TagsChanged, so the other view drops
				// its marks. A highlight with no owner yet is left alone.
				view.GotAggregateFocus += (s, a) =>
				{
					if (_currentHighlight != null)
					{
						if (_currentHighlight.Item3 != null && _currentHighlight.Item3 != this)
						{
							//Tags for this EVBENORHighlightWordTagger is dirty

							EvbenorHighlightWordTagger prevEvbenorTagger = _currentHighlight.Item3;
							_currentHighlight = null;
							prevEvbenorTagger.TagsMarkDirty();

							//Tags for every EVBENORHighlightWordTagger is dirty for bufferPool
							TagsMarkDirty();
						}
					}
				};

				// On focus loss, the highlight is kept only if its document is still the active
				// one. If reading the active document throws, doc stays null and a stored
				// highlight is cleared.
				view.LostAggregateFocus += (s, a) =>
				{
					Document doc = null;
					try
					{
						doc = ObmeRix.DTE?.ActiveDocument;
					}
					catch (Exception) { }
					if (_currentHighlight != null && _currentHighlight.Item4 != doc)
					{
						_currentHighlight = null;
						TagsMarkDirty();
					}
				};

                // A new snapshot means the text changed, so the stored lines are dropped. Any
                // layout change then asks for tags again.
                view.LayoutChanged += (s, a) =>
                {
                    if (a.OldSnapshot != a.NewSnapshot)
                    {
                        _currentHighlight = null;
                    }

                    TagsMarkDirty();
                };

                // A tagger created for a different buffer clears an existing highlight and tells
                // its previous owner to redraw.
                if(_currentHighlight != null && _currentHighlight.Item1 != _buffer)
                {
                    //Tags for this EVBENORHighlightWordTagger is dirty

                    EvbenorHighlightWordTagger prevEvbenorTagger = _currentHighlight.Item3;
                    _currentHighlight = null;
                    prevEvbenorTagger.TagsMarkDirty();
                }
			}
			catch { }
		}

		/// <summary>
		/// Highlighting lines in source document.
		/// </summary>
		/// <param name="sourceBuffer">Source buffer.</param>
		/// <param name="lines">Lines to highlight</param>
		public static void HighlightLines(VsTextBuffer sourceBuffer, int[] lines)
		{
			// The previous owner is told to redraw after the shared state is cleared, so its old
			// marks disappear even when the new highlight is in another buffer.
			if(_currentHighlight != null && _currentHighlight.Item3 != null)
			{
				//Some document has highlighter
				EvbenorHighlightWordTagger prevEvbenorTagger = _currentHighlight.Item3;
				_currentHighlight = null;
				prevEvbenorTagger.TagsMarkDirty();
			}

			// A null buffer or null lines only clears the highlight.
			if (sourceBuffer == null || lines == null)
			{
				_currentHighlight = null;
				return;
			}

			// The editor buffer is read through reflection from a property named
			// DocumentTextBuffer on the runtime type. If that property is absent, nothing is
			// highlighted.
			var prop = sourceBuffer.GetType().GetProperty("DocumentTextBuffer");
			if (prop != null)
			{
				Document document = null;
				ITextBuffer buffer = null;
				// An ArgumentException while reading the property leaves buffer null. That case,
				// like having no active document, clears the highlight.
				try
				{
                    document = ObmeRix.DTE.ActiveDocument;
                    buffer = prop.GetValue(sourceBuffer, new object[0]) as ITextBuffer;
				}
				catch (ArgumentException)
				{
				}

				if(document == null || buffer == null)
				{
					_currentHighlight = null;
					return;
				}
				else
				{
					// The new highlight is stored with no owner, and no TagsChanged is raised
					// here. It appears once a tagger for that buffer next gets a GetTags call.
					_currentHighlight = new Tuple<ITextBuffer, int[], EvbenorHighlightWordTagger, Document>(buffer, lines, null, document);
				}
			}
			else
			{
				_currentHighlight = null;
			}
		}

		/// <summary>
		/// Called when requested marking visuals as dirty.
		/// TagsChanged event occurs.
		/// </summary>
		private void TagsMarkDirty()
		{
			// Reports the whole current snapshot, from 0 to its length, as changed. Exceptions
			// thrown by subscribers are swallowed.
			try
			{
				var handler = TagsChanged;
                if (handler != null)
                {
                    handler(this, new SnapshotSpanEventArgs(new SnapshotSpan(_buffer.CurrentSnapshot, 0, _buffer.CurrentSnapshot.Length)));
                }
			}
			catch { }
		}

        #region ITagger<EVBENORHighlightTag> Members

        /// <summary>
        /// Gets the tags that intersect the spans
        /// </summary>
        /// <param name="spans">Span collection.</param>
        /// <returns></returns>
        public IEnumerable<ITagSpan<EVBENORHighlightTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            // The first matching call claims the highlight by storing this tagger in Item3. Focus
            // handlers and HighlightLines use that owner to decide which tagger to redraw.
            List<ITagSpan<EVBENORHighlightTag>> list = new List<ITagSpan<EVBENORHighlightTag>>();
            try
            {
                if (_currentHighlight == null || _currentHighlight.Item1 != _buffer)
                {
                    return new ITagSpan<EVBENORHighlightTag>[0];
                }
                else if (_currentHighlight.Item3 == null)
                {
                    _currentHighlight = new Tuple<ITextBuffer, int[], EvbenorHighlightWordTagger, Document>
                        (_currentHighlight.Item1, _currentHighlight.Item2, this, _currentHighlight.Item4);
                }

                // Spans are built for every stored line, whatever spans were requested. Example:
                // the line '\t  x = 1;  ' starting at position 100 is 11 characters long, and its
                // left-trimmed form is 8, so pos is 103. The span length is 6 ('x = 1;').
                int firstLine = _currentHighlight.Item2.First();
                foreach (var line in _currentHighlight.Item2)
                {
                    var phLine = _buffer.CurrentSnapshot.GetLineFromLineNumber(line);
                    if (phLine != null)
                    {
                        int lineLength = phLine.GetText().TrimStart(' ', '\t').TrimEnd(' ', '\t').Length;
                        int pos = phLine.Start.Position + (phLine.GetText().Length - phLine.GetText().TrimStart(' ', '\t').Length);
                        list.Add(new TagSpan<EVBENORHighlightTag>(new SnapshotSpan(_buffer.CurrentSnapshot, pos, lineLength), new EVBENORHighlightTag(line == firstLine)));
                    }
                }

                return list;
            }
            catch (Exception)
            {
                // Any failure, such as a line number past the end of the snapshot, clears the
                // shared highlight and returns no tags.
                _currentHighlight = null;
                return new ITagSpan<EVBENORHighlightTag>[0];
            }
        }

        #endregion
    }

    /// <summary>
    /// Tagger provider
    /// </summary>
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("text")]
    [TagType(typeof(TextMarkerTag))]
    public class EvbenorHighlightWordTaggerProvider : IViewTaggerProvider
    {
        [Import]
        internal ITextSearchService TextSearchService { get; set; }
        
        [Import]
        internal ITextStructureNavigatorSelectorService TextStructureNavigatorSelector { get; set; }

        #region IViewTaggerProvider Members

        /// <summary>
        /// Creates <see cref="EvbenorHighlightWordTagger"/>
        /// </summary>
        /// <typeparam name="T">Word tagger</typeparam>
        /// <param name="textView">Text view</param>
        /// <param name="buffer">Text buffer</param>
        /// <returns></returns>
        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            try
            {
                // Other buffers of the view get null, as does a T that the tagger does not
                // implement.
                if (object.Equals(textView.TextBuffer, buffer))
                    return new EvbenorHighlightWordTagger(textView, buffer) as ITagger<T>;
                return null;
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
