// Stand-in for the Google Compute Engine refusal of a desktop Windows system disk: the error a GCE upload ends with.
using System;

namespace TorbeRo.Backup.Engine.Status
{
    public class GceDesktopOSNonSupportedException : Exception
    {
    }
}
