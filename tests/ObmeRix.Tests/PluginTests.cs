using System;
using BelraVex.ObmeRix.Reminder;
using Xunit;

namespace ObmeRix.Tests
{
    public class PluginTests
    {
        [Fact]
        public void ReminderDismissedForGoodStaysDismissedForThatMessageOnly()
        {
            string message = "Tip " + Guid.NewGuid();
            using (var first = new ReminderDialog(message, "Read more here.", "here", "https://127.0.0.1/tip", true))
            {
                Assert.False(first.DontShowAgain);
                first.DisableNotification();
            }

            using (var again = new ReminderDialog(message, "Read more here.", "here", "https://127.0.0.1/tip", true))
            using (var other = new ReminderDialog(message + " (other)", "Read more here."))
            {
                Assert.True(again.DontShowAgain);
                Assert.False(other.DontShowAgain);
            }
        }
    }
}
