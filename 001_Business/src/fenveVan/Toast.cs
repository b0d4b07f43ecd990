using Acr.UserDialogs;
using System.Drawing;

namespace fenveVan
{
    /// <summary>
    /// Class used to show simple and basic Toast messages in app.
    /// It uses Acr.UserDialogs NuGet plugin for Toast.
    /// </summary>
    public static class Toast
    {
        /// <summary>
        /// Function to show information Toast message with provided text.
        /// </summary>
        /// <param name="text">Text that is displayed in Toast message.</param>
        public static void ShowInfo(string text)
        {
            ToastConfig toastMessage = new ToastConfig(text);
            // The value is in milliseconds, so the toast stays up for two seconds.
            toastMessage.SetDuration(2000);
            // These are System.Drawing colours, the type ToastConfig takes, not Xamarin.Forms
            // colours.
            toastMessage.SetBackgroundColor(Color.DimGray);
            toastMessage.SetMessageTextColor(Color.White);
            UserDialogs.Instance.Toast(toastMessage);
        }
    }
}
