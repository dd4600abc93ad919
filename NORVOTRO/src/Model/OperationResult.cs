namespace NORVOTRO.Model
{
    /// <summary>
    /// The outcome of a server call: a code (often the IEN of the record written), a message, and
    /// whether it succeeded. Without an explicit status a negative code counts as a failure.
    /// </summary>
    public class OperationResult
    {
        public OperationResult(int code, string msg) : this(code, msg, code >= 0) { }

        public OperationResult(int code, string msg, bool ok)
        {
            Code = code;
            Message = msg;
            StatusOk = ok;
        }

        public int Code { get; private set; }
        public string Message { get; private set; }
        public bool? StatusOk { get; private set; }
    }
}
