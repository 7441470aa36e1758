// Stand-in for SHDocVw (Internet Explorer automation): 007 only declares a field of this type.
namespace SHDocVw
{
    public class InternetExplorer
    {
    }
}
