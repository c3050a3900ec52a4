namespace QuadaRel
{
    /// <summary>
    /// Success means only that the installer script was started; Message is shown to the user
    /// either way.
    /// </summary>
    internal sealed class UpdateInstallResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
