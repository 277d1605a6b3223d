public sealed class H5Probe { }
public sealed class H5ProbeR { }
