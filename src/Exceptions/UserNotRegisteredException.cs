/*
 * Exception with no message or data; its type alone signals the case.
 */
using System;

namespace WelsaZa.Exceptions
{
	class UserNotRegisteredException : Exception
    {
        public UserNotRegisteredException() : base()
        {
        }
    }
}
