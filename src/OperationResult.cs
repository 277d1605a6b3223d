/// <summary>Result of an operation recorded in an OperationReport.</summary>
public enum OperationResult
{
    Success,
    Info,
    Warning,
    Error,
    Failed
}
