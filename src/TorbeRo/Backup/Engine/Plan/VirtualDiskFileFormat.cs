namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// A virtual disk file format a disk can be restored to. Two formats are equal when name and
    /// variant match, so a format read from a plan file matches the list entry.
    /// </summary>
    public class VirtualDiskFileFormat
    {
        public VirtualDiskFileFormat()
        {
        }

        public VirtualDiskFileFormat(string name, string variantName, bool useBuilder)
        {
            Name = name;
            VariantName = variantName;
            UseBuilder = useBuilder;
        }

        public string Name { get; set; }

        public string VariantName { get; set; }

        public bool UseBuilder { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as VirtualDiskFileFormat;
            return other != null && string.Equals(Name, other.Name, System.StringComparison.OrdinalIgnoreCase)
                && string.Equals(VariantName ?? string.Empty, other.VariantName ?? string.Empty, System.StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(VariantName) ? Name : Name + " (" + VariantName + ")";
        }
    }
}
