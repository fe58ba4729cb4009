namespace WelsaZa.Models
{
    /// <summary>
    /// One entry of the browser's bottom sheet: what it shows openly, the secret it fills in, and
    /// whether the secret may be shown.
    /// </summary>
    public class BSPMenuItem
    {
        public string OpenData { get; set; }
        public string SecretData { get; set; }
        public BSPMenuItemType MenuItemType { get; set; }
        public bool AllowSeePassword { get; set; }
    }
}
