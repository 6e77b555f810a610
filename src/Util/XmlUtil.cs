/*
 * Static helpers that read typed values from child elements of an XElement, so callers never
 * receive null. Missing elements map to fallbacks: "" for strings, -1 for int and long, false for
 * bool. Text that is present but malformed still throws from Convert in the numeric and boolean
 * readers.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Lantavik.Util {
    public class XmlUtil {
        /// <summary>
        /// Only direct children are checked. When maxLength is positive and exceeded, the result
        /// has maxLength-1 characters plus "..."; for example, maxLength 10 on a 15-character value
        /// gives 12 characters.
        /// </summary>
        public static string GetString(XElement e, string name, int maxLength = 0) {
            XElement descendant = e.Element(name);
            if (descendant == null || descendant.Value == null) {
                return "";
            }
            string value = descendant.Value;
            if (maxLength > 0 && value.Length > maxLength) {
                value = value.Substring(0, maxLength-1) + "...";
            }
            return value;
        }
        public static string SearchString(XElement e, string name, int maxLength = 0) {
            try {
                // Single throws when there are zero or several matches; the catch turns both cases
                // into "".
                XElement descendant = e.Descendants(name).Single();
                if (descendant == null || descendant.Value == null) {
                    return "";
                }
                string value = descendant.Value;
                if (maxLength > 0 && value.Length > maxLength) {
                    value = value.Substring(0, maxLength-1) + "...";
                }
                return value;
            } catch {
                return "";
            }
        }
        public static int GetInt(XElement e, string name) {
            string str = GetString(e, name);
            if (str.Length == 0) {
                // The -1 fallback lets callers treat a missing element as "no value", as DealItem
                // does for distance and end time.
                return -1;
            }
            return Convert.ToInt32(str);
        }
        public static long GetLong(XElement e, string name) {
            string str = GetString(e, name);
            if (str.Length == 0) {
                return -1L;
            }
            return Convert.ToInt64(str);
        }
        public static bool GetBoolean(XElement e, string name) {
            string str = GetString(e, name);
            if (str.Length == 0) {
                return false;
            }
            // Convert.ToBoolean accepts "true" or "false" in any letter case and throws on any
            // other text.
            return Convert.ToBoolean(str);
        }
    }
}
