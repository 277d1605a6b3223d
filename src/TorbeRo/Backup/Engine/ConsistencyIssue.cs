/*
 * Stores the three values in read-only fields at construction and returns them unchanged from the
 * getters. Nothing validates them, so null strings pass straight through.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A problem a consistency check found: its message, the path concerned and when.</summary>
    public class ConsistencyIssue
    {
        private readonly string message;
        private readonly string path;
        private readonly DateTime date;

        public ConsistencyIssue(string message, string path, DateTime date)
        {
            this.message = message;
            this.path = path;
            this.date = date;
        }

        public string GetMessage()
        {
            return message;
        }

        public string GetPath()
        {
            return path;
        }

        public DateTime GetDate()
        {
            return date;
        }
    }
}
