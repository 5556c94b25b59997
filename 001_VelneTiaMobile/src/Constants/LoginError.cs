namespace VelneTia.Mobile.Constants
{
    /// <summary>
    /// Outcome of a login attempt.
    /// </summary>
    public enum LoginError
    {
        None,
        Exception,
        NoCredentials,
        InvalidCredentials
    }
}
