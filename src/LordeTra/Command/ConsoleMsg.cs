/*
 * Carries a console command string together with an id string.
 */
namespace LordeTra.Command
{
    public class ConsoleMsg
    {
        public string command;
        public string id;
    }
}
