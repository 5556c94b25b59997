namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// Error body returned by the API; the property names match the JSON fields.
    /// </summary>
    public class ApiResponseError
    {
        public string error { get; set; }
        public string error_description { get; set; }
    }
}
