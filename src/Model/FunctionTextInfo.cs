/*
 * Builds a three-level text lookup from JSON: top-level key, then function item key, then text
 * key, leading to one text in the chosen language. RetreiveFunctionTexts fills the levels from an
 * object shaped like {"P1":{"F1":{"on":{"de":"Ein","en":"On"}}}}, and the GetLocalizedText methods
 * walk down the same levels. A lookup returns null when a key is empty or missing. At every level
 * a repeated key keeps its first entry. Only the bottom level throws, and only when a repeated key
 * comes with a different text.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Ixmebex.KnxPanel.Model
{
    public class FunctionTextInfo
    {
        /// <summary>
        /// Created on first access through PsoeItemDictionary and never replaced afterwards.
        /// </summary>
        private Dictionary<string, FunctionEntryDictionary> _psoeItems;

        public FunctionTextInfo()
        {
        }

        public Dictionary<string, FunctionEntryDictionary> PsoeItemDictionary
        {
            get
            {
                if (_psoeItems == null)
                {
                    _psoeItems = new Dictionary<string, FunctionEntryDictionary>();
                }

                return _psoeItems;
            }
        }

        public static string Identifier = "##01";

        /// <summary>
        /// Reads PsoeItemDictionary first, so _psoeItems is created before the direct Add. The
        /// first dictionary stored for a key is kept.
        /// </summary>
        void Append(string psoeItemText, FunctionEntryDictionary functionEntryDictionary)
        {
            if (!PsoeItemDictionary.ContainsKey(psoeItemText))
            {
                _psoeItems.Add(psoeItemText, functionEntryDictionary);
            }
        }

        /// <summary>
        /// With the sample JSON loaded for "de", ("P1","F1","on") returns "Ein". An unknown or
        /// empty key at any level returns null.
        /// </summary>
        public string GetLocalizedText(string psoeItemText, string functionItemText, string text)
        {
            if (string.IsNullOrEmpty(psoeItemText))
            {
                return null;
            }

            if (PsoeItemDictionary.TryGetValue(psoeItemText, out FunctionEntryDictionary dict))
            {
                return dict.GetLocalizedText(functionItemText, text);
            }

            return null;
        }

        /// <summary>
        /// Each call adds to the existing entries, and top-level keys already present are not
        /// overwritten. Example: with languageIdentifier "fr", the sample
        /// {"on":{"de":"Ein","en":"On"}} stores "On", because the text falls back to English.
        /// </summary>
        public void RetreiveFunctionTexts(string json, string languageIdentifier)
        {
            JObject jobject = JObject.Parse(json);

            if (string.IsNullOrEmpty(languageIdentifier))
            {
                languageIdentifier = "en";
            }

            // loop over psoeitems
            foreach (var functionItemValues in jobject.PropertyValues())
            {
                // For a top-level property value, the JSON path is the property name, which
                // becomes the top-level key.
                string psoeItemText = functionItemValues.Path;
                FunctionEntryDictionary functionItemEntryDictionary = new FunctionEntryDictionary();
                FunctionItem2LocalizedTextDictionary functionItemRaw2Text = new FunctionItem2LocalizedTextDictionary();

                try
                {
                    if (functionItemValues is JObject functionItemValuesObject)
                    {
                        //loop over function texts
                        foreach (var text in functionItemValuesObject.PropertyValues())
                        {
                            string[] parts = text.Path.Split('.');
                            string functionItemText = parts[parts.Length - 1];
                            functionItemRaw2Text = new FunctionItem2LocalizedTextDictionary();

                            // loop over assigned texts for each language
                            foreach (var val in (text as JObject).PropertyValues())
                            {
                                parts = val.Path.Split('.');
                                string language = parts[parts.Length - 1];
                                // A missing language key casts to null, which triggers the
                                // fallback to "en". If both are missing or empty, the key is left
                                // out.
                                string localizedText = (string)val[languageIdentifier];

                                if (string.IsNullOrEmpty(localizedText))
                                {
                                    localizedText = (string)val["en"];
                                }

                                if (!string.IsNullOrEmpty(localizedText))
                                {
                                    // Throws when the same key arrives again with a different
                                    // text. The catch below then drops the whole top-level entry,
                                    // including any function items already gathered for it.
                                    functionItemRaw2Text.Append(language, localizedText);
                                }
                            }

                            functionItemEntryDictionary.Append(functionItemText, functionItemRaw2Text);
                        }

                        Append(psoeItemText, functionItemEntryDictionary);
                    }
                }
                catch (Exception)
                {
                    // entries that cannot be read are skipped
                }
            }
        }
    }

    /// <summary>
    /// Middle level: maps function item keys to their text dictionaries, and the first dictionary
    /// stored for a key wins.
    /// </summary>
    public class FunctionEntryDictionary
    {
        private Dictionary<string, FunctionItem2LocalizedTextDictionary> _functionItemEntries;

        public FunctionEntryDictionary()
        {
            _functionItemEntries = new Dictionary<string, FunctionItem2LocalizedTextDictionary>();
        }

        public void Append(string functionItemText, FunctionItem2LocalizedTextDictionary dictionary)
        {
            if (!_functionItemEntries.ContainsKey(functionItemText))
            {
                _functionItemEntries.Add(functionItemText, dictionary);
            }
        }

        public string GetLocalizedText(string functionItemText, string text)
        {
            if (string.IsNullOrEmpty(functionItemText))
            {
                return null;
            }

            if (_functionItemEntries.TryGetValue(functionItemText, out FunctionItem2LocalizedTextDictionary dict))
            {
                return dict.GetLocalizedText(text);
            }

            return null;
        }
    }

    /// <summary>
    /// Bottom level: maps a text key to one localized string.
    /// </summary>
    public class FunctionItem2LocalizedTextDictionary
    {
        private readonly Dictionary<string, string> _function2LocalizedTexts;
        public FunctionItem2LocalizedTextDictionary()
        {
            _function2LocalizedTexts = new Dictionary<string, string>();
        }

        public string GetLocalizedText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            if (_function2LocalizedTexts.TryGetValue(text, out string localized))
            {
                return localized;
            }

            return null;
        }

        /// <summary>
        /// Repeating a key with an equal text is ignored. Repeating it with a different text
        /// throws, and the message names both texts.
        /// </summary>
        public void Append(string functionItemText, string localizedText)
        {
            if (!_function2LocalizedTexts.ContainsKey(functionItemText))
            {
                _function2LocalizedTexts.Add(functionItemText, localizedText);
            }
            else
            {
                if (_function2LocalizedTexts.TryGetValue(functionItemText, out string value))
                {
                    if (!value.Equals(localizedText))
                    {
                        throw new Exception(string.Format("ambigious text for {0}: {1}/{2}", functionItemText, localizedText, value));
                    }
                }
            }
        }
    }
}
