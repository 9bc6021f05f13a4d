/*
 * Turns SaveData objects into text, optionally scrambles the text with a byte substitution key,
 * and stores it per numbered slot, either in a file in a Save folder above the data path or in
 * PlayerPrefs. Writing takes two steps: WriteToSave appends objects to a pending string, then Save
 * stores that string and clears it. Reading also takes two steps: Save and Load fill loadedData
 * with the decoded text of every slot, Load picks the current slot, and GetObject parses one
 * object block from it. Each object is a block of fields separated by character 254 and closed by
 * character 255, so block numbers follow the order in which objects were written.
 */
using Gardador.Toolkit.Utils;
using System;
using System.Reflection;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Gardador.Toolkit.Data;

namespace Gardador.Toolkit.Save
{
    public class SaveManager : Singleton<SaveManager>
    {


        /// <summary>
        /// Pretty basic scrambler encryption just to discourage save file editing. It's quite easy to decrypt 
        /// if the player actually knows what he/she is doing.
        /// </summary>
        [SerializeField, HideInInspector] byte[] scrambleKey;

        /// <summary>
        /// Selects the store for all slot reads, writes, counts and deletes: PlayerPrefs keys when
        /// true, files otherwise.
        /// </summary>
        public bool usePlayerPrefs = false;

        /// <summary>
        /// Pending text built by WriteToSave; Save writes it out and resets it to empty.
        /// </summary>
        string currentSave;
        /// <summary>
        /// Decoded text of every slot from zero up, indexed by slot number, with empty strings for
        /// missing slots.
        /// </summary>
        string[] loadedData;
        /// <summary>
        /// Slot that GetObject reads, set by Load.
        /// </summary>
        int currentSlot = 0;

        /// <summary>
        /// Applied on both write and read, so a save can only be read back with the same setting
        /// and the same key it was written with.
        /// </summary>
        public bool useEncryption = true;

        

        
        /// <summary>
        /// Builds a random permutation of 0 to 255 by drawing each byte without replacement, so
        /// each byte value appears once and the substitution can be reversed. Generating a new key
        /// makes existing encrypted saves decode to different text.
        /// </summary>
        public void GenerateKey() {
            List<byte> possibleChars = new List<byte>();
            for(int i = 0; i < 256; i++) {
                possibleChars.Add((byte)i);
            }
            scrambleKey = new byte[256];
            for(int i = 0; i < scrambleKey.Length; i++) {
                int rnd = UnityEngine.Random.Range(0, possibleChars.Count);
                scrambleKey[i] = possibleChars[rnd];
                possibleChars.RemoveAt(rnd);
            }
        }

        void Encrypt() {
            string newsave = string.Empty;
            for(int i = 0; i < currentSave.Length; i++) {
                byte @byte = (byte)currentSave[i];
                // Each character is cast to a byte and used as an index into the key; for example,
                // if scrambleKey[65] is 200, 'A' (65) becomes character 200.
                newsave += Convert.ToChar(scrambleKey[@byte]);
            }
            currentSave = newsave;
        }

        string Decrypt(string str) {
            if(!useEncryption) {
                return str;
            }
            string newstr = string.Empty;
            for(int i = 0; i < str.Length; i++) {
                byte @byte = (byte)str[i];
                // Reverses Encrypt by finding the index whose key entry equals the byte; because
                // the key is a permutation, exactly one k matches, so 200 maps back to 65 in
                // Encrypt's example.
                for(int k = 0; k < 256; k++) {
                    if(scrambleKey[k] == @byte) {
                        newstr += Convert.ToChar((byte)k);
                    }
                }
            }
            return newstr;
        }


        /// <summary>
        /// Identifier stamped into every written object, read from DataCore.
        /// </summary>
        string buildVersion => Singleton<DataCore>.Instance.buildIdentifier;

        /// <summary>
        /// The header is the build identifier serialized in the same way as an object, followed by
        /// a separator.
        /// </summary>
        void WriteHeader() {
            // write buildversion to be compared at load
            currentSave += ConvertToStr(buildVersion);
            currentSave += Convert.ToChar(254);
        }

        public void WriteToSave(SaveData o) {
            // Overwrites the object's buildIdentifier so the stored block records the current
            // build.
            o.buildIdentifier = buildVersion;
            currentSave += ConvertToStr(o);
        }

        

