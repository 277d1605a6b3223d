public static class DiskFileManager
{
}
