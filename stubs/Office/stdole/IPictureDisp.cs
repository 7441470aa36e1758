// Stand-in for stdole (OLE Automation): IPictureDisp, the picture type that ribbon image callbacks return.
using System.Runtime.InteropServices;

namespace stdole
{
    [ComImport, Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPictureDisp
    {
    }
}
