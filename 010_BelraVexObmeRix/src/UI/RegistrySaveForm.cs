/*
 * Shows a dialog that the user can silence permanently. Each message is mapped to a registry value
 * name made from the hex MD5 digest of its text, and a stored 0 under the user-level path means
 * the dialog is not shown again. The constructor reads that value. A derived form wires its own
 * checkbox through AssignCheckBox, and closing the form writes 0 when DontShowAgain is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using Microsoft.Win32;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Standalone;

namespace BelraVex.ObmeRix.UI
{
	public class RegistrySaveForm : SystemDefaultStyleForm
    {
		/// <summary>
		/// Registry value name for this message; it stays string.Empty when
		/// EnvironmentUtils.HasFIPSException is true, because the hash is then not computed.
		/// </summary>
		private readonly string _regKey = string.Empty;
        private CheckBox _checkbox;
		public bool DontShowAgain { get; private set; }

		private static readonly string _userLevelRegistryPath = EnvironmentUtils.GetUserLevelRegistryPath();

		private const int NotificationDisableStatus = 0;
		/// <summary>
		/// Maps message text to its hex digest so that repeated forms with the same message hash it
		/// only once; it is static and shared by every instance.
		/// </summary>
		private static readonly Dictionary<string, string> _md5HashesCache = new Dictionary<string, string>();

		public RegistrySaveForm(string message) : base()
		{
			if ((EnvironmentUtils.HasFIPSException == false))
			{
				_regKey = GetMD5Hash(message);
			}
			this.FormClosing += new FormClosingEventHandler(RegistrySaveForm_FormClosing);

			// Starts as true when the registry already holds the disabled status, so
			// ShowDialogIfNecessary returns without showing anything.
			DontShowAgain = !IsNeedToShowNotification();
		}

		private void RegistrySaveForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DontShowAgain)
			{
				DisableNotification();
			}
		}

		public void ShowDialogIfNecessary()
		{
			if (DontShowAgain) return;

			ShowDialog();
		}

        protected void AssignCheckBox(CheckBox checkbox)
        {
            _checkbox = checkbox;
            // Each tick or untick updates DontShowAgain, which the FormClosing handler then
            // persists.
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

		private int GetNotificationStatus()
        {
            // A missing value, or one not stored as a 32-bit integer, yields null here and maps to
            // -1, which counts as "show".
            var res = Registry.GetValue(_userLevelRegistryPath, _regKey, null) as int?;
            if (!res.HasValue)
            {
                return -1;
            }
            return res.Value;
        }

        private void SetNotificationStatus(int status)
        {
            // Passing an int stores a DWORD, and the key path is created if it is absent.
            Registry.SetValue(_userLevelRegistryPath, _regKey, status);
        }

		private static string GetMD5Hash(string input)
		{
			string result = null;
			if(_md5HashesCache.TryGetValue(input, out result))
				return result;

			byte[] hash;
			using (var md5 = MD5.Create())
			{
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
			}

			var builder = new StringBuilder();
			// Each digest byte becomes two lowercase hex digits, so 16 bytes give a 32-character
			// name; for example, byte 0x0A appends "0a".
			for (int i = 0; i < hash.Length; i++)
			{
				builder.Append(hash[i].ToString("x2"));
			}
			result = builder.ToString();
			_md5HashesCache[input] = result;

			return result;
		}
    }
}
