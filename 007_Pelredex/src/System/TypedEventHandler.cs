namespace System
{
    /// <summary>
    /// An event handler whose sender is typed.
    /// </summary>
    public delegate void TypedEventHandler<TSender, TArgs>(TSender sender, TArgs args);
}
