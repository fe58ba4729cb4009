namespace WelsaZa.Constants
{
    /// <summary>
    /// Where the API is reached. The platform sets it at start; the code names no server of its own.
    /// </summary>
    public static class ApiConstants
    {
        /// <summary>
        /// Base address that every API path is appended to, ending with a slash.
        /// </summary>
        public static string BaseAddress { get; set; }
    }
}
