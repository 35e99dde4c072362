namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    /// <summary>
    /// Stands for the user's info type where the stored record is named without it
    /// (UserInfo&lt;IUserInfo&gt;.KeyNumbers).
    /// </summary>
    public interface IUserInfo
    {
    }
}
