/*
 * Tests the shop's buying and selling and the upgrade screen's target choice and outcomes, driving
 * both through the Game harness. Coins are kept in flappy_time scaled by 100·π, so the tests set
 * and read balances through that factor. Tiles counts spawned buttons to check paging, and
 * Game.Get reads the upgrade script's private stake and target.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopUpgradeTests
{
    static int Tiles<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(T)).Length;
    }

    [Fact]
    public void ShopBuysWithCoinsAndSells()
    {
        using (var game = new Game().Profile())
        {
            // Scaling 20 by 100·π makes the balance 20.00 coins. The last assertion divides by the
            // same factor.
            game.Inv.flappy_time = 20 * 100 * Math.PI;
            // Clicking a tile straight after the scene loads does not register, so the basket
            // still reads 0.00. After waiting 0.3 seconds, a click does register.
            game.Run("load ShopScene", "type ShopScript mainInputField sand dune", "press ShopInventoryButton:0 Button_Click");
            var shop = game.Script<ShopScript>();
            Assert.Equal("0.00", shop.ValueText.text);
            game.Run("wait 0.3", "press ShopInventoryButton:1 Button_Click", "press ShopScript FinishButton");
            long cost = game.Inv.all_skins.Sum(x => x.value);
            Assert.Contains("Sand Dune", Assert.Single(game.Inv.all_skins).name);
            // The balance shown falls by the bought skin's value, in cents divided by 100.
            Assert.Equal((20 - cost / 100.0).ToString("0.00"), shop.UserCoins.text);

            game.Run("type ShopScript mainInputField howl", "press ShopInventoryButton:0 Button_Click");
            // The Howl costs more than the balance, so finishing stays disabled and nothing is
            // bought.
            Assert.False(shop.FinishBtn.interactable);
            game.Run("press ShopScript FinishButton");
            Assert.Single(game.Inv.all_skins);

            game.Inv.all_skins.Add(game.Skin("AWP | Asiimov"));
            // In sell mode the filter shows only the owned Sand Dune. Selling it returns its
            // value, bringing the coins back to exactly 20.
            game.Run("press ShopScript ButtonClick sell", "type ShopScript mainInputField sand");
            Assert.Equal(1, Tiles<ShopInventoryButton>());
            game.Run("press ShopInventoryButton:0 Button_Click", "press ShopScript FinishButton");
            Assert.DoesNotContain(game.Inv.all_skins, x => x.name.Contains("Sand Dune"));
            Assert.Equal(20.0, game.Inv.flappy_time / 100 / Math.PI, 6);
        }
    }

    [Fact]
    public void ShopDropsASaleWithACheatedItem()
    {
        using (var game = new Game().Profile())
        {
            Item real = game.Skin("AWP | Asiimov"), cheated = game.Skin("Sand Dune");
            // The inflated value no longer matches the catalog. The sale adds no coins and removes
            // the flagged skin, leaving only the genuine AWP.
            cheated.value = 500000;
            game.Inv.all_skins.AddRange(new[] { real, cheated });
            game.Run("load ShopScene", "wait 0.3", "press ShopScript ButtonClick sell", "press ShopInventoryButton:0 Button_Click", "press ShopScript FinishButton");
            Assert.Equal(0, game.Inv.flappy_time);
            Assert.Equal(new[] { real }, game.Inv.all_skins);
        }
    }

    [Fact]
    public void ShopPagesOf15()
    {
        using (var game = new Game().Profile())
        {
            game.Run("load ShopScene", "wait 0.3");
            // The first page shows 15 skins plus a "plus" tile. Pressing the plus tile, which is
            // tile 15, adds the next 15.
            Assert.Equal(16, Tiles<ShopInventoryButton>());
            Assert.NotNull(GameObject.Find("plus"));
            game.Run("press ShopInventoryButton:15 Button_Click");
            Assert.Equal(31, Tiles<ShopInventoryButton>());
            var values = UnityEngine.Object.FindObjectsOfType(typeof(ShopInventoryButton)).Cast<ShopInventoryButton>().Take(30).Select(b => double.Parse(b.SkinValue.text)).ToList();
            // The tiles appear in descending order of value, which is checked over the first 30.
            Assert.Equal(values.OrderByDescending(v => v), values);
        }
    }

    [Fact]
    public void UpgradeTargetsThePriciestSkinBelowStakeTimesMultiplier()
    {
        using (var game = new Game().Profile())
        {
            Item stake = game.Skin("Tec-9 | Fuel Injector");
            game.Inv.all_skins.Add(stake);
            // Multiplier option 1 targets the priciest catalog skin worth less than twice the
            // stake. The chance is stake / target * 100; for example, 500 against 900 gives
            // "55.56%".
            game.Run("load UpgradeScene", "press UpgradeButton:0 Button_Click", "press UpgradeScript UpgradeClick 1");
            var upgrade = game.Script<UpgradeScript>();
            Item target = Game.Get<Item>(upgrade, "upgrade_item");
            var below = game.Control.skins.all_skins.Where(x => x.value < stake.value * 2).OrderByDescending(x => x.value).ToList();
            Assert.Same(below[0], target);
            Assert.Equal(((double)stake.value / target.value * 100).ToString("0.00") + "%", upgrade.chance.text);
            // Refresh moves to the next cheaper skin in that list. Option 3 raises the cap to ten
            // times the stake.
            game.Run("press UpgradeScript RefreshButton");
            Assert.Same(below[1], Game.Get<Item>(upgrade, "upgrade_item"));
            game.Run("press UpgradeScript UpgradeClick 3");
            Assert.True(Game.Get<Item>(upgrade, "upgrade_item").value < stake.value * 10);
            game.Run("press UpgradeScript ItemClick 1");
            Assert.True(upgrade.SkinPanel.activeSelf);
            Assert.Equal(Game.Get<Item>(upgrade, "upgrade_item").name, upgrade.skin_text.text);

            // With this stake and option 0, no skin qualifies, so the target is null and the
            // chance text is empty.
            game.Inv.all_skins[0] = game.Skin("Recoil AK-47");
            game.Run("load UpgradeScene", "press UpgradeButton:0 Button_Click", "press UpgradeScript UpgradeClick 0");
            Assert.Null(Game.Get<Item>(game.Script<UpgradeScript>(), "upgrade_item"));
            Assert.Equal("", game.Script<UpgradeScript>().chance.text);

            // With 31 skins, the first page shows 24 tiles plus a plus tile. Pressing the plus
            // tile shows 31.
            game.Inv.all_skins.AddRange(game.Control.skins.all_skins.Take(30).Select(x => new Item(x)));
            game.Run("load UpgradeScene");
            Assert.Equal(25, Tiles<UpgradeButton>());
            game.Run("press UpgradeButton:24 Button_Click");
            Assert.Equal(31, Tiles<UpgradeButton>());
        }
    }

    [Fact]
    public void UpgradeWinsTheTargetOrLosesTheStake()
    {
        using (var game = new Game().Profile())
        {
            int won = 0, lost = 0;
            // The outcome is random, so 20 rounds are run and both a win and a loss must occur at
            // least once.
            for (int round = 0; round < 20; round++)
            {
                game.Inv.all_skins.Clear();
                game.Inv.all_skins.AddRange(new[] { game.Skin("Tec-9 | Fuel Injector"), game.Skin("Sand Dune") });
                game.Run("load UpgradeScene", "press UpgradeButton:0 Button_Click", "press UpgradeScript UpgradeClick 2");
                var upgrade = game.Script<UpgradeScript>();
                Item stake = Game.Get<Item>(upgrade, "current_item"), target = Game.Get<Item>(upgrade, "upgrade_item");
                int count = game.Inv.all_skins.Count;
                // Escape and Back during the roll do not leave the screen. The result shows after
                // 3.1 seconds.
                game.Run("press UpgradeScript UpgradeButton", "key escape", "press UpgradeScript BackButton");
                Assert.Equal("UpgradeScene", GamePlayer.scene);
                game.Run("wait 3.1");
                Assert.True(upgrade.UpgradePanel.activeSelf);
                bool win = upgrade.UpgradeInfo.text == "Success!";
                if (win) won++; else lost++;
                // A win swaps the stake for the target and keeps the count. A loss only removes
                // the stake. Either way the saved data matches memory.
                Assert.Equal(count - (win ? 0 : 1), game.Inv.all_skins.Count);
                Assert.Equal(win, game.Inv.all_skins.Any(x => x.name == target.name));
                Assert.Equal(game.Inv.all_skins.Count, game.Control.LoadNormalData().all_skins.Count);
                game.Run("press UpgradeScript UpgradeConfirmButton", "press UpgradeScript BackButton");
                Assert.Equal("Menu", GamePlayer.scene);
            }
            Assert.True(won > 0 && lost > 0);

            // A second upgrade on the same screen, with another multiplier picked while it runs.
            game.Inv.all_skins.AddRange(new[] { game.Skin("Tec-9 | Fuel Injector"), game.Skin("Sand Dune") });
            game.Run("load UpgradeScene", "press UpgradeButton:0 Button_Click", "press UpgradeScript UpgradeClick 3", "press UpgradeScript UpgradeButton", "wait 3.1", "press UpgradeScript UpgradeConfirmButton");
            var screen = game.Script<UpgradeScript>();
            // Refresh runs until option 0 has no target, then option 3 is picked and its target
            // kept. The option is changed while the roll runs, yet on success the won skin is
            // still the one chosen before the roll.
            game.Run("press UpgradeButton:0 Button_Click", "press UpgradeScript UpgradeClick 0");
            for (int i = 0; i < 50 && Game.Get<Item>(screen, "upgrade_item") != null; i++) game.Run("press UpgradeScript RefreshButton");
            game.Run("press UpgradeScript UpgradeClick 3");
            Item chosen = Game.Get<Item>(screen, "upgrade_item");
            game.Run("press UpgradeScript UpgradeButton", "press UpgradeScript UpgradeClick 0", "wait 3.1");
            Assert.True(screen.UpgradePanel.activeSelf);
            Assert.Equal(screen.UpgradeInfo.text == "Success!" ? chosen.name : "", screen.UpgradeItemText.text);
        }
    }
}
