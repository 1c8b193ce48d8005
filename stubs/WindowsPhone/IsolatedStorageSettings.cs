// Stand-in of the phone platform: the application settings, kept in a file of the app's isolated
// store so that they last from one start to the next.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings settings;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (settings == null)
                {
                    var loaded = new IsolatedStorageSettings();
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(FileName))
                            using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                            {
                                string line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    var parts = line.Split('\t');
                                    loaded[parts[0]] = Convert.ChangeType(parts[2], Type.GetType(parts[1]), CultureInfo.InvariantCulture);
                                }
                            }
                    }
                    settings = loaded;
                }
                return settings;
            }
        }

        public bool Contains(string key) { return ContainsKey(key); }

        /// <summary>Writes every setting (simple values: numbers, text, flags) to the store.</summary>
        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(FileName)))
            {
                // Unlike the platform, which also keeps serializable objects, this writes each
                // value as text beside its type name, so only values Convert.ChangeType can
                // rebuild from text come back on the next start.
                foreach (var pair in this)
                    writer.WriteLine(pair.Key + "\t" + pair.Value.GetType().FullName + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
        }
    }
}
