/*
 * Exercises the slot machine scene: depositing inventory skins for paid spins, the spin cycle and
 * its timings, the prize paid for each reel symbol, and the rank animation on level up. The
 * deposit test drives buttons by command. The prize test sets the private winner field and calls
 * the private AddWinners directly, so each of the 23 symbols can be checked without spinning.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

public class MachineTests
{
    [Fact]
    public void DepositTurnsSkinsIntoSpinsThenPlayPays()
    {
        using (var game = new Game(5).Profile())
        {
            game.Inv.all_skins.AddRange(new[] { game.Skin("AWP | Asiimov"), game.Skin("Tec-9 | Fuel Injector"), game.Skin("Sand Dune") });
            // Play before any deposit does nothing. The first two buttons (AWP and Tec-9) are
            // selected and 4 is typed as the spin count, leaving Sand Dune in the inventory.
            game.Run("load MachineScene", "press MachineScript Play", "press MachineScript AddSkins", "press MachineInventoryButton:0 Button_Click", "press MachineInventoryButton:1 Button_Click", "type MachineScript inputfield 4");
            var machine = game.Script<MachineScript>();
            Assert.Equal(0, game.Inv.exp);
            Assert.True(machine.InventoryPanel.activeSelf);
            long stake = game.Skin("AWP | Asiimov").value + game.Skin("Tec-9 | Fuel Injector").value;
            // The per-spin cost is the selected skins' total in cents, turned into dollars and
            // split over the spins. For example, a 1000-cent stake over 4 spins shows $2.50.
            Assert.Equal("$" + (stake / 100.0 / 4).ToString("0.00"), machine.CostSpinInventoryText.text);
            // Depositing removes and saves the selected skins, turns the stake into 4 spins, and
            // disables further selection.
            game.Run("press MachineScript SelectInventory", "press MachineScript DepositButton");
            Assert.Equal(4, game.Inv.spins);
            Assert.Equal(stake / 100.0 / 4, game.Inv.cost_spins, 6);
            Assert.Contains("Sand Dune", Assert.Single(game.Control.LoadNormalData().all_skins).name);
            Assert.False(machine.SelectButton.interactable);

            int prizes = 0;
            for (int spin = 0; spin < 4; spin++)
            {
                int skins = game.Inv.all_skins.Count, exp = game.Inv.exp;
                // Play is pressed twice, and the second press during the spin must be ignored. Exp
                // rises by 20 once, or falls to 0 when that rise brings a level-up that drops the
                // surplus.
                game.Run("press MachineScript Play", "press MachineScript Play");
                Assert.True(game.Inv.exp == exp + 20 || game.Inv.exp == 0);
                Assert.False(machine.PlayButton.interactable);
                Assert.Equal((3 - spin).ToString(), machine.SpinsText.text);
                // Five seconds lets the reel stop. Play comes back only while spins remain, so not
                // after the fourth.
                game.Run("wait 5");
                Assert.Equal(spin < 3, machine.PlayButton.interactable);
                // A spin counts as a prize if it added a skin, gave more than the spin's 20 exp,
                // or opened the win panel.
                if (game.Inv.all_skins.Count > skins || game.Inv.exp > exp + 20 || machine.WinPanel.activeSelf) prizes++;
                game.Run("press MachineScript ConfirmWin");
            }
            // With seed 5, at least one of the four spins is expected to pay.
            Assert.True(prizes > 0);
            // Resetting clears the saved spin count and hands control back to skin selection.
            game.Run("press MachineScript ResetButton", "press MachineScript ResetSpins");
            Assert.Equal(0, game.Control.LoadNormalData().spins);
            Assert.False(machine.PlayButton.interactable);
            Assert.True(machine.SelectButton.interactable);
        }
    }

    [Fact]
    public void EverySymbolPaysItsPrize()
    {
        using (var game = new Game().Profile())
        {
            game.Run("load MachineScene");
            var machine = game.Script<MachineScript>();
            MethodInfo pay = typeof(MachineScript).GetMethod("AddWinners", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo winner = typeof(MachineScript).GetField("winner", BindingFlags.Instance | BindingFlags.NonPublic);
            // The bet is read once, at level 0. Level and exp are reset before each symbol so that
            // exp payouts are measured from zero.
            int bet = game.Control.GetBetValue();
            var expected = new Dictionary<int, string> { { 9, "ak-47" }, { 10, "m4" }, { 11, "awp" }, { 13, "★" }, { 14, "gloves" } };
            for (int symbol = 0; symbol <= 22; symbol++)
            {
                game.Inv.level = 0;
                game.Inv.exp = 0;
                int before = game.Inv.all_skins.Count;
                winner.SetValue(machine, symbol);
                pay.Invoke(machine, null);
                List<Item> won = game.Inv.all_skins.Skip(before).ToList();
                // Symbols 0 to 3 pay 5, 25, 50 and 100 skins, each worth at most bet * 50 cents.
                if (symbol <= 3)
                {
                    Assert.Equal(new[] { 5, 25, 50, 100 }[symbol], won.Count);
                    Assert.All(won, x => Assert.True(x.value <= bet * 50));
                }
                else if (symbol <= 6)
                {
                    // Symbols 4 to 6 pay exp only. Symbol 4 gives 50 and stays at level 0, while 5
                    // and 6 are expected to reach level 1 with the surplus dropped to 0.
                    Assert.Empty(won);
                    Assert.Equal(new[] { 50, 0, 0 }[symbol - 4], game.Inv.exp);
                    Assert.Equal(symbol == 4 ? 0 : 1, game.Inv.level);
                }
                else if (symbol <= 14)
                {
                    // Symbols 7 to 14 pay a single skin, checked by name: 8 must be a mystic skin,
                    // 9 to 11 and 14 a given weapon or gloves, and 13 a ★ item that is not gloves.
                    string name = Assert.Single(won).name.ToLower();
                    if (expected.ContainsKey(symbol)) Assert.Contains(expected[symbol], name);
                    if (symbol == 8) Assert.Contains("mystic", name);
                    if (symbol == 13) Assert.DoesNotContain("gloves", name);
                }
                else if (symbol <= 21)
                {
                    // Symbols 15 to 21 pay skins worth a multiple of the bet, from half to ten
                    // times. For example, symbol 17 targets 2 * bet dollars.
                    double target = bet * new[] { 0.5, 1, 2, 3, 4, 5, 10 }[symbol - 15];
                    // The last pick may pass the target by less than 80% of a remainder of at most 5.
                    Assert.InRange(won.Sum(x => x.value / 100.0) - target, 0, 4);
                }
                else
                {
                    // Symbol 22 pays nothing but still opens the win panel.
                    Assert.Empty(won);
                    Assert.True(machine.WinPanel.activeSelf);
                }
            }

            // With no skin under $9, half the bet finds none below its cap: the panel opens on what was paid.
            game.Control.skins.all_skins.RemoveAll(x => x.value < 900);
            int count = game.Inv.all_skins.Count;
            winner.SetValue(machine, 15);
            pay.Invoke(machine, null);
            Assert.True(machine.WinCasePanel.activeSelf);
            Assert.Equal(count, game.Inv.all_skins.Count);
        }
    }

    [Fact]
    public void LevelUpPlaysTheRankAnimation()
    {
        using (var game = new Game().Profile())
        {
            game.Inv.exp = 90;
            game.Inv.spins = 1;
            // Exp 90 and one spin are set directly, and Play is then forced interactable so that a
            // single press runs one spin.
            game.Run("load MachineScene", "press MachineScript ResetSpins");
            var machine = game.Script<MachineScript>();
            machine.PlayButton.interactable = true;
            // The spin's 20 exp takes 90 to 110, which is expected to reach level 1 and start the
            // rank animation.
            game.Run("press MachineScript Play");
            Assert.Equal(1, game.Inv.level);
            Assert.True(machine.animation_obj.activeSelf);
            // After 4.2 s the animation has closed and the rank image shows the level-1 sprite.
            game.Run("wait 4.2");
            Assert.False(machine.animation_obj.activeSelf);
            Assert.Same(game.Control.ranks_sprites[1], machine.rank_image.sprite);
        }
    }
}