        /// <summary>
        /// Stores all pending objects in the slot. GetSaves runs first so that loadedData exists,
        /// and runs again after writing so the new slot can be read at once.
        /// </summary>
        public void Save(int slot = 0) {

            if(loadedData == null)
                GetSaves();

            

            // Scrambles the pending text in place before it is stored.
            if(useEncryption) { Encrypt(); }

            if(usePlayerPrefs) {
                WriteToPlayerPrefs(slot);
            } else {
                if(!Directory.Exists(Application.dataPath + "/../Save")) { Directory.CreateDirectory(Application.dataPath + "/../Save"); }
                // Slot numbers are zero-padded to four digits, so slot 7 becomes
                // savedata_0007.sav.
                SaveAsFile(Application.dataPath + "/../Save/savedata_" + slot.ToString("0000") + ".sav");
            }

            currentSave = string.Empty;
            GetSaves();

        }

        /// <summary>
        /// Only selects the slot; the data itself comes from loadedData, which is filled on first
        /// use and refreshed after each Save.
        /// </summary>
        public void Load(int slot = 0) {
            if(loadedData == null)
                GetSaves(); 

            currentSlot = slot;
        }

        /// <summary>
        /// Internal, please use the Load(int slot) method instead.
        /// </summary>
        string LoadData(int slot) {

            // Returns null when the slot has no key or file, and decoded text otherwise.
            if(usePlayerPrefs) {
                return ReadPlayerPrefs(slot);
            } else {
                return ReadFromFile(Application.dataPath + "/../Save/savedata_" + slot.ToString("0000") + ".sav");
            }
        }

        

        /// <summary>
        /// Slots are read from zero up until every stored save was met, so slot numbers may have
        /// gaps; a missing slot reads as empty. Slot names have four digits, which ends the search.
        /// </summary>
        void GetSaves() {
            List<string> saves = new List<string>();
            // found counts the slots that exist, and the loop stops once it reaches the stored
            // count, or at 10000. For example, with slots 0 and 2 saved, slots 0, 1 and 2 are read
            // and loadedData holds three entries, the middle one empty.
            for(int i = 0, found = 0, count = GetSaveCount(); found < count && i < 10000; i++) {
                string data = LoadData(i);
                if(data != null) found++;
                saves.Add(data ?? string.Empty);
            }
            loadedData = saves.ToArray();
        }

        /// <summary>
        /// For files, returns the number of all files in the Save folder; for PlayerPrefs, returns
        /// the counter kept by WriteToPlayerPrefs and DeleteSave.
        /// </summary>
        public int GetSaveCount() {
            if(usePlayerPrefs) {
                return PlayerPrefs.GetInt("SAVEDATA_SIZE", 0);
            } else {
                if(!Directory.Exists(Application.dataPath + "/../Save")) {
                    return 0;
                }

                var files = Directory.GetFiles(Application.dataPath + "/../Save");
                if(files == null)
                    return 0;
                return files.Length;
            }
        }

        void SaveAsFile(string file) {
            File.WriteAllText(file, currentSave);
        }

        void WriteToPlayerPrefs(int slot) {
            int currentSize = PlayerPrefs.GetInt("SAVEDATA_SIZE", 0);
            // The counter grows only when the slot key is new, so overwriting a slot keeps the
            // count unchanged.
            if(!PlayerPrefs.HasKey("SAVEDATA_" + slot.ToString("0000"))) {
                currentSize += 1;
            }
            PlayerPrefs.SetString("SAVEDATA_" + slot.ToString("0000"), currentSave);
            PlayerPrefs.SetInt("SAVEDATA_SIZE", currentSize);
        }

        public void DeleteAllSaves() {
            GetSaves();
            // Deletes slots 0 to loadedData.Length-1 as found by GetSaves.
            int count = loadedData.Length;
            for(int i = 0; i < count; i++) {
                DeleteSave(i);
            }
        }
        /// <summary>
        /// Deletes the slot from the store in use: the player preferences or the slot's file.
        /// </summary>
        public void DeleteSave(int slot) {
            if(usePlayerPrefs) {
                int currentSize = PlayerPrefs.GetInt("SAVEDATA_SIZE", 0);
                // The counter drops only when the key existed, so deleting an empty slot changes
                // nothing.
                if(PlayerPrefs.HasKey("SAVEDATA_" + slot.ToString("0000"))) {
                    currentSize -= 1;
                    PlayerPrefs.DeleteKey("SAVEDATA_" + slot.ToString("0000"));
                    PlayerPrefs.SetInt("SAVEDATA_SIZE", currentSize);
                }
            } else {
                // File.Delete does not treat a missing file as an error.
                File.Delete(Application.dataPath + "/../Save/savedata_" + slot.ToString("0000") + ".sav");
            }

        }

