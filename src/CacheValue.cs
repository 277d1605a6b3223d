public class CacheValue
{
}
