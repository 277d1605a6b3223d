public class DatabaseConnection
{
}
