using System;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The notices the web requests (update check, licence requests) give the user: ProcessingEngine
    /// shows each one as an information message.
    /// </summary>
    internal static class WebUtils
    {
#pragma warning disable CS0067 // raised by the web request code, none of which is in the tree
        public static event EventHandler<WebNotificationEventArgs> NotificationMessageGenerated;
#pragma warning restore CS0067
    }

    internal sealed class WebNotificationEventArgs : EventArgs
    {
        public WebNotificationEventArgs(string notificationMessage)
        {
            NotificationMessage = notificationMessage;
        }

        public string NotificationMessage { get; }
    }
}
