namespace TorbeRo.Backup.Engine
{
    public static class ProcessObjects
    {
        /// <summary>The kind of element a dismissing pass works on.</summary>
        public enum ElementType
        {
            hash
        }
    }
}
