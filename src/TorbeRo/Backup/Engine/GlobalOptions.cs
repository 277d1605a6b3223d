/*
 * Holds GeneralOptions behind a shared static Instance. The constructor is public, so other
 * instances can exist, each with its own GeneralOptions.
 */
namespace TorbeRo.Backup.Engine
{
    public class GlobalOptions
    {
        private static readonly GlobalOptions instance = new GlobalOptions();

        public GlobalOptions()
        {
            GeneralOptions = new GeneralOptions();
        }

        public static GlobalOptions Instance
        {
            get { return instance; }
        }

        public GeneralOptions GeneralOptions { get; set; }
    }
}
