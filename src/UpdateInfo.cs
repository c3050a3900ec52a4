namespace QuadaRel
{
    /// <summary>
    /// One release as the update feed's latest.json describes it; the fields are read as text and
    /// only Version and DownloadUrl are required by CheckAsync.
    /// </summary>
    internal sealed class UpdateInfo
    {
        public string Version { get; set; }

        public string DownloadUrl { get; set; }

        public string ReleaseNotes { get; set; }

        public string MinVersion { get; set; }

        public string Sha256 { get; set; }

        public bool Force { get; set; }
    }
}
