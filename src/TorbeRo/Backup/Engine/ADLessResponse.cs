namespace TorbeRo.Backup.Engine
{
    public class ADLessResponse
    {
        public string SID { get; set; }

        public string Token { get; set; }

        public string UserName { get; set; }
    }
}
