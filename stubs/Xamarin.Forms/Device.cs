// Stand-in for Xamarin.Forms (4.x), written from the app's calls; not the original library.
// Device (one Android phone unless a test says tablet), commands, animations that end at once.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        // the UI thread is the caller's thread
        public static void BeginInvokeOnMainThread(Action action) => action();

        // URIs handed to the device (mail app, browser), in order
        public static List<Uri> OpenedUris { get; } = new List<Uri>();
        public static void OpenUri(Uri uri) { lock (OpenedUris) OpenedUris.Add(uri); }
    }

    public class Command : ICommand
    {
        readonly Action _execute;
        public Command(Action execute) { _execute = execute; }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute();
    }

    // animations finish at once with their end values; the result is false (not cancelled)
    public static class ViewExtensions
    {
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(false);
        }

        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250)
        {
            view.Opacity = opacity;
            return Task.FromResult(false);
        }
    }
}
