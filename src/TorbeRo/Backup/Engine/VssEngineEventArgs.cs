/*
 * Event data naming a database and a progress text, with GetDescription joining them for display.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Progress of the shadow-copy host on one database.</summary>
    public class VssEngineEventArgs : EventArgs
    {
        public VssEngineEventArgs(string databaseName, string text)
        {
            DatabaseName = databaseName;
            Text = text;
        }

        public string DatabaseName { get; private set; }

        public string Text { get; private set; }

        public string GetDescription()
        {
            // An empty database name yields the text alone and an empty text yields the name
            // alone; when both are set the result is 'name: text'.
            if (string.IsNullOrEmpty(DatabaseName))
            {
                return Text ?? string.Empty;
            }
            return string.IsNullOrEmpty(Text) ? DatabaseName : DatabaseName + ": " + Text;
        }
    }
}
