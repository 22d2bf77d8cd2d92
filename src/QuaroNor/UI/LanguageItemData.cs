/*
 * Holds one language's code, flag, display name and culture name. Each setter returns the same
 * instance, so setters can be chained after the constructor, as in new
 * LanguageItemData(code).setFlag(f).setName(n).
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    public class LanguageItemData
    {
        public string languageCode;
        public string flag;
        public string name;
        public string cultureName;

        public LanguageItemData(string languageCode)
        {
            this.languageCode = languageCode;
        }

        public LanguageItemData setFlag(string flag)
        {
            this.flag = flag;
            return this;
        }

        public LanguageItemData setName(string name)
        {
            this.name = name;
            return this;
        }
        /// <summary>
        /// Internal, unlike the other setters, so only code in the same assembly can set the
        /// culture.
        /// </summary>
        internal LanguageItemData setCulture(string cultureName)
        {
            this.cultureName = cultureName;
            return this;
        }
    }
}
