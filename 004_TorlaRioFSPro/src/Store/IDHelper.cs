namespace TorlaRio.FSPro.Store
{
    /// <summary>
    /// Builds the keys of the icons shown for outline elements, for example "Item" for a type or
    /// "InfoType_Procedure" for a value.
    /// </summary>
    public static class IDHelper
    {
        public static string KeyOf<T>()
        {
            return typeof(T).Name;
        }

        public static string KeyOf<T>(T value)
        {
            return typeof(T).Name + "_" + value;
        }
    }
}
