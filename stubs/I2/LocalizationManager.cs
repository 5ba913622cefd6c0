// Stand-in for I2 Localization's runtime (I2.Loc): LocalizationManager over a plain CSV language source, and LocalizedString.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace I2.Loc
{
    /// <summary>
    /// The language source is the CSV file that ships with the game's code (src/I2/Loc/Languages.csv,
    /// copied beside the program): a header "Key,English,&lt;other languages&gt;" and one line a term.
    /// It is read on first use from AppContext.BaseDirectory, or from LoadSource.
    /// A term that is missing translates to null, as in I2.
    /// </summary>
    public static class LocalizationManager
    {
        private static List<string> languages;
        private static Dictionary<string, string[]> terms;
        private static string currentLanguage;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            // Engine.Reset forgets the source and the language, so the next use reloads the shipped file.
            UnityEngine.Engine.resetHooks.Add(() =>
            {
                languages = null;
                terms = null;
                currentLanguage = null;
            });
        }

        public static string CurrentLanguage
        {
            get
            {
                EnsureSource();
                return currentLanguage;
            }
            set
            {
                EnsureSource();
                string found = FindLanguage(value, true);
                if (found != null)
                    currentLanguage = found;
            }
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            EnsureSource();
            return FindLanguage(Language, AllowDiscartingRegion) != null;
        }

        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, UnityEngine.GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            EnsureSource();
            string[] row;
            if (string.IsNullOrEmpty(Term) || !terms.TryGetValue(Term, out row))
                return null;

            string language = overrideLanguage != null ? FindLanguage(overrideLanguage, true) : currentLanguage;
            int index = language != null ? languages.IndexOf(language) : -1;
            if (index < 0)
                index = 0;
            string text = index < row.Length ? row[index] : null;
            // An empty cell falls back to the first language.
            if (string.IsNullOrEmpty(text) && row.Length > 0)
                text = row[0];
            return text;
        }

        /// <summary>
        /// Stand-in only: reads the language source from a CSV file, replacing the loaded one. The
        /// current language is kept when the new source has it, otherwise the first language is used.
        /// </summary>
        public static void LoadSource(string path)
        {
            List<List<string>> rows = ParseCsv(File.ReadAllText(path, Encoding.UTF8));
            if (rows.Count == 0 || rows[0].Count < 2)
                throw new InvalidDataException("Language source has no languages: " + path);

            List<string> header = rows[0];
            List<string> newLanguages = header.GetRange(1, header.Count - 1);
            Dictionary<string, string[]> newTerms = new Dictionary<string, string[]>();
            for (int i = 1; i < rows.Count; i++)
            {
                List<string> row = rows[i];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
                    continue;
                string[] texts = new string[newLanguages.Count];
                for (int j = 0; j < texts.Length; j++)
                    texts[j] = j + 1 < row.Count ? row[j + 1] : "";
                newTerms[row[0]] = texts;
            }

            languages = newLanguages;
            terms = newTerms;
            if (currentLanguage == null || !languages.Contains(currentLanguage))
                currentLanguage = languages[0];
        }

        private static void EnsureSource()
        {
            if (terms != null)
                return;

            string[] candidates =
            {
                Path.Combine(AppContext.BaseDirectory, "I2", "Loc", "Languages.csv"),
                Path.Combine(AppContext.BaseDirectory, "Languages.csv")
            };
            foreach (string candidate in candidates)
            {
                if (File.Exists(candidate))
                {
                    LoadSource(candidate);
                    return;
                }
            }
            throw new FileNotFoundException("I2 language source Languages.csv not found under " + AppContext.BaseDirectory);
        }

        /// <summary>
        /// Exact name first; with AllowDiscartingRegion, "English (Canada)" also matches "English".
        /// </summary>
        private static string FindLanguage(string language, bool allowDiscardingRegion)
        {
            if (string.IsNullOrEmpty(language))
                return null;
            if (languages.Contains(language))
                return language;
            if (allowDiscardingRegion)
            {
                string bare = StripRegion(language);
                foreach (string candidate in languages)
                {
                    if (StripRegion(candidate) == bare)
                        return candidate;
                }
            }
            return null;
        }

        private static string StripRegion(string language)
        {
            int index = language.IndexOfAny(new[] { '(', '[' });
            return (index > 0 ? language.Substring(0, index) : language).Trim();
        }

        /// <summary>
        /// RFC 4180 style: comma separated, double quotes around fields that hold commas, quotes
        /// (doubled) or line breaks.
        /// </summary>
        private static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            bool any = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                    any = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    any = true;
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    if (any || field.Length > 0)
                    {
                        row.Add(field.ToString());
                        rows.Add(row);
                    }
                    row = new List<string>();
                    field.Clear();
                    any = false;
                }
                else if (c != '\uFEFF')
                {
                    field.Append(c);
                    any = true;
                }
            }
            if (any || field.Length > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }

    /// <summary>
    /// A term set in the inspector; converts to its translation in the current language.
    /// </summary>
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;
        public bool mRTL_IgnoreArabicFix;
        public int mRTL_MaxLineLength;
        public bool mRTL_ConvertNumbers;

        public static implicit operator string(LocalizedString s)
        {
            return s.ToString();
        }

        public static implicit operator LocalizedString(string term)
        {
            LocalizedString s = new LocalizedString();
            s.mTerm = term;
            return s;
        }

        public override string ToString()
        {
            return LocalizationManager.GetTranslation(mTerm, !mRTL_IgnoreArabicFix, mRTL_MaxLineLength, !mRTL_ConvertNumbers);
        }
    }
}
