namespace NORVOTRO.Model
{
    /// <summary>
    /// What a recorded server action did, so that it can be rolled back.
    /// </summary>
    public enum RPCAction
    {
        Add,
        Update,
        Delete,
        Inactivate,
        LogicalDelete,
        Replace,
    }
}
