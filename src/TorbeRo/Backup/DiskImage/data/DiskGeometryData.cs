namespace TorbeRo.Backup.DiskImage.data
{
    /// <summary>
    /// Disk geometry kept in serializable form (DiscUtils.Geometry has no parameterless constructor).
    /// </summary>
    public class DiskGeometryData
    {
        public long Cylinders { get; set; }

        public int HeadsPerCylinder { get; set; }

        public int SectorsPerTrack { get; set; }

        public int BytesPerSector { get; set; }
    }
}
