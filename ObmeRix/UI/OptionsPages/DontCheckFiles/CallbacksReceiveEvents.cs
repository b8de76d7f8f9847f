using System;

namespace BelraVex.ObmeRix.UI.OptionsPages.DontCheckFiles
{
    /// <summary>
    /// What a WPF page hosted in the Visual Studio options dialog wants to hear of: focus entering
    /// it (by mouse or keyboard), Tab pressed inside it (true keeps the focus inside) and focus
    /// leaving it.
    /// </summary>
    public class CallbacksReceiveEvents
    {
        public event Func<bool, bool> GotFocuse;
        public event Func<bool> KeyTab;
        public event Func<bool> KillFocuse;

        internal bool OnGotFocuse(bool afterMouseDown)
        {
            return GotFocuse != null && GotFocuse(afterMouseDown);
        }

        internal bool OnKeyTab()
        {
            return KeyTab != null && KeyTab();
        }

        internal bool OnKillFocuse()
        {
            return KillFocuse != null && KillFocuse();
        }
    }
}
