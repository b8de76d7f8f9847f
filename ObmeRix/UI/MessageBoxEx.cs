/*
 * Shows a short message with an icon, plus a read-only details box revealed or hidden by the More
 * button through resizing the window. Constructors build the designer layout, derive the collapsed
 * and expanded heights from it, and start collapsed. The Copy button puts the details text on the
 * clipboard from a single-threaded apartment thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI
{
    public partial class MessageBoxEx : Form
    {
        /// <summary>
        /// Collapsed client height, set by LayoutCalculation and compared exactly in More_Click.
        /// </summary>
        private int InitialHeight;
        private int MoreHeight;

        public MessageBoxEx() 
        {
            InitializeComponent();
            LayoutCalculation();
            ClientSize = new System.Drawing.Size(ClientSize.Width, InitialHeight);
        }

        /// <summary>
        /// At designer sizes, MoreButton Y 52 and height 27 give InitialHeight 52 + 27 * 2 = 106,
        /// and MoreHeight 106 + 334 + 27 + 27 = 494.
        /// </summary>
        public void LayoutCalculation() 
        {
            InitialHeight = MoreButton.Location.Y + MoreButton.Size.Height * 2;
            MoreHeight = InitialHeight + MoreMessage.Height + MoreButton.Size.Height + buttonCopy.Height;
        }

        /// <summary>
        /// The layout is calculated before the text is set, so neither height depends on message
        /// length.
        /// </summary>
        public MessageBoxEx(string msg, string moreMsg) 
        {
            InitializeComponent();
            LayoutCalculation();
            ClientSize = new System.Drawing.Size(ClientSize.Width, InitialHeight);
            this.Message.Text = msg;
            this.MoreMessage.Text = moreMsg;
        }

        /// <summary>
        /// The details end with the help link: its text and the address it leads to.
        /// </summary>
        public MessageBoxEx(string msg, string moreMsg, string linkText, string linkAddress)
            : this(msg, moreMsg + Environment.NewLine + Environment.NewLine + linkText + ": " + linkAddress)
        {
        }

        private void More_Click(object sender, EventArgs e) 
        {
            var clientSize = ClientSize;
            // The current height must equal one of the two computed heights exactly; any other
            // height raises ObmeRixException.
            if (clientSize.Height == InitialHeight) 
            {
                ClientSize = new System.Drawing.Size(clientSize.Width, MoreHeight);
            } 
            else 
            {
                if (clientSize.Height == MoreHeight) 
                {
                    ClientSize = new System.Drawing.Size(clientSize.Width, InitialHeight);
                } 
                else 
                {
                    throw new ObmeRixException("Incorrect window height");
                }
            }
        }

        private void CloseButton_Click(object sender, EventArgs e) 
            => Close();

        private void MoreMessage_KeyDown(object sender, KeyEventArgs e) 
        {
            if (e.Control && e.KeyCode == Keys.A) 
            {
              MoreMessage.SelectAll();
            }
        }

        private void buttonCopy_Click(object sender, EventArgs e) 
        {
            // The clipboard needs a single-threaded apartment thread. SetDataObject keeps the data
            // after the program exits and retries up to 10 times, 100 ms apart.
            ParameterizedThreadStart setContentDelegate = delegate(object param) 
            {
                Thread.Sleep(100);
                Clipboard.SetDataObject(param, true, 10, 100);
            };
            // The text is read here on the calling thread, so a worker thread never touches the
            // control.
            var threadParam = MoreMessage.Text;

            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) 
            {
                // already on an STA, so we can set the clipboard from here
                setContentDelegate(threadParam);
            } 
            else 
            {
                // create a new STA thread from which to set the clipboard
                var thread = new Thread(setContentDelegate);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start(threadParam);

                // The caller blocks until the worker has started and then finished, so the copy is
                // done when the click returns.
                while (!thread.IsAlive) 
                {
                    Thread.Sleep(10);
                }

                // wait for STA thread to exit.
                thread.Join();
            }
        }
    }
}
