/*
 * Pairs a phone status string with an integer id.
 */
namespace LordeTra.Command
{
    public class PhoneCommandMsg
    {
        public string status;
        public int id;
    }
}
