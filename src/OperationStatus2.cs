/// <summary>Result of an operation recorded in an OperationReport.</summary>
public enum OperationStatus2
{
    Success,
    Info,
    Warning,
    Error,
    Failed
}
