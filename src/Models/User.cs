using System;
using WelsaZa.Models.JsonObjects;

namespace WelsaZa.Models
{
    public class User
    {
        public string Email { get; private set; }

        /// <summary>
        /// The part of the email before '@'. Null when Email is null.
        /// </summary>
        public string Name => Email?.Split('@')[0];

        public string Prefix { get; } = PlatformConstants.Prefix;

        public User(string flat)
        {
            Email = flat.Contains("%") ? flat.Split('%')[1] : flat;
        }

        public override string ToString()
        {
            return Prefix + "%" + Email;
        }
    }
}
