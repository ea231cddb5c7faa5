namespace MELLETIX.Client
{
    public partial class _Imports
    {
    }
}
