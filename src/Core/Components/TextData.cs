/*
 * Parses text as either a localization table or plain text. AssignValue writes the text to a temp
 * file and reads it as CSV. If the first row names a "key" column and at least one other column
 * that matches a SystemLanguage name, ignoring case, each following row is stored under its key
 * cell. Each stored list holds one cell per recognized column, in header order, key column
 * included. Otherwise the whole text is stored as one entry under "key". GetText picks a column
 * from the system language and falls back to English, then to the key column, then to "NO TEXT
 * FOUND".
 */
using CsvHelper;
using CsvHelper.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    public class TextData
    {
        [JsonProperty("AssetGuid")] private string m_AssetGuid;
        
        [JsonIgnore] private Dictionary<string, List<string>> m_TextLibrary = new Dictionary<string, List<string>>();
        [JsonIgnore] public Dictionary<string, List<string>> TextLibrary { get { return m_TextLibrary; } }
        [JsonIgnore] private List<Language> m_Languages = new List<Language>();
        [JsonIgnore] private bool m_EntriesCounted = false;
        /// <summary>
        /// Counts the columns added for the first data row only, so it equals the number of
        /// recognized columns. It stays 0 for plain text, which is how GetText tells the two forms
        /// apart.
        /// </summary>
        [JsonIgnore] public int EntriesCount { get; private set; }

        public TextData()
        {
            
        }
        
        public string GetText(string key)
        {
            if (EntriesCount == 0)
            {
                // For plain text the argument is ignored and the stored whole text is returned.
                return m_TextLibrary["key"][0];
            }
            
            // This is a position in m_Languages, and it lines up with each row's list because
            // GetEntries adds cells in m_Languages order.
            int index = GetLanguageIndex();
            string text = m_TextLibrary[key][index];

            if (string.IsNullOrEmpty(text))
            {
                // Example: with header "Key,English,German" and row "greet,Hello,," on a German
                // system, the empty German cell falls back to "Hello".
                text = m_TextLibrary[key][Math.Max(m_Languages.FindIndex(language => language.Key == "english"), 0)];
            }

            if (string.IsNullOrEmpty(text))  
            {
                // When English is empty too, the key column gives the key itself, here "greet".
                text = m_TextLibrary[key][m_Languages.FindIndex(language => language.Key == "key")];
            }

            if (string.IsNullOrEmpty(text))
            {
                text = "NO TEXT FOUND";
            }
            
            return text;
        }

        public void AssignValue(string value)
        {
            // Resets all state, so each call replaces the previous content rather than merging
            // with it.
            m_Languages.Clear();
            m_TextLibrary.Clear();
            m_EntriesCounted = false;
            EntriesCount = 0;
            
            CsvConfiguration csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                MissingFieldFound = null
            };

            bool shouldGetHeaders = true;
            bool headersGot = false;
            string tempPath = Path.GetTempPath() + "tmptextfile.txt";
            File.WriteAllText(tempPath, value);
            
            try
            {
                using (StreamReader reader = new StreamReader(tempPath))
                {
                    using (CsvReader csv = new CsvReader(reader, csvConfiguration))
                    {
                        int keyColumnIndex = 0;
                    
                        while (csv.Read())
                        {
                            if (shouldGetHeaders)
                            {
                                if (headersGot)
                                {
                                    GetEntries(csv, keyColumnIndex);       
                                }
                                else
                                {
                                    GetHeaders(csv, out shouldGetHeaders);
                                    headersGot = true;
                                    // Cells in the key column become dictionary keys; 0 is used if
                                    // no key column is found.
                                    keyColumnIndex = m_Languages.Find(language => language.Key == "key")?.Index ?? 0;
                                }
                            }

                            // Treat document as a textfile without language rows
                            if (!shouldGetHeaders)
                            {
                                // Reached right after the header check fails, so the library holds
                                // only this one entry.
                                m_TextLibrary.Add("key", new List<string>());
                                m_TextLibrary["key"].Add(value);
                                break;
                            }
                        }
                        csv.Dispose();
                    }
                    reader.Dispose();
                    reader.Close();
                }
            }
            finally
            {
                // The temp file is deleted even when parsing throws.
                File.Delete(tempPath);
            }
        }

        /// <summary>
        /// Probes columns 0 to n-1, where n is the number of SystemLanguage names plus one. Each
        /// non-empty header that matches a name, ignoring case, is recorded with its column index.
        /// The table counts as a chart only with a "key" column plus at least one more recognized
        /// column.
        /// </summary>
        private void GetHeaders(CsvReader csv, out bool isChart)
        {
            bool keyFound = false;
            List<string> possibleLanguages = new List<string>() { "key" };
            possibleLanguages.AddRange(Enum.GetNames(typeof(SystemLanguage)).ToList());
            
            // Find all languages present
            for (int i = 0; i < possibleLanguages.Count; i++)
            {
                string text = csv.GetField(i)?.ToLower();

                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }

                for (int j = 0; j < possibleLanguages.Count; j++)
                {
                    if (text == possibleLanguages[j].ToLower())
                    {
                        Language language = new Language
                        {
                            Index = i,
                            Key = text
                        };
                        
                        m_Languages.Add(language);
                        break;
                    }
                }
            }

            foreach (var language in m_Languages)
            {
                if (language.Key == "key")
                {
                    keyFound = true;
                    break;
                }
            }
            
            if (m_Languages.Count <= 1 || !keyFound)
            {
                // This text data is not a chart
                m_TextLibrary.Clear();
                isChart = false;
                return;
            }
            
            isChart = true;
        }

        private void GetEntries(CsvReader csv, int keyIndex)
        {
            string key = csv.GetField<string>(keyIndex);
            // A repeated key replaces the earlier row's list, so the last row wins.
            m_TextLibrary[key] = new List<string>();

            foreach (Language language in m_Languages)
            {
                string text = csv.GetField<string>(language.Index);

                if (string.IsNullOrEmpty(text))
                {
                    // Missing cells are stored as "", so every list has one element per language
                    // and GetText's fallbacks can step past them.
                    text = "";
                }
                
                m_TextLibrary[key].Add(text);
                
                if (!m_EntriesCounted) EntriesCount++;
            }
            m_EntriesCounted = true;
        }

        private int GetLanguageIndex()
        {
            SystemLanguage systemLanguage = Application.systemLanguage;
            
            foreach (var language in m_Languages)
            {
                // Matches the lowercased enum name, such as "german", against the lowercased
                // headers.
                if (language.Key == systemLanguage.ToString().ToLower())
                {
                    return m_Languages.IndexOf(language);
                }
            }
            
            // System language was not found. Use default language instead: English, else the first known column
            return Math.Max(m_Languages.FindIndex(language => language.Key == "english"), 0);
        }

        private class Language
        {
            /// <summary>
            /// Lowercased header text; Index is that header's CSV column.
            /// </summary>
            public string Key;
            public int Index;
        }
    }
}
