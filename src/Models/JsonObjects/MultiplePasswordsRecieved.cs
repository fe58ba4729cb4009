/*
 * Reply type with no fields beyond the common error, OK and timestamp fields.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    public class MultiplePasswordsRecieved : ReceivedJsonObject
    {
    }
}
