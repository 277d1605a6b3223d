public interface RetentionPolicy
{
}
