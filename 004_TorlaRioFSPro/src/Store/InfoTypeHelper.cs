/*
 * GetKey delegates to IDHelper.KeyOf for an InfoType, and IsNotDefined returns true when the value
 * is anything other than the enum's default (zero) value.
 */
using TorlaRio.Core.Helpers;

namespace TorlaRio.FSPro.Store
{
    public static class  InfoTypeHelper
    {
        public static string GetKey(Enums.InfoType i)
        {
            return IDHelper.KeyOf<Enums.InfoType>(i);
        }
        public static bool IsNotDefined(Enums.InfoType i)
        {
            return i != default(Enums.InfoType);
        }
    }
}
