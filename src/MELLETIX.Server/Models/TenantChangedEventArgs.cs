/*
 * Event data carrying the previous and new tenant ids, which are read-only after construction.
 * Only the previous one may be null.
 */
namespace MELLETIX.Server.Models
{
    public class TenantChangedEventArgs : EventArgs
    {
        public TenantChangedEventArgs(int? oldTenant, int newTenant)
        {
            OldTenant = oldTenant;
            NewTenant = newTenant;
        }

        public int? OldTenant { get; private set; }
        public int NewTenant { get; private set; }
    }
}
