namespace LordeTra.Command
{
    /// <summary>
    /// One entry of the file server's picture list.
    /// </summary>
    public class ImageServerData
    {
        public int id;
        public string name;
    }
}
