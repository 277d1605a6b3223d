public static class ErrorReporter
{
}
