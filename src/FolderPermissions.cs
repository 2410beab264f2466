namespace MeldaRix.Services
{
    /// <summary>
    /// The permission value the service returns when an item is opened.
    /// </summary>
    public class FolderPermissions
    {
        public int Value;

        public FolderPermissions(int value)
        {
            Value = value;
        }
    }
}
