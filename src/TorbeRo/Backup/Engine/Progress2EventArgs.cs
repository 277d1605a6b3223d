/*
 * Event data carrying one line of progress text, fixed at construction.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class Progress2EventArgs : EventArgs
    {
        public Progress2EventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
