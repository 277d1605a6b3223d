using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Account data returned by the management service: storage limits per connection id.
    /// </summary>
    public class UpdateAccountResult
    {
        public UpdateAccountResult()
        {
            StorageLimits = new Dictionary<Guid, StorageLimits>();
        }

        public bool NeedToSaveSettings { get; set; }

        public Dictionary<Guid, StorageLimits> StorageLimits { get; set; }
    }
}
