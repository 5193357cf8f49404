/*
 * Keeps string settings in an in-memory Hashtable and persists them to a text file with one key, a
 * tab and the value on each line. Callers fill the table with Set or SetListBoxItems and read it
 * back with Get or GetArray, which splits on commas. Save rewrites the whole file from the table.
 * Load reads lines back and merges them into whatever is already held, so it normally runs before
 * any Get.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace Evviza.Util
{
    /// <summary>
    /// Persisting simple setting with plain textfile base.
    /// Setting is hashtable based.
    /// Write &lt;key&gt; &lt;tab&gt; &lt;data&gt; format.
    /// Last access will be saved.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Maps each key to one value string; a later Set or Load for the same key replaces the
        /// earlier value.
        /// </summary>
        private Hashtable settingHolder;
        private string settingFile = "";

        public Setting(string settingFile)
        {
            this.settingFile = settingFile;
            settingHolder = new Hashtable();
        }

        public void Set(string key, string data)
        {
            if (!settingHolder.Contains(key))
                settingHolder.Add(key, data);
            else
                settingHolder[key] = data;
        }

        public void SetListBoxItems(string key, ListBox.ObjectCollection items)
        {
            string[] itemArray = CreateArrayFromListBox(items);
            // Items "a" and "b" become "a,b"; an empty list becomes an empty string, which
            // GetArray later returns as a single empty element.
            string itemString = CreateStringFromArray(itemArray, ",");
            Set(key, itemString);
        }

        public bool Get(string key, ref string data)
        {
            if (!settingHolder.Contains(key))
                return false;
            else
            {
                // When the key is missing, data keeps the caller's value and false is returned.
                data = (string)settingHolder[key];
                return true;
            }                
        }

        public ICollection GetAllKeys()
        {
            // Hashtable.Keys is a live view of the table, not a copy, so later Set or Load calls
            // show up in it.
            return settingHolder.Keys;
        }

        public ICollection GetAllValues()
        {
            return settingHolder.Values;
        }

        public bool GetArray(string key, ref string[] array)
        {
            if (!settingHolder.Contains(key))
                return false;
            else
            {
                string line = (string)settingHolder[key];
                // A value stored as null yields a null array while still returning true.
                array = CreateArrayFromString(line, ",");
                return true;
            }
        }

        public bool Save()
        {
            StreamWriter sw = null;
            bool success = false;

            try
            {
                // Opening the writer replaces any existing file, so keys that are only on disk and
                // not in the table are lost.
                sw = new StreamWriter(settingFile);

                foreach (string key in settingHolder.Keys)
                    sw.WriteLine("{0}\t{1}", key, settingHolder[key]);

                success = true;
            }
            catch (Exception)
            {
                // Any failure to open or write reports false instead of throwing, and the finally
                // block still closes the writer.
                success = false;
            }
            finally
            {
                if (sw != null) sw.Close();
            }

            return success;
        }

        public bool Load()
        {
            StreamReader sr = null;
            bool success = false;

            try
            {
                // A missing file reports false and leaves the table unchanged.
                if (!File.Exists(settingFile))
                    return false;

                sr = new StreamReader(settingFile);

                string text = null;

                while ((text = sr.ReadLine()) != null)
                {
                    string[] pair = text.Split("\t".ToCharArray());
                    // Lines that do not split into exactly two fields, such as blank lines or
                    // values containing a tab, are skipped.
                    if (pair.Length != 2)
                        continue;

                    // Keys that are absent from the file stay in the table with their current
                    // values.
                    if (!settingHolder.Contains(pair[0]))
                        settingHolder.Add(pair[0], pair[1]);
                    else
                        settingHolder[pair[0]] = pair[1];
                }

                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                if (sr != null) sr.Close();
            }

            return success;
        }

        private string[] CreateArrayFromString(string line, string delimiter)
        {
            string[] array = null;
            
            if (line != null)
                array = line.Split(delimiter.ToCharArray());

            return array;
        }

        private string CreateStringFromArray(string[] array, string delimiter)
        {
            string line = "";

            if (array != null && array.Length > 0)
            {
                foreach (string item in array)
                    line += item + delimiter;

                // Strips the delimiter left after the last item: {"a","b"} builds "a,b," and
                // becomes "a,b".
                line = line.Remove(line.Length - delimiter.Length, delimiter.Length);
            }

            return line;
        }

        private string[] CreateArrayFromListBox(ListBox.ObjectCollection collection)
        {
            string[] array = new string[collection.Count];
            for (int i = 0; i < array.Length; i++)
                array[i] = collection[i].ToString();

            return array;
        }

    }
}
