/*
 * Event data carrying the registration state produced by a license reload, set once in the
 * constructor.
 */
using System;
namespace BelraVex.ObmeRix.CommonTypes {
    public class LicenseReloadedEventArgs : EventArgs {
        public LicenseInfo.RegistrationStates NewRegistrationState { get; private set; }

        public LicenseReloadedEventArgs(LicenseInfo.RegistrationStates newRegistrationState) {
            this.NewRegistrationState = newRegistrationState;
        }
    }
}
