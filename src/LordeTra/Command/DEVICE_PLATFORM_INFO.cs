namespace LordeTra.Command
{
    public class DEVICE_PLATFORM_INFO
    {
    }
}
