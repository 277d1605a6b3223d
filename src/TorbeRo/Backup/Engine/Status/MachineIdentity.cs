namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The machine identifier given by the provider type.</summary>
    public static class MachineIdentity<TProvider> where TProvider : MachineSidProvider, new()
    {
        public static string GetMachineSid()
        {
            return new TProvider().GetMachineSid();
        }
    }
}
