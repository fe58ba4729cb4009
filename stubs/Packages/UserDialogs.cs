// Stand-in for the Acr.UserDialogs package, which the registry does not serve: the members that the
// app calls, with what a dialog or toast would show a person written to standard output.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        IDisposable Toast(ToastConfig config);
    }

    public class ToastConfig
    {
        public string Message { get; set; }
        public System.Drawing.Color BackgroundColor { get; set; }
        public System.Drawing.Color MessageTextColor { get; set; }
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }

    public class ConsoleUserDialogs : IUserDialogs
    {
        public void ShowLoading(string title = null) => Console.WriteLine($"[loading] {title}");

        public void HideLoading() => Console.WriteLine("[loading hidden]");

        public IDisposable Toast(ToastConfig config)
        {
            Console.WriteLine($"[toast] {config.Message}");
            return new Disposable();
        }

        class Disposable : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
