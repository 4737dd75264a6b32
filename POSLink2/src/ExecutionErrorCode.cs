/*
 * Three aliases, Ok, Success and Normal, all equal to ExecutionResult.Code.Ok.
 */
namespace POSLink2
{
    internal static class ErrorCode
    {
        internal const ExecutionResult.Code Ok = ExecutionResult.Code.Ok;
        internal const ExecutionResult.Code Success = ExecutionResult.Code.Ok;
        internal const ExecutionResult.Code Normal = ExecutionResult.Code.Ok;
    }
}