        string ReadPlayerPrefs(int slot) {
            if(!PlayerPrefs.HasKey("SAVEDATA_" + slot.ToString("0000"))) return null;
            return Decrypt(PlayerPrefs.GetString("SAVEDATA_" + slot.ToString("0000")));
        }

        string ReadFromFile(string file) {
            if(!File.Exists(file)) return null;
            return Decrypt(File.ReadAllText(file));
        }

        /// <summary>
        /// Parses the given block of the current slot into a new T, where block 0 is the first
        /// object written; Load or Save must have filled loadedData.
        /// </summary>
        public T GetObject<T>(int block) where T : SaveData, new() {
            return Parse<T>( loadedData[currentSlot], block );
        }

        

        [System.Serializable]
        public class SaveData
        {
            /// <summary>
            /// Set by WriteToSave from DataCore and read back by Parse like any other public string
            /// field.
            /// </summary>
            public string buildIdentifier;
        }


        /// <summary>
        /// Writes 'typename=' and the full type name, then a 'type;name=value' entry for each
        /// public field, each entry ended by character 254 ('þ'), and closes the block with
        /// character 255. Values are written only for float, int, bool, string and long fields;
        /// fields of other types get an empty value.
        /// </summary>
        static string ConvertToStr(object o)
        {
            string str = string.Empty;
            Type type = o.GetType();
            str += "typename=" + type.FullName + 'þ';

            FieldInfo[] objectFields = type.GetFields();
            for (int i = 0; i < objectFields.Length; i++)
            {
                Type objType = objectFields[i].FieldType;
                str += objType + ";" + objectFields[i].Name + "=";

                if (objType == typeof(float))
                {
                    // The round-trip format "R" keeps the exact float, so float.Parse restores the
                    // same value.
                    str += ((float)objectFields[i].GetValue(o)).ToString("R");
                }
                else if (objType == typeof(int))
                {
                    str += (int)objectFields[i].GetValue(o);
                }
                else if (objType == typeof(bool))
                {
                    str += (bool)objectFields[i].GetValue(o);
                }
                else if (objType == typeof(string))
                {
                    str += (string)objectFields[i].GetValue(o);
                }
                else if (objType == typeof(long))
                {
                    str += (long)objectFields[i].GetValue(o);
                }

                str += Convert.ToChar(254);
            }
            str += Convert.ToChar(255);
            return str;
        }


        static T Parse<T>(string str, int block) where T : SaveData, new()
        {
            T obj = new T();
            Type type = typeof(T);
            FieldInfo[] objectFields = type.GetFields();
            // Blocks are split on character 255; the trailing separator leaves an empty last
            // piece.
            string[] blocks = str.Split(Convert.ToChar(255));

            if (blocks[block].Length > 0)
            {
                string[] objectData = blocks[block].Split(Convert.ToChar(254));

                // Starts at 1 to skip the typename header. In each entry, the text before ';' is
                // the type name, and the text after it splits at '=' into field name and value.
                for (int i = 1; i < objectData.Length; i++)
                {
                    if (objectData[i].Length > 0)
                    {
                        string objType = objectData[i].Split(';')[0];
                        string propName = objectData[i].Split(';')[1].Split('=')[0];
                        string propValue = objectData[i].Split(';')[1].Split('=')[1];

                        for (int k = 0; k < objectFields.Length; k++)
                        {
                            // Fields missing from the block keep their defaults from new T(), and
                            // entries with no matching field are ignored.
                            if (objectFields[k].Name.Equals(propName))
                            {
                                if (objType.Equals(typeof(float).ToString()))
                                {
                                    objectFields[k].SetValue(obj, float.Parse(propValue));
                                }
                                else if (objType.Equals(typeof(int).ToString()))
                                {
                                    objectFields[k].SetValue(obj, int.Parse(propValue));
                                }
                                else if (objType.Equals(typeof(long).ToString()))
                                {
                                    objectFields[k].SetValue(obj, long.Parse(propValue));
                                }
                                else if (objType.Equals(typeof(bool).ToString()))
                                {
                                    objectFields[k].SetValue(obj, bool.Parse(propValue));
                                }
                                else if (objType.Equals(typeof(string).ToString()))
                                {
                                    objectFields[k].SetValue(obj, propValue);
                                }
                            }
                        }
                    }

                }


            }


            return obj;
        }

        /// <summary>
        /// Returns a block's typename header, the text before the first 'þ' (character 254).
        /// </summary>
        static string GetBlockType(string block) {
            string[] data = block.Split('þ');
            return data[0];
        }

        static int GetFieldCount(string block) {
            string[] data = block.Split('þ');
            return data.Length - 1;
        }
    }
}
