/*
 * Shared paging constants: a default row count of 44, and comparison results using the -1/0/1
 * signs. Directions use Up as -1 and Down as 1, and an enum chooses between params and string RPC
 * arguments.
 */
namespace PagedDataHandler
{
    public static class PagedDataConstants
    {
        public const int DEFAULT_ROW_COUNT = 44;

        public enum CompareResults
        {
            LessThan = -1,
            EqualTo = 0,
            GreaterThan = 1,
        }

        public enum Direction
        {
            Up = -1,
            Unknown = 0,
            Down = 1,
        }

        public enum RPCParameterType
        {
            UseParams = 0,
            UseString = 1,
        }
    }
}
