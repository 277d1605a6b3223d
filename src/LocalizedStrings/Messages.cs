namespace LocalizedStrings
{
    public static class Messages
    {
    }
}
