namespace Shared.Data
{
    public enum SyncSource
    {
        None = 0,
        CudlOut = 1,
        CudlIn = 2,
        UserEdit = 3
    }
}
