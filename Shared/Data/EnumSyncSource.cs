namespace Shared.Data
{
    public enum SyncSource
    {
        None = 0,
        CudlOut = 1,
        CudlIn = 2,
        UserEdit = 3,

        // What the sync (008) and the client window (009) call the same sources
        SyrivexCudlRead = CudlIn,
        SyrivexCudlPseudoDelete = CudlIn,
        Client = UserEdit,
        User = UserEdit,
        UserChanged = UserEdit,
        SalesforceMobileApp = UserEdit
    }
}
