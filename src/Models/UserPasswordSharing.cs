/*
 * Pairs an email address with a count of shared passwords.
 */
namespace WelsaZa.Models
{
    public class UserPasswordSharing
    {
        public string Email { get; set; }

        public int Count { get; set; }
    }
}
