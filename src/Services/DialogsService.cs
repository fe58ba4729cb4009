/*
 * Thin wrappers over Acr.UserDialogs: a loading dialog that stays up until HideLoadingDialog is
 * called, and success, error and warning toasts that differ only in background color. Each toast
 * sets the message and colors on ToastConfig and then passes it to Toast.
 */
using System.Drawing;

namespace WelsaZa.Services
{
    public partial class DialogsService
    {
        public void ShowLoadingDialog(string text)
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(text);
        }

        public void HideLoadingDialog()
        {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        public void ShowSuccessToast(string text)
        {
            ToastConfig.Message = text;
            // (int)(0.8 * 256) is 204, so all three toasts share this alpha and differ only in
            // RGB.
            ToastConfig.BackgroundColor = Color.FromArgb((int)(0.8 * 256), 60, 156, 138);
            ToastConfig.MessageTextColor = Color.White;
            Acr.UserDialogs.UserDialogs.Instance.Toast(ToastConfig);
        }

        public void ShowErrorToast(string text)
        {
            ToastConfig.Message = text;
            ToastConfig.BackgroundColor = Color.FromArgb((int)(0.8 * 256), 212, 80, 80);
            ToastConfig.MessageTextColor = Color.White;
            Acr.UserDialogs.UserDialogs.Instance.Toast(ToastConfig);
        }

        public void ShowWarningToast(string text)
        {
            ToastConfig.Message = text;
            ToastConfig.BackgroundColor = Color.FromArgb((int)(0.8 * 256), 212, 99, 17);
            ToastConfig.MessageTextColor = Color.White;
            Acr.UserDialogs.UserDialogs.Instance.Toast(ToastConfig);
        }
    }
}
