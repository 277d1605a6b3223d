// Stand-in for the management service's token endpoint (AD bridge-less sign-in): no service, so no token.
using System;

namespace TorbeRo.Backup.Engine
{
    public class ADBridgeLessHelper
    {
        public ADLessResponse GetToken()
        {
            throw new InvalidOperationException("The management service is not available: no sign-in token.");
        }
    }
}
