// Stand-in for Acr.UserDialogs (toasts only). Not the real library: the device's toast is recorded in UserDialogs.Toasts.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
        public Color? BackgroundColor { get; set; }
        public Color? MessageTextColor { get; set; }

        public ToastConfig(string message) { Message = message; }

        public ToastConfig SetDuration(int millis) { Duration = TimeSpan.FromMilliseconds(millis); return this; }
        public ToastConfig SetBackgroundColor(Color color) { BackgroundColor = color; return this; }
        public ToastConfig SetMessageTextColor(Color color) { MessageTextColor = color; return this; }
    }

    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        // handle: the messages of every toast shown, in order
        public static List<string> Toasts { get; } = new List<string>();

        /// <summary>
        /// Duration and both colours are ignored here, and the returned handle's Dispose does
        /// nothing, unlike Acr.UserDialogs, where disposing dismisses the toast.
        /// </summary>
        public IDisposable Toast(ToastConfig config)
        {
            lock (Toasts) Toasts.Add(config.Message);
            return new Shown();
        }

        class Shown : IDisposable { public void Dispose() { } }
    }
}
