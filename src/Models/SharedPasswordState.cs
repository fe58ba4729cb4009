/*
 * Pairs an email address with its sharing state.
 */
using WelsaZa.Models.JsonObjects;

namespace WelsaZa.Models
{
    public class SharedPasswordState
    {
        public string Email { get; set; }

        public ShareState State { get; set; }
    }
}
