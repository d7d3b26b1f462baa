using LitJson;

namespace LordeTra.Command
{
    /// <summary>
    /// One command from a phone (msgType 1) or a pad (msgType 2), as the adapter frames it.
    /// </summary>
    public class Command
    {
        public int msgType;
        public int msgId;
        public JsonData msg;
    }
}
