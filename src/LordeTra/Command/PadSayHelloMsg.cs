namespace LordeTra.Command
{
    /// <summary>
    /// A brainstorm message from a pad.
    /// </summary>
    public struct PadSayHelloMsg
    {
        public string action;
        public int id;
        public string text;
        public string user;
        public string time;
    }
}
