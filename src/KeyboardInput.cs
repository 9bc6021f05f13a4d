using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

[ExecuteInEditMode]
public class KeyboardInput : MonoBehaviour
{
    /*Keyboard Input Script allows you to customize multiple keyboard binding profiles and allows players to make their own adjustements*/
    
    //Instance
    static KeyboardInput instance;
    
    //The callback type the user will be given (See "ConfKeysAsync" below)
    public enum ConfigEventType
    {
        ConfigStart,
        KeyQueryBegin,
        KeySet,
        KeyAlreadyBound,
        ConfigCanceled,
        ConfigFinished
    }

    //KeyMaps hold KeyMapItems, which hold the actual desired action and the key binded to it
    [System.Serializable]
    public class KeyMapItem
    {
        public string actionName;
        public KeyCode key;
    }
    [System.Serializable]
    public class KeyMap
    {
        public string name = "Player";
        public List<KeyMapItem> items;
    }

    //Lists of your actions, ex. actions = {"Forward", "Backward", "Strafe Left", "Strafe Right"} and keymaps
    public List<string> actions;
    public List<KeyMap> keymaps;

    //Read/Write names
    public string configName = "gardador.keyboard.keyboardtest";

    //Flags
    bool confInProgress;

    void Awake()
    {
        // The first KeyboardInput wins; any later one destroys its whole GameObject, not just this
        // component.
        if (instance) //If an instance exists, destroy extra caches, we don't need another
        {
            Destroy(this.gameObject);

            return;
        }

        //Otherwise, assign the instance
        instance = this;

        //Load the configuration
        LoadConfiguration();
    }

    //Right now this is used mainly for the overriden inspector, so when a new action is added, the inspector will dynamically update the keymap entries to match as needed
    public void UpdateKeymapData()
    {
        // Each keymap is rebuilt to match the actions list in order, keeping keys for action names
        // that still exist; new actions start at KeyCode.None and removed actions are dropped.
        for (int i = 0; i < keymaps.Count; i++)
        {
            KeyMap newKeymap = new KeyMap();
            newKeymap.name = keymaps[i].name;
            newKeymap.items = new List<KeyMapItem>();

            for (int j = 0; j < actions.Count; j++)
            {
                KeyMapItem newKeymapItem = new KeyMapItem();
                newKeymapItem.actionName = actions[j];

                for (int k =0; k < keymaps[i].items.Count; k++)
                {
                    if (keymaps[i].items[k].actionName.Equals(newKeymapItem.actionName))
                    {
                        newKeymapItem.key = keymaps[i].items[k].key;
                        break;
                    }
                }

                newKeymap.items.Add(newKeymapItem);
            }

            keymaps[i] = newKeymap;
        }
    }

    /// <summary>
    /// Runs one keymap through every action in order, waiting for a fresh key each; ConfigStart and
    /// ConfigFinished pass -1 as the item index, the other events pass the item being set.
    /// </summary>
    IEnumerator ConfKeysAsync(int index, System.Action<ConfigEventType, int, int, KeyMap> func)
    {
        if (confInProgress) //Only allow one keymap to be changed at a time
            yield break;

        confInProgress = true; //Set the flag

        // Key codes are polled as 0..count-1, which reaches only the lower part of the KeyCode
        // range because enum values are not contiguous; keys with higher codes are never detected
        // here.
        int keyCount = System.Enum.GetNames(typeof(KeyCode)).Length; //How many keys?

        // Snapshot taken before any change so that Escape can restore the whole keymap, not just
        // the items already reassigned.
        KeyCode[] oldValues = new KeyCode[keymaps[index].items.Count]; //Keep the old keys so they can be restored
        for (int i = 0; i < oldValues.Length; i++)
            oldValues[i] = keymaps[index].items[i].key;

        if (func != null)
        {
            func(ConfigEventType.ConfigStart, index, -1, keymaps[index]);
        }

        //Wait
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < keymaps[index].items.Count; i++) //Start configuring all the items at the keymap index
        {
            bool keyPressed = false;

            if (func != null) //Let the implementation know a key should be pressed now
            {
                func(ConfigEventType.KeyQueryBegin, index, i, keymaps[index]);
            }

            while (!keyPressed)
            {
                for (int k = 0; k < keyCount; k++) //Loop through all the keys and check if any are pressed
                {
                    // Escape is checked before the duplicate test, so it always cancels and can
                    // never be bound to an action.
                    if (Input.GetKeyDown((KeyCode)k))
                    {
                        if (k == (int)KeyCode.Escape) //Cancel
                        {
                            confInProgress = false;

                            for (int j = 0; j < oldValues.Length; j++) //Revert keys
                            {
                                keymaps[index].items[j].key = oldValues[j];
                            }

                            if (func != null) //Let implementor know there are no more changes
                            {
                                func(ConfigEventType.ConfigCanceled, index, i, keymaps[index]);
                            }

                            yield break;
                        }

                        KeyCode key = (KeyCode)k;

                        bool keyIsBound = false; //The key can't already be in another keymap

                        // Only other keymaps are searched; a key may repeat within the same
                        // keymap, for instance two actions of one player sharing a key.
                        for (int j = 0; j < keymaps.Count; j++)
                        {
                            if (j != index)
                            {
                                for (int l = 0; l < keymaps[j].items.Count; l++)
                                {
                                    if (keymaps[j].items[l].key == key)
                                    {
                                        keyIsBound = true;
                                        break;
                                    }
                                }
                            }

                            if (keyIsBound) //We can stop searching the rest of the keymaps, it's bound already
                                break;
                        }

                        if (keyIsBound) //Key is bound to something already, have them try again
                        {
                            if (func != null) //In the phase between keys, let the implementor know they entered an invalid key
                            {
                                func(ConfigEventType.KeyAlreadyBound, index, i, keymaps[index]);
                            }

                            // The coroutine pauses here without polling, so keys pressed during
                            // this second are ignored before KeyQueryBegin is sent again.
                            yield return new WaitForSeconds(1f); //Wait a beat

                            if (func != null)
                            {
                                func(ConfigEventType.KeyQueryBegin, index, i, keymaps[index]);
                            }
                        }
                        else
                        {
                            keymaps[index].items[i].key = key; //Otherwise, bind it to the current item in the loop

                            keyPressed = true; //Set keyPressed true: we can move to the next one!

                            if (func != null) //Call the implementation saying we found some good key!
                            {
                                func(ConfigEventType.KeySet, index, i, keymaps[index]);
                            }
                            // Leaves the key scan so one press binds only one item; the following
                            // yield stops the same GetKeyDown from being read again for the next
                            // item.
                            break; //Exit the loop
                        }
                    }
                }

                yield return null; //Next frame
            } //Once a key is pressed, we restart (presumably) on the next from the last for loop (if there were more keyActions in the current keymap)

            yield return null; //Silly, but return a frame
        } //All productions in a keymap are complete

