/*
 * Exception holding a numeric server code and message, where ShowErrorToast maps the code to a
 * localized toast text. Subclasses fix the code by passing one of the constants to the base
 * constructor. The DialogsService that shows the toast is fetched from the Splat locator as each
 * instance is built.
 */
using System;
using Splat;
using WelsaZa.Localization;
using WelsaZa.Services;

namespace WelsaZa.Exceptions
{
	class ServerException : Exception
    {
        /// <summary>
        /// Resolved from Splat's Locator when each instance is constructed, and ShowErrorToast
        /// calls it without a null check.
        /// </summary>
        DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
        public const int NotAuthorizedCode = -4;
        public const int TwoFactorAuthNeedCode = -41;
        public const int UserDoesntExistCode = -16;
        public int Code { get; private set; }

        public ServerException(int code, string message) :
            base(message)
        {
            Code = code;
        }

        public void ShowErrorToast()
        {
            // TwoFactorAuthNeedCode has no case here, so it falls to the generic English message.
            switch (Code)
            {
                case UserDoesntExistCode:
                    {
                        DialogsService.ShowErrorToast(AppResources.error_user_doesnt_exist);
                        break;
                    }
                case NotAuthorizedCode:
                    {
                        DialogsService.ShowErrorToast(AppResources.wrong_password);
                        break;
                    }
                default:
                    {
                        DialogsService.ShowErrorToast("some error occured");
                        break;
                    }
            }
        }
    }
}
