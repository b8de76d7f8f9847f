using System;
using System.Drawing;
using BelraVex.ObmeRix.Reminder;
using Xunit;

namespace ObmeRix.Tests
{
    public class PluginTests
    {
        [Fact]
        public void ReminderDismissedForGoodStaysDismissedForThatTipOnly()
        {
            string reference = "Read more about the tip " + Guid.NewGuid() + " here.";
            using (var tip = new Bitmap(8, 8))
            using (var first = new ReminderDialog(tip, reference, "here", "https://127.0.0.1/tip", true))
            {
                Assert.False(first.DontShowAgain);
                first.DisableNotification();
            }

            using (var again = new ReminderDialog(null, reference, "here", "https://127.0.0.1/tip", true))
            using (var other = new ReminderDialog(null, reference + " (other)"))
            {
                Assert.True(again.DontShowAgain);
                Assert.False(other.DontShowAgain);
            }
        }
    }
}