        // Saving happens only when every item was set; a cancel returns earlier and leaves the
        // stored preferences unchanged.
        confInProgress = false; //Configuration complete. Save the results and call one last implementor callback
        SaveConfiguration();

        if (func != null)
        {
            func(ConfigEventType.ConfigFinished, index, -1, keymaps[index]);
        }
    }

    //Self explanatory
    public static void SaveConfiguration()
    {
        // Each keymap is stored under configName plus "." plus its index, as integer key codes
        // each followed by "|"; for example KeyCode.A (97) and KeyCode.D (100) give "97|100|".
        for (int i = 0; i < instance.keymaps.Count; i++)
        {
            string asString = string.Empty;

            for (int j = 0; j < instance.keymaps[i].items.Count; j++)
            {
                asString += ((int)instance.keymaps[i].items[j].key).ToString(CultureInfo.InvariantCulture) + "|";
            }

            PlayerPrefs.SetString(instance.configName + "." + i, asString);
        }
    }
    public static void LoadConfiguration()
    {
        // Keys are read back by position; items past the stored entries, such as an action added
        // since the save, keep their key. The trailing "|" yields an empty last element that is
        // never parsed.
        for (int i = 0; i < instance.keymaps.Count; i++)
        {
            if (PlayerPrefs.HasKey(instance.configName + "." + i))
            {
                string[] itemStr = PlayerPrefs.GetString(instance.configName + "." + i).Split('|');

                for (int j = 0; j < instance.keymaps[i].items.Count && j < itemStr.Length - 1; j++)
                {
                    instance.keymaps[i].items[j].key = (KeyCode)int.Parse(itemStr[j], CultureInfo.InvariantCulture);
                }
            }
        }
    }

    /// <summary>
    /// Ignored when no instance exists or a configuration is already running; the callback can be
    /// null.
    /// </summary>
    public static void ConfigureKeys(int playerIndex, System.Action<ConfigEventType, int, int, KeyMap> func)
    {
        if (instance && !instance.confInProgress)
        {
            instance.StartCoroutine(instance.ConfKeysAsync(playerIndex, func));
        }
    }

    /// <summary>
    /// The action argument is an item index, not an action name, so it depends on items following
    /// the order of the actions list.
    /// </summary>
    public static bool GetKey(int playerIndex, int action)
    {
        return Input.GetKey(instance.keymaps[playerIndex].items[action].key);
    }
    public static bool GetKeyDown(int playerIndex, int action)
    {
        return Input.GetKeyDown(instance.keymaps[playerIndex].items[action].key);
    }
    public static bool GetKeyUp(int playerIndex, int action)
    {
        return Input.GetKeyUp(instance.keymaps[playerIndex].items[action].key);
    }
}
