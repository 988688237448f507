/*
 * Two-valued outcome code: zero for success, minus one for failure.
 */
namespace iPrint.Common.Net
{
    public enum iResult
    {
        N_SUCCESS = 0,
        N_FAILURE = -1
    }
}
