/*
 * Gives each DialogsService instance one toast settings object, built at construction.
 */
namespace WelsaZa.Services
{
    public partial class DialogsService
    {
        private Acr.UserDialogs.ToastConfig ToastConfig { get; } = new Acr.UserDialogs.ToastConfig();
    }
}
