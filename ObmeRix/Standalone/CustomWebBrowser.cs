using System.Windows.Forms;

namespace BelraVex.ObmeRix.Standalone
{
	/// <summary>
	/// The browser of a help page: pages open inside the viewer's tab, without script error prompts.
	/// </summary>
	public class CustomWebBrowser : WebBrowser
	{
		public CustomWebBrowser()
		{
			ScriptErrorsSuppressed = true;
		}
	}
}
