namespace TorbeRo.Backup.Engine
{
    /// <summary>Where the engine's e-mail notifications go, and whether through the SMTP server.</summary>
    public class NotificationSettings
    {
        public string Email { get; set; }

        public string UserName { get; set; }

        public bool UseSMTPServer { get; set; }

        /// <summary>The folder the SMTP server stand-in writes each e-mail report to; none, no report is written.</summary>
        public string OutboxFolder { get; set; }
    }
}
