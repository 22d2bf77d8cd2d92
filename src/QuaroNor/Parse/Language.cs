/*
 * Response wrapper listing languages. Each language has a revision number, code, display name and
 * a file entry with a name and URL.
 */
using System.Collections.Generic;

namespace QuaroNor.Parse
{
    public class LanguageResponse {
        public List<Language> result;
        public class Language
        {
            public int revision;
            public string languageCode;
            public string languageName;
            public LanguageFile file;
        }
        public class LanguageFile
        {
            public string name;
            public string url;
        }
    }
 }
