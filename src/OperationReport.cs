public class OperationReport
{
}
