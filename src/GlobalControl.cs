/*
 * A singleton that lasts across scenes and holds the player's inventory, the sprite arrays, the
 * per-case skin catalogues and the level progression. On Start it loads the inventory from
 * inventory.blt, then from inventory_normal.blt if that fails, and otherwise starts a new
 * Inventory. Saving writes JSON to inventory_normal.blt first, and only when that write succeeds
 * does it copy the file over inventory.blt. Each removal and catalogue-check method changes
 * inventory.all_skins and then saves. Level, bet and rank lookups all index three parallel
 * 18-entry tables by inventory.level.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GlobalControl : MonoBehaviour {

    public static GlobalControl Instance;

    [SerializeField]
    public Skins
        skins;

    public Inventory inventory;
    public int ad = 10;
    public int counter = 0;
    public bool first_load = false;

    public string case_type = "normal";

    //Skins per case
    public Skins skins_pistols;
    public Skins skins_smg;
    public Skins skins_heavy;
    public Skins skins_awp;
    public Skins skins_rifles;
    public Skins skins_hydra;
    public Skins skins_stickers;
    public Skins skins_graffiti;
    public Skins skins_spectrum2;
    public bool level_up;
    public int type_scratch = 0;
    public uint max = 10000;

    public bool block_audio = false;

    public Sprite[] skins_sprites;
    public Sprite[] bg_skins_sprites;
    public Sprite[] ranks_sprites;
    public Sprite[] slots_sprites;
    public Sprite[] avatars_sprites;

    /// <summary>
    /// Holds the experience needed to leave each level, indexed by inventory.level from 0 to 17. It
    /// has the same length as bet_table and ranks, so all three must grow together.
    /// </summary>
    private int[] level_table= {
        100,
        200,
        400,
        600,
        800,
        1000,
        1500,
        2000,
        2500,
        3000,
        3500,
        4000,
        4500,
        5000,
        5500,
        6000,
        6500,
        7000
    };

    /// <summary>
    /// Holds the bet value for each level, using the same indexing as level_table.
    /// </summary>
    private int[] bet_table= {
        10,
        20,
        30,
        50,
        80,
        100,
        150,
        200,
        250,
        300,
        350,
        400,
        500,
        600,
        700,
        800,
        900,
        1000
    };

    /// <summary>
    /// Holds the rank name for each level, using the same indexing as level_table.
    /// </summary>
    private string[] ranks = {
        "silver i",
        "silver ii",
        "silver iii",
        "silver iv",
        "silver elite",
        "silver elite master",
        "gold nova i",
        "gold nova ii",
        "gold nova iii",
        "gold nova master",
        "master guardian i",
        "master guardian ii",
        "master guardian elite",
        "distinguished master guardian",
        "legendary eagle",
        "legendary eagle master",
        "supreme master first class",
        "the global elite"
    };

    /// <summary>
    /// The first instance survives scene loads and becomes Instance; any later copy destroys its
    /// own GameObject, so only one inventory is ever kept.
    /// </summary>
    void Awake () {
        if (Instance == null) {
            DontDestroyOnLoad (this.gameObject);
            Instance = this;
        } else if (Instance != this)
            Destroy (this.gameObject);
    }

    void Start () {
        // The primary file is tried before the backup. A missing file or a read or parse error
        // makes the loader return null, which moves on to the next fallback.
        inventory = LoadNormalData ();
        if (inventory == null)
            inventory = LoadBackup ();
        if (inventory == null)
            inventory = new Inventory ();
        // Raised only once inventory is guaranteed to be non-null.
        first_load = true;
    }

    public void SaveData () {
        bool saved = false;

        saved = SaveNormalData ();
        if (saved) {
            // Copying only after a successful write means inventory.blt is never overwritten from
            // a write that failed.
            CopySaveData ();
        }

    }

    public void CopySaveData () {
        try {
            string normal_file = Application.persistentDataPath + "/inventory_normal.blt";
            string file = Application.persistentDataPath + "/inventory.blt";
            // Any copy failure is swallowed. inventory.blt then keeps its older contents while
            // inventory_normal.blt holds the newer ones, and LoadNormalData reads inventory.blt
            // first.
            File.Copy (normal_file, file, true);

        } catch {
            return;
        }
    }

    public bool SaveNormalData () {
        try {
            Debug.Log ("Saving normal data");
            string json = JsonUtility.ToJson (inventory);
            string file = Application.persistentDataPath + "/inventory_normal.blt";
            File.WriteAllText (file, json);
            return true;
        } catch {
            return false;
        }
    }

    public Inventory LoadNormalData () {
        Debug.Log ("Loading normal data");
        try {
            string file = Application.persistentDataPath + "/inventory.blt";
            if (File.Exists (file)) {
                string json = File.ReadAllText (file);
                Inventory parsedData = JsonUtility.FromJson<Inventory> (json);
                return parsedData;
            }
        } catch (System.Exception e) {
            Debug.Log (e.Message);
            return null;
        }
        return null;

    }

    public Inventory LoadBackup () {
        Debug.Log ("Loading backup data");
        try {
            string file = Application.persistentDataPath + "/inventory_normal.blt";
            if (File.Exists (file)) {
                string json = File.ReadAllText (file);
                Inventory parsedData = JsonUtility.FromJson<Inventory> (json);
                return parsedData;
            }
        } catch (System.Exception e) {
            Debug.Log (e.Message);
            return null;
        }
        return null;
    }

    public void RemoveSkin (Item item) {
        // An item matches only when all five fields are equal. Only the first match is removed, so
        // if the inventory holds duplicates of one item, each call removes one copy. The save runs
        // even when nothing matched.
        Item toDelete = inventory.all_skins.Find (x => x.id == item.id && x.name == item.name && x.name_color == item.name_color && x.quality_color == item.quality_color && x.value == item.value);
        if (toDelete != null)
            inventory.all_skins.Remove (toDelete);
        SaveData ();
    }

    public void RemoveSkins (List<Item> items) {
        foreach (Item item in items) {
            // Each item in the list removes at most one matching entry, and the whole batch is
            // saved once at the end.
            Item toDelete = inventory.all_skins.Find (x => x.id == item.id && x.name == item.name && x.name_color == item.name_color && x.quality_color == item.quality_color && x.value == item.value);
            if (toDelete != null)
                inventory.all_skins.Remove (toDelete);
        }
        SaveData ();
    }

    /// <summary>
    /// Drops owned items whose value differs from the catalogue entry with the same name, and items
    /// whose name is missing from the catalogue.
    /// </summary>
    public void CheckAllCheatedItems () {
        List<Item> toRemove = new List<Item> ();
        foreach (Item item in inventory.all_skins) {
            // Looks the item up by name in the main catalogue, skins, and takes the first entry
            // with that name.
            Item itemLocal = Instance.skins.all_skins.Find (x => x.name.Equals (item.name));
            if (itemLocal == null || !item.value.Equals (itemLocal.value)) {
                toRemove.Add (item);
            }
        }
        if (toRemove.Count > 0) {
            RemoveSkins (toRemove);
        }
    }

    /// <summary>
    /// If any item's name is missing from the catalogue, the whole inventory is cleared and saved,
    /// and the method returns true at once. Otherwise, items that differ from their catalogue entry
    /// in id, name, colours or value are removed. It returns true whenever anything was removed or
    /// cleared.
    /// </summary>
    public bool CheckAllCheatedItems (List<Item> items) {
        List<Item> toRemove = new List<Item> ();
        foreach (Item item in items) {
            Item itemLocal = Instance.skins.all_skins.Find (x => x.name.Equals (item.name));
            if (itemLocal == null) {
                inventory.all_skins.Clear ();
                SaveData ();
                return true;
            }
            if (item.id != itemLocal.id || item.name != itemLocal.name || item.name_color != itemLocal.name_color || item.quality_color != itemLocal.quality_color || item.value != itemLocal.value) {
                toRemove.Add (item);
            }
        }
        if (toRemove.Count > 0) {
            RemoveSkins (toRemove);
            return true;
        }
        return false;
    }

    public int GetLevel () {
        return inventory.level;
    }

    public int GetExp () {
        return inventory.exp;
    }

    public int GetExpForNextLevel () {
        // At the top level, 17, this returns 7000, the last entry.
        return level_table[inventory.level];
    }

    /// <summary>
    /// Below level 17, experience accumulates until it reaches the threshold; the level then rises
    /// by one and experience resets to 0, discarding any surplus. For example, level 0 with 90 exp
    /// plus AddExp(30) gives 120, which is at least 100, so the result is level 1 with 0 exp. A
    /// single call raises the level by at most one.
    /// </summary>
    public void AddExp (int exp) {
        if (inventory.level < 17) {
            inventory.exp += exp;
            if (inventory.exp >= level_table[inventory.level]) {
                level_up = true;
                inventory.level = inventory.level + 1;
                inventory.exp = 0;
            }
        } else {
            // At level 17, exp is pinned to that level's threshold, so the progress shown stays
            // full.
            if (inventory.exp != level_table[inventory.level]) {
                inventory.exp = level_table[inventory.level];
            }
        }

    }

    public string GetRankName () {
        return ranks[inventory.level];
    }

    public int GetBetValue () {
        return bet_table[inventory.level];
    }

    public void SaveToPrefs () {        
        Debug.Log("Saving prefs");        
        // Stores the inventory under the "saveData" key, separately from the .blt files that Start
        // loads.
        PlayerPrefsSerializer.Save ("saveData", inventory);
    }

    public Inventory LoadInventoryFromPrefs(string save) {
        Debug.Log("Loading prefs");
        Inventory prefInv = PlayerPrefsSerializer.Load<Inventory>("saveData");

        return prefInv;
    }
}
