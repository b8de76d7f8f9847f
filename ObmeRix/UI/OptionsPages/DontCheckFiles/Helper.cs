using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelraVex.ObmeRix.UI.OptionsPages.DontCheckFiles
{
    /// <summary>
    /// Keyboard and focus handling for WPF controls hosted in the (Win32) options dialog of Visual
    /// Studio: the dialog moves the focus with Tab itself, so the control says whether a Tab stays
    /// inside it, and is told when the focus enters (by mouse or keyboard) and leaves it.
    /// </summary>
    public static class Helper
    {
        private sealed class ControlState
        {
            public CallbacksReceiveEvents Callbacks;
            public bool AfterMouseDown;
        }

        private static readonly ConditionalWeakTable<UserControl, ControlState> States = new ConditionalWeakTable<UserControl, ControlState>();

        public static void InitializeUserControlForOptionsWindowsVisualStudio(UserControl userControl, CallbacksReceiveEvents callbacksReceiveEvents)
        {
            if (userControl == null)
                return;

            ControlState state = States.GetOrCreateValue(userControl);
            bool subscribed = state.Callbacks != null;
            state.Callbacks = callbacksReceiveEvents;
            // Loaded fires on every show of the page; the focus handler is added once.
            if (subscribed)
                return;

            userControl.IsKeyboardFocusWithinChanged += (sender, e) =>
            {
                if ((bool)e.NewValue)
                {
                    state.Callbacks?.OnGotFocuse(state.AfterMouseDown);
                }
                else
                {
                    state.Callbacks?.OnKillFocuse();
                }
                state.AfterMouseDown = false;
            };
        }

        public static void currentUserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab || !(sender is UserControl userControl))
                return;

            // true: the Tab stays inside the control, which moves the focus itself (its own key
            // handlers mark the key handled); false: WPF's tab navigation carries it on, out of the
            // control and back to the dialog after the last tab stop.
            if (States.TryGetValue(userControl, out ControlState state) && state.Callbacks != null && state.Callbacks.OnKeyTab())
            {
                KeyboardNavigation.SetTabNavigation(userControl, KeyboardNavigationMode.Contained);
            }
            else
            {
                KeyboardNavigation.SetTabNavigation(userControl, KeyboardNavigationMode.Continue);
            }
        }

        public static void currentUserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is UserControl userControl && !userControl.IsKeyboardFocusWithin)
            {
                States.GetOrCreateValue(userControl).AfterMouseDown = true;
            }
        }

        public static T GetAttribute<T>(PropertyInfo propertyInfo) where T : Attribute
        {
            return propertyInfo?.GetCustomAttributes(typeof(T), true).OfType<T>().FirstOrDefault();
        }
    }
}
