/*
 * Shows one Windows toast with a caption, a message and an image from the module directory. A
 * background thread stays alive until the toast is activated, dismissed or fails, or ten minutes
 * pass. Activation calls the owning Notify's OnBalloonClick, which raises its Click event. Any
 * exception on that thread is caught and discarded.
 */
using System;
using System.Threading;

using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;

using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI.Notification
{
    public class WrapToastNotification
    {
        private Notify ParentNotify { get; set; }
        
        /// <summary>
        /// Volatile because toast event handlers set it while the worker thread polls it.
        /// </summary>
        private volatile bool _wait = true;

        public WrapToastNotification(Notify parentNotify)
        {
            ParentNotify = parentNotify;
        }

        public void ShowToastNotification(string caption, string message)
        {
            // A background thread does not keep the process alive at exit.
            new Thread(() =>
            {
                try
                {
                    // NOTE: http://msdn.microsoft.com/en-us/library/windows/apps/xaml/hh761494.aspx
                    XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText02);

                    // The chosen template holds two text elements and one image: index 0 takes the
                    // caption, index 1 the message.
                    XmlNodeList toastTextElements = toastXml.GetElementsByTagName("text");
                    toastTextElements[0].InnerText = caption;
                    toastTextElements[1].InnerText = message;

                    XmlElement toastImageAttributes = (XmlElement)toastXml.GetElementsByTagName("image")[0];
                    toastImageAttributes.SetAttribute("src", EnvironmentUtils.GetModuleDirectory(null) + "\\logo.png");

                    // The toast stops being shown one hour after it is created.
                    ToastNotification toastNotification = new ToastNotification(toastXml)
                    {
                        ExpirationTime = DateTimeOffset.UtcNow.AddHours(1)
                    };

                    toastNotification.Activated += WrapToastNotification_Activated;
                    toastNotification.Dismissed += WrapToastNotification_Dismissed;
                    toastNotification.Failed += WrapToastNotification_Failed;

                    // The string passed here is the application id the toast is shown under.
                    ToastNotificationManager.CreateToastNotifier("EVBENOR-Studio").Show(toastNotification);

                    // Polls once a second, so the loop ends within about a second of the wait flag
                    // clearing, and after ten minutes at most.
                    var wait = DateTime.Now;
                    var timeout = TimeSpan.FromMinutes(10);

                    while (_wait && (DateTime.Now - wait) < timeout) Thread.Sleep(1000);
                }
                catch (Exception)
                {
                }

            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Activation raises the owner's Click event and ends the wait; dismissal and failure only
        /// end the wait.
        /// </summary>
        void WrapToastNotification_Activated(ToastNotification sender, object args)
        {
            ParentNotify.OnBalloonClick();
            _wait = false;
        }

        void WrapToastNotification_Dismissed(ToastNotification sender, ToastDismissedEventArgs args)
        {
            _wait = false;
        }

        void WrapToastNotification_Failed(ToastNotification sender, ToastFailedEventArgs args)
        {
            _wait = false;
        }
    }
}
