/*
 * ServerException preset to TwoFactorAuthNeedCode, so ShowErrorToast gives it the generic message.
 */
namespace WelsaZa.Exceptions
{
    class TwoFactorAuthException : ServerException
    {
        public TwoFactorAuthException(string message) : base(TwoFactorAuthNeedCode, message)
        {
        }
    }
}
