using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Thrown when a plan names no usable storage account.</summary>
    public class AccountNotDefinedException : Exception
    {
    }
}
