/*
 * Holds a client's name and phone id as two plain strings.
 */
namespace LordeTra.Command
{
    public class ClientInfo
    {
        public string name;
        public string phoneid;
    }
}
