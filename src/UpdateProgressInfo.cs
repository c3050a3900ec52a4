namespace QuadaRel
{
    /// <summary>
    /// One download progress report; Percent is meaningless while Indeterminate is true.
    /// </summary>
    internal sealed class UpdateProgressInfo
    {
        public int Percent { get; set; }

        public string Status { get; set; }

        public bool Indeterminate { get; set; }
    }
}
