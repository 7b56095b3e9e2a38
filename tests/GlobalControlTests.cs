/*
 * Checks GlobalControl's saving, loading, levelling, item removal and cheat checks, plus the
 * StringCipher and Initiate.Fade helpers, each against a freshly booted profile. Tests change the
 * inventory directly, call one GlobalControl method, then look at the save folder, the prefs or
 * the in-memory Inventory. Booting again inside a test re-reads saved state, which is how the
 * fallbacks and the prefs round trip are observed.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Assets.Scripts;
using UnityEngine;
using Xunit;

public class GlobalControlTests
{
    [Fact]
    public void SaveDataWritesTheFileAndCopiesIt()
    {
        using (var game = new Game().Profile())
        {
            game.Inv.all_skins.Add(game.Skin("AK-47 | Fire Serpent"));
            // SaveData is expected to write inventory_normal.blt and leave inventory.blt with
            // identical text.
            game.Control.SaveData();
            string normal = File.ReadAllText(Path.Combine(game.data, "inventory_normal.blt"));
            Assert.Contains("Fire Serpent", normal);
            Assert.Equal(normal, File.ReadAllText(Path.Combine(game.data, "inventory.blt")));
        }
    }

    [Fact]
    public void LoadingFallsBackAndGivesNullWhenMissingOrUnreadable()
    {
        using (var game = new Game().Profile("Carol"))
        {
            Assert.Equal("Carol", game.Control.LoadNormalData().nick);
            // Profile writes only inventory.blt, so no backup exists yet.
            Assert.Null(game.Control.LoadBackup());
            // Corrupt JSON in the main file makes LoadNormalData return null rather than throw.
            File.WriteAllText(Path.Combine(game.data, "inventory.blt"), "{not json");
            Assert.Null(game.Control.LoadNormalData());
            File.WriteAllText(Path.Combine(game.data, "inventory_normal.blt"), "{\"nick\":\"Dan\"}");
            // Rebooting while the main file is unreadable, the player is expected to take the
            // profile from inventory_normal.blt.
            game.Boot();
            Assert.Equal("Dan", game.Inv.nick);
            File.Delete(Path.Combine(game.data, "inventory.blt"));
            File.Delete(Path.Combine(game.data, "inventory_normal.blt"));
            // With neither file present, boot starts an empty inventory with an empty nick.
            game.Boot();
            Assert.Equal("", game.Inv.nick);
            Assert.Empty(game.Inv.all_skins);
        }
    }

    [Fact]
    public void PrefsKeepACopyOfTheInventory()
    {
        using (var game = new Game().Profile())
        {
            // Nothing has been saved to prefs in this fresh profile, so the key gives null.
            Assert.Null(game.Control.LoadInventoryFromPrefs("saveData"));
            game.Inv.all_skins.Add(game.Skin("AWP | Asiimov"));
            game.Inv.level = 4;
            game.Control.SaveToPrefs();
            // Rebooting between save and load shows that the copy lives in prefs, not only in
            // memory.
            game.Boot();
            Inventory copy = game.Control.LoadInventoryFromPrefs("saveData");
            Assert.Equal(4, copy.level);
            Assert.Equal("Alice", copy.nick);
            Assert.Equal(game.Skin("AWP | Asiimov").value, copy.all_skins[0].value);

            // Replaces the stored value with a binary-serialized Probe. Loading must throw, and
            // the OnDeserialized hook must not run, so no Probe object is rebuilt.
            PlayerPrefs.SetString("saveData", System.Convert.ToBase64String(Probe.Bytes()));
            Assert.ThrowsAny<System.Exception>(() => game.Control.LoadInventoryFromPrefs("saveData"));
            Assert.False(Probe.made);
        }
    }

    /// <summary>A foreign type in the stored prefs: reading it back must not make one.</summary>
    [System.Serializable]
    class Probe
    {
        /// <summary>
        /// Static, so the result outlives the deserialization attempt. It starts false, and only
        /// the hook sets it.
        /// </summary>
        public static bool made;

        [System.Runtime.Serialization.OnDeserialized]
        void Made(System.Runtime.Serialization.StreamingContext context) { made = true; }

        public static byte[] Bytes()
        {
            var stream = new MemoryStream();
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new Probe());
            return stream.ToArray();
        }
    }

    [Fact]
    public void LevelsDropSurplusExpAndStopAtTheLast()
    {
        using (var game = new Game().Profile())
        {
            // From level 0, 150 exp reaches level 1 and the surplus is dropped, leaving exp at 0
            // and raising level_up.
            game.Control.AddExp(150);
            Assert.Equal(new[] { 1, 0 }, new[] { game.Inv.level, game.Inv.exp });
            Assert.True(game.Control.level_up);
            // 199 stays just under the 200 that level 1 needs, so no level is gained.
            game.Control.AddExp(199);
            Assert.Equal(new[] { 1, 199 }, new[] { game.Inv.level, game.Inv.exp });
            Assert.Equal("silver ii", game.Control.GetRankName());
            Assert.Equal(20, game.Control.GetBetValue());
            Assert.Equal(200, game.Control.GetExpForNextLevel());
            // At level 17, adding 10 to 5 is expected to keep the level and set exp to 7000.
            game.Inv.level = 17;
            game.Inv.exp = 5;
            game.Control.AddExp(10);
            Assert.Equal(new[] { 17, 7000 }, new[] { game.Inv.level, game.Inv.exp });
            Assert.Equal("the global elite", game.Control.GetRankName());
            Assert.Equal(1000, game.Control.GetBetValue());
        }
    }

    [Fact]
    public void RemoveSkinTakesOneExactCopy()
    {
        using (var game = new Game().Profile())
        {
            Item ak = game.Skin("AK-47 | Fire Serpent");
            var changed = new Item(ak) { value = ak.value + 1 };
            game.Inv.all_skins.AddRange(new[] { new Item(ak), new Item(ak), changed, game.Skin("AWP | Asiimov") });
            // A fresh Item equal to the first copy removes one of the two identical entries. The
            // copy with value + 1 is not matched.
            game.Control.RemoveSkin(new Item(ak));
            Assert.Equal(3, game.Inv.all_skins.Count);
            game.Control.RemoveSkins(new List<Item> { new Item(ak), game.Skin("AWP | Asiimov") });
            Assert.Equal(new[] { changed }, game.Inv.all_skins);
            // RemoveSkins also saves: the file holds the remaining item's changed value.
            Assert.Contains("\"value\":" + changed.value, File.ReadAllText(Path.Combine(game.data, "inventory.blt")));
        }
    }

    [Fact]
    public void CheatedItemsAreRemoved()
    {
        using (var game = new Game().Profile())
        {
            Item ak = game.Skin("AK-47 | Fire Serpent"), awp = game.Skin("AWP | Asiimov");
            var cheated = new Item(ak) { value = 1 };
            game.Inv.all_skins.AddRange(new[] { new Item(ak), cheated, awp });
            // The copy whose value differs from the catalogue is dropped. The genuine AK and AWP
            // stay, in order.
            game.Control.CheckAllCheatedItems();
            Assert.Equal(new[] { ak.value, awp.value }, game.Inv.all_skins.ConvertAll(x => x.value));

            // The list form returns whether any given item was flagged, and an AWP matching the
            // catalogue is not.
            Assert.False(game.Control.CheckAllCheatedItems(new List<Item> { awp }));
            var recoloured = new Item(awp) { quality_color = "08d133" };
            game.Inv.all_skins.Add(recoloured);
            // Only quality_color differs, and that alone flags the item and removes it from the
            // inventory.
            Assert.True(game.Control.CheckAllCheatedItems(new List<Item> { recoloured }));
            Assert.Equal(2, game.Inv.all_skins.Count);
            // A name absent from the catalogue flags the list and is expected to clear the whole
            // inventory, not just that item.
            Assert.True(game.Control.CheckAllCheatedItems(new List<Item> { new Item("Made Up | Skin") }));
            Assert.Empty(game.Inv.all_skins);
        }
    }

    [Fact]
    public void StringCipherRoundTripsOnlyWithItsPassPhrase()
    {
        string secret = StringCipher.Encrypt("skins ★ 1234", "pass phrase");
        // Two encryptions of the same text differ, yet decryption with the right phrase still
        // returns the text.
        Assert.NotEqual(secret, StringCipher.Encrypt("skins ★ 1234", "pass phrase"));
        Assert.Equal("skins ★ 1234", StringCipher.Decrypt(secret, "pass phrase"));
        string wrong;
        // A wrong phrase may either throw CryptographicException or decrypt to other text. Either
        // way, the original must not come back.
        try { wrong = StringCipher.Decrypt(secret, "other phrase"); }
        catch (CryptographicException) { wrong = null; }
        Assert.NotEqual("skins ★ 1234", wrong);
    }

    [Fact]
    public void FadeLoadsTheSceneWithOrWithoutAFader()
    {
        using (var game = new Game().Profile())
        {
            // Without the last flag, the scene is loaded within 0.1 s of simulated time.
            Initiate.Fade("InventoryScene", Color.black, 1f);
            game.Run("wait 0.1");
            Assert.Equal("InventoryScene", GamePlayer.scene);
            Initiate.Fade("Menu", Color.black, 2f, true);
            // With the flag, a Fader object is created holding the target scene and the damp value
            // passed in, and the scene still loads within 0.1 s.
            Fader fader = GameObject.Find("Fader").GetComponent<Fader>();
            Assert.Equal(new object[] { "Menu", 2f }, new object[] { fader.fadeScene, fader.fadeDamp });
            game.Run("wait 0.1");
            Assert.Equal("Menu", GamePlayer.scene);
        }
    }
}
