/*
 * Makes bookmark tag strings of the form prefix plus fields joined by underscores, where the first
 * field is a random id from GetUniqueId. Map tags add the info type only when it is not Undefined.
 * Table tags always add info type, table type and index as integer strings, e.g. "_fs_" + id + "_"
 * + info + "_" + table + "_0".
 */
using System;
using System.Collections.Generic;

namespace TorlaRio.FSPro.Domain
{
    public static class Tagger
    {  
        public static string GetUniqueId()
        {
            var guid = Guid.NewGuid();
            // A Guid's 16 bytes encode to 24 Base64 characters ending in "==", so stripping "=",
            // "+" and "/" leaves 22 or fewer letters and digits.
            var encoded = Convert.ToBase64String(guid.ToByteArray());
            encoded = encoded
                .Replace("=", string.Empty)
                .Replace("+", string.Empty)
                .Replace("/", string.Empty);

            // A leading digit gets an "a" in front, e.g. "3xY..." becomes "a3xY...", so the id
            // always starts with a letter.
            if (char.IsNumber(encoded[0]))
            {
                encoded = "a" + encoded;
            }

            return encoded;
        }

        public static string GetNewMapTag(string bookmarkPrefix, TorlaRio.FSPro.Enums.InfoType infoType)
        {
            List<string> fields = new List<string>();

            fields.Add(GetUniqueId());
            if (infoType != TorlaRio.FSPro.Enums.InfoType.Undefined)
                fields.Add(((int)infoType).ToString());

            return bookmarkPrefix + string.Join("_", fields.ToArray());
       }

        public static string GetNewTableTag(string bookmarkPrefix, TorlaRio.FSPro.Enums.InfoType infoType, TorlaRio.FSPro.Enums.TableType tableType, int index)
        {
            List<string> fields = new List<string>();

            fields.Add(GetUniqueId());
            fields.Add(((int)infoType).ToString());
            fields.Add(((int)tableType).ToString());
            fields.Add(index.ToString());
            
            return bookmarkPrefix + string.Join("_", fields.ToArray());
       }
    }
}
