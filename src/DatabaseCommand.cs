public class DatabaseCommand
{
}
