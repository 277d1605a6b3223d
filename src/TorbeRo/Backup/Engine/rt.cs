using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The file a transfer is processing; b() is its path.</summary>
    public class rt : EventArgs
    {
        private readonly string file;

        public rt(string file)
        {
            this.file = file;
        }

        public string b()
        {
            return file;
        }
    }
}
