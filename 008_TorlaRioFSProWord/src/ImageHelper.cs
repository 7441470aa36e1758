/*
 * Converts a named resource image or a given Image into an OLE IPictureDisp, reaching AxHost's
 * protected static converter by inheriting from AxHost.
 */
using TorlaRio.FSPro.Word.Properties;
using stdole;
using System.Drawing;
using System.Windows.Forms;

namespace TorlaRio.FSPro.Word
{
    public class ImageHelper : AxHost
    {
        public ImageHelper() : base(string.Empty) { }
        public static IPictureDisp GetImage(string imageId)
        {
            return GetIPictureDispFromPicture(Resources.GetImage(imageId)) as IPictureDisp;
        }

        public static IPictureDisp GetImage(Image image)
        {
            return GetIPictureDispFromPicture(image) as IPictureDisp;
        }
    }
}
