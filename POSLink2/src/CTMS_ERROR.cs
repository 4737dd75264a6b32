/*
 * Gives the success code name the value ExecutionResult.Code.Ok.
 */
namespace POSLink2
{
    internal static class CTMS_ERROR
    {
        internal const ExecutionResult.Code CTMS_EXEC_SUCCESS = ExecutionResult.Code.Ok;
    }
}
