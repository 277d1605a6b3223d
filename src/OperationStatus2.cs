public class OperationStatus2
{
}
