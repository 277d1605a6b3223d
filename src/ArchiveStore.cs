public static class ArchiveStore
{
}
