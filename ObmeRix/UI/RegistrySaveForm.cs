/*
 * A dialog base class whose "don't show again" choice is stored per message as a user-level
 * registry value. The value's name is the MD5 hex of the message ID, or of the message text when
 * no ID is given. The constructor reads the stored status, and a stored 0 sets DontShowAgain, so
 * ShowDialogIfNecessary then returns without showing anything. A derived form links its checkbox
 * through AssignCheckBox, and when the form closes with DontShowAgain set, 0 is written back.
 */
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI
{
    public class RegistrySaveForm : SystemDefaultStyleForm
    {
        const int NotificationDisableStatus = 0;
        private static readonly string _userLevelRegistryPath = EnvironmentUtils.GetUserLevelRegistryPath();
        /// <summary>
        /// Static cache shared by all instances, so the same message is hashed only once per
        /// process.
        /// </summary>
        private static readonly Dictionary<string, string> _md5HashesCache = new Dictionary<string, string>();

        public bool DontShowAgain { get; private set; } = false;
        readonly string _regKey = String.Empty;

        private CheckBox _checkbox;

        public RegistrySaveForm()
        {
        }

        public RegistrySaveForm(string message, string messageID = "")
        {
            // When an ID is given it names the value, so the stored choice does not depend on the
            // message wording.
            string message_or_messageId = String.IsNullOrEmpty(messageID) ? message : messageID;
            // When HasFIPSException is set, MD5 is not used and _regKey keeps its initial value.
            if (!EnvironmentUtils.HasFIPSException)
            {
                _regKey = GetMD5Hash(message_or_messageId);
            }

            FormClosing += RegistrySaveForm_FormClosing;

            // Read once at construction; any status other than 0, including a missing value, lets
            // the dialog show.
            DontShowAgain = !IsNeedToShowNotification();
        }

        private void RegistrySaveForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Writes only the disabled status; unchecking never stores a nonzero value, so an
            // earlier 0 stays in place.
            if (DontShowAgain)
            {
                DisableNotification();
            }
        }

        public void ShowDialogIfNecessary()
        {
            if (DontShowAgain)
            {
                return;
            }

            try
            {
                // Shows the dialog on the UI thread, owned by the plugin's parent window; if that
                // throws, it falls back to an ownerless ShowDialog.
                Utility.CommonUIInvoke(DynamicErrorList.DynamicErrorListControl.Instance, new Action(() => ShowDialog(ProcessingEngine.PluginInstance.GetParent())));

            } catch
            {
                ShowDialog();
            }
        }

        protected void AssignCheckBox(CheckBox checkbox)
        {
            _checkbox = checkbox;
            // Without this call, checking the box never reaches DontShowAgain and nothing is saved
            // on close.
            _checkbox.CheckedChanged += checkBoxDontShow_CheckedChanged;
        }

        private void checkBoxDontShow_CheckedChanged(object sender, EventArgs e)
        {
            DontShowAgain = _checkbox.Checked;
        }

        public void DisableNotification()
        {
            SetNotificationStatus(NotificationDisableStatus);
        }

        public bool IsNeedToShowNotification()
        {
            return GetNotificationStatus() != NotificationDisableStatus;
        }

        int GetNotificationStatus()
        {
            // The "as int?" cast gives null when the value is missing or is not an int, and the
            // method then returns -1, which differs from 0.
            int? notificationStatus = Registry.GetValue(_userLevelRegistryPath, _regKey, null) as int?;
            if (!notificationStatus.HasValue)
            {
                return -1;
            }

            return notificationStatus.Value;
        }

        void SetNotificationStatus(int status)
        {
            Registry.SetValue(_userLevelRegistryPath, _regKey, status);
        }

        private static string GetMD5Hash(string input)
        {
            string md5_hash = null;
            bool is_already_calculated = _md5HashesCache.TryGetValue(input, out md5_hash);
            if (is_already_calculated)
            {
                return md5_hash;
            }

            byte[] hash;
            using (var md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            }

            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, for example 10 becomes "0a", so the
                // 16-byte digest gives 32 characters.
                sBuilder.Append(hash[i].ToString("x2"));
            }
            md5_hash = sBuilder.ToString();
            _md5HashesCache[input] = md5_hash;

            return md5_hash;
        }
    }
}
