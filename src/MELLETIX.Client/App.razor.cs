namespace MELLETIX.Client
{
    public partial class App
    {
    }
}
