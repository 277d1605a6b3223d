public static class BlobConverter
{
}
