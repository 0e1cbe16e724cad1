/*
 * Loads a caret-separated string table. Its first line names the languages after a key column, and
 * each later line holds a key followed by one translation per language. Literal "\n" sequences and
 * '#' become newlines, and an empty cell takes the first language's text. The language at index
 * Globals.P.Language is selected if it exists, otherwise the first one. GetString returns the key
 * itself when the current language has no entry for it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Eufloria
{
    /// <summary>
    /// Access Language in Globals.P to retrieve the current index.
    /// </summary>
    class Localisation
    {
        /// <summary>
        /// Languages in column order; an index here matches SetLanguage and Globals.P.Language.
        /// </summary>
        List<string> mLanguages = new List<string>();
        
        Dictionary<string, Dictionary<string,string>> mStringData = new Dictionary<string,Dictionary<string,string>>();

        public int NumLanguages
        {
            get { return mLanguages.Count; }
        }

        public string LanguageName(int index)
        {
            return mLanguages[index];
        }

        string mCurrentLanguage;

        public void SetLanguage(int index)
        {
            // An index outside 0..NumLanguages-1 makes the List indexer throw
            // ArgumentOutOfRangeException.
            mCurrentLanguage = mLanguages[index];
        }

        public Localisation(string filename)
        {
            // If the file is missing, no languages or strings are loaded.
            if (File.Exists(filename))
            {
                string[] lines = File.ReadAllLines(filename,UTF8Encoding.UTF8);
                string[] langs = lines[0].Split('^');
                // Example: the header "Key^English^French" splits into 3 parts, giving 2
                // languages.
                int numLangs = langs.Length-1;
                // These are the two characters backslash and 'n' as written in the file, not a
                // newline.
                string breakString = "\\n";
                
                for (int i = 0; i < numLangs; i++)
                {
                    //i+1 to ignore the first column
                    string languageName = langs[i+1];
                    mLanguages.Add(languageName);
                    //if this language is the one from options, select it
                    if (i == Globals.P.Language)
                        mCurrentLanguage = languageName;

                    Dictionary<string, string> newLangDict = new Dictionary<string, string>();
                    mStringData[languageName] = newLangDict;
                }
                if (mCurrentLanguage == null)
                {
                    mCurrentLanguage = mLanguages[0];
                }

                for (int i = 1; i < lines.Length; i++)
                {
                    string[] words = lines[i].Split('^');
                    string key = words[0];
                    // Lines with an empty first column, such as blank lines, are skipped.
                    if (key != "")
                    {
                        for (int j = 0; j < numLangs; j++)
                        {
                            // Every row with a key needs at least numLangs + 1 columns; a shorter
                            // row throws IndexOutOfRangeException here.
                            string translation = words[j + 1].Replace(breakString, "\n");
                            translation = translation.Replace('#', '\n');

                            //check if empty, and take over the english one instead
                            if (translation == "")
                            {
                                // words[1] is the first language column, which is used as the
                                // fallback.
                                translation = words[1];
                                translation = translation.Replace(breakString, "\n");
                                translation = translation.Replace('#', '\n');
                            }
                            // If a key appears twice, the later row overwrites the earlier one.
                            mStringData[langs[j + 1]][key] = translation;
                        }
                    }
                }
            }
        }
        

        public string GetString(string key)
        {
            string translation;
            //try to get a translated string, if unavailable use the key
            if (mStringData[mCurrentLanguage].TryGetValue(key, out translation))
            {
                return translation;
            }
            return key;
        }
    }
}
