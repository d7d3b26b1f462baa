namespace LordeTra.Command
{
    /// <summary>
    /// A pad item action; x and y are 0..10000 of the screen, y from the top.
    /// </summary>
    public class PadCommandMsg
    {
        public string action;
        public int id;
        public int src;
        public int x;
        public int y;
    }
}
