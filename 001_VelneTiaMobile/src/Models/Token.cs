namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// OAuth token response; the property names match the JSON fields.
    /// </summary>
    public class Token
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
    }
}
