public static class Logger
{
}
