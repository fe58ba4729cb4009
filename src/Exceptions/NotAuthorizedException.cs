/*
 * ServerException preset to NotAuthorizedCode, so ShowErrorToast shows the wrong-password text.
 */
namespace WelsaZa.Exceptions
{
    class NotAuthorizedException : ServerException
    {
        public NotAuthorizedException(string message) : base(NotAuthorizedCode, message)
        {
        }
    }
}
