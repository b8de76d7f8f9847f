/*
 * Shows a web page in a tab and keeps the tab title, tooltip and stored Uri in step with
 * navigation. Setting URL navigates and arms manualURL, so only later navigations raise
 * UserChangedUrl with the old and new Uri. favicon fetches a site's icon apart from any page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.IO;

namespace BelraVex.ObmeRix.Standalone
{
    public class BrowserPage : DocumentBase
    {
        public delegate void UserChangedUrlHandler(object sender,ValueChangedEventArgs<Uri> e);
        public event UserChangedUrlHandler UserChangedUrl;

        private static Icon HtmlIcon = IconHelper.MakeIcon(Standalone.ResourcesIndependent.text_html);
        
		CustomWebBrowser browser;
		Uri url;
		bool manualURL;

		/// <summary>
		/// The flag is armed before navigating, so the Navigated event this causes only clears it
		/// and updates the title instead of reporting a user change.
		/// </summary>
		public Uri URL
		{
			get { return url; }
			set
			{
                url = value;
                manualURL = true;
				browser.Navigate(url);
			}
		}
		
		public BrowserPage()
		{
			this.Text = "Loading...";
			this.Icon = HtmlIcon;
			
			browser = new CustomWebBrowser();
			browser.Dock = DockStyle.Fill;
			browser.Navigated += this.browser_Navigated;

			
			this.Controls.Add(browser);
		}
		
		void browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			this.Text = browser.DocumentTitle;
            if (string.IsNullOrWhiteSpace(this.Text))
            {
                this.Text = ResourcesIndependent.DefaultWebTitle;
            }

            if (manualURL)
            {
                manualURL = false;
                return;
            }

            // Handlers get the previous url and e.Url, and url is overwritten only after they run.
            var handler = UserChangedUrl;
            if (handler != null)
            {
                handler(this,new ValueChangedEventArgs<Uri>(url,e.Url));
            }

            url = e.Url;
		}
				
		/// <summary>
		/// Downloads the host's /favicon.ico over http into a MemoryStream that is left open, since
		/// GDI+ needs the stream for the image's lifetime; any failure yields the text_html bitmap.
		/// </summary>
		public static Image favicon(Uri url)
		{
			string faviconLocation= "http://" + url.Host + "/favicon.ico";
			try
			{
				using (WebResponse response = WebRequest.Create(faviconLocation).GetResponse())
				using (Stream responseStream = response.GetResponseStream())
				{
					MemoryStream buffer = new MemoryStream();
					responseStream.CopyTo(buffer);
					buffer.Position = 0;
					return Image.FromStream(buffer);
				}
			}
			catch (Exception)
			{
                return Standalone.ResourcesIndependent.text_html;
			}
		}
		
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			ToolTipText = Text;
		}

        readonly object _locker = new object();
        bool disposed;

        /// <summary>
        /// The lock and flag make a repeated Dispose return at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_locker)
            {
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    this.browser.Dispose();
                }

                base.Dispose(disposing);
                disposed = true;
            }
        }
    }
}
