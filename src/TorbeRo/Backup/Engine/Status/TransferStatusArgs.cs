/*
 * Event arguments carrying one text set at construction. GetText and GetDescription both return
 * that same text.
 */
using System;

namespace TorbeRo.Backup.Engine.Status
{
    public class TransferStatusArgs : EventArgs
    {
        public TransferStatusArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public string GetText()
        {
            return Text;
        }

        public string GetDescription()
        {
            return Text;
        }
    }
}
