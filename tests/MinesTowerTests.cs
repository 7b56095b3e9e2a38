/*
 * Plays the mines and tower mini-games through commands, reading each script's private map and win
 * list by reflection so the test can pick safe tiles or traps on purpose. The mines tests check
 * how won skins are held during a round and saved when it ends or the player leaves. The tower
 * tests check level choice, row-by-row climbing, cash-out payment, trap endings and the skin
 * panel. A tower map holds one 1-based column per row: the tests treat it as the trap's column on
 * easy and medium, and as the only safe column on hard.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MinesTowerTests
{
    /// <summary>
    /// Reads an int[] field, by default mines_map, where 1 marks a mine and 0 a safe tile.
    /// </summary>
    static int[] Map(object script, string field = "mines_map")
    {
        return Game.Get<int[]>(script, field);
    }

    [Fact]
    public void SafeTilesWinSkinsUntilAMine()
    {
        using (var game = new Game().Profile())
        {
            // Clicks before Play are ignored, so no exp is given.
            game.Run("load MinesScene", "press MineScript ChooseClick 1", "press MineScript MineClick 0");
            var mines = game.Script<MineScript>();
            Assert.Equal(0, game.Inv.exp);
            game.Run("press MineScript PlayButton", "press MineScript ChooseClick 3");
            // After this sequence, six of the 25 tiles hold a mine.
            Assert.Equal(6, Map(mines).Sum());
            int[] safe = Enumerable.Range(0, 25).Where(i => Map(mines)[i] == 0).ToArray();
            game.Run("press MineScript MineClick " + safe[0], "press MineScript MineClick " + safe[1]);
            var won = Game.Get<System.Collections.Generic.List<Item>>(mines, "win_items");
            // 12000 / 45 ≈ 266.67 cents. The second win must be the highest-valued catalogue skin
            // strictly below that, other than the first win.
            double second = 2 * 6 * 10 * 100 / 45.0;
            // Assert.Same means win_items keeps the catalogue's own Item object.
            Assert.Same(game.Control.skins.all_skins.Where(x => x.value < second && x != won[0]).OrderByDescending(x => x.value).First(), won[1]);
            // Wins stay in win_items during the round, so the inventory is still empty.
            Assert.Empty(game.Inv.all_skins);
            int mine = Enumerable.Range(0, 25).First(i => Map(mines)[i] == 1);
            // Hitting a mine reveals every mine, re-enables Play, and saves the round's two wins
            // in order.
            game.Run("press MineScript MineClick " + mine);
            Assert.All(Enumerable.Range(0, 25).Where(i => Map(mines)[i] == 1), i => Assert.Same(mines.mine_image, mines.mine_images[i].sprite));
            Assert.True(mines.playbtn.interactable);
            Assert.Equal(new[] { won[0].name, won[1].name }, game.Control.LoadNormalData().all_skins.Select(x => x.name));
            // A click after the round has ended adds nothing.
            game.Run("press MineScript MineClick " + safe[2]);
            Assert.Equal(2, game.Inv.all_skins.Count);

            game.Run("press MineScript ChooseClick 2", "press MineScript PlayButton");
            safe = Enumerable.Range(0, 25).Where(i => Map(mines)[i] == 0).ToArray();
            // In the second round, every safe tile but the first is clicked, then a mine.
            game.Run(safe.Skip(1).Select(i => "press MineScript MineClick " + i).ToArray());
            game.Run("press MineScript MineClick " + System.Array.IndexOf(Map(mines), 1));
            // won is the list object read in the first round. It now holds only this round's 12
            // wins, saved after the first two, so the script reuses the same list, emptied between
            // rounds.
            Assert.Equal(12, won.Count);
            Assert.Equal(won.Select(x => x.name), game.Control.LoadNormalData().all_skins.Skip(2).Select(x => x.name));
        }
    }

    [Fact]
    public void LeavingARoundSavesItsSkins()
    {
        using (var game = new Game().Profile())
        {
            // Here the mine count is chosen before Play.
            game.Run("load MinesScene", "press MineScript ChooseClick 3", "press MineScript PlayButton");
            var mines = game.Script<MineScript>();
            int safe = System.Array.IndexOf(Map(mines), 0);
            game.Run("press MineScript MineClick " + safe);
            // After one safe click, the skin is already in the inventory and Play is interactable
            // again.
            Assert.True(mines.playbtn.interactable);
            Assert.Single(game.Inv.all_skins);
            // A new round starts and one more tile is won, but the saved file still holds only the
            // first skin.
            game.Run("press MineScript ChooseClick 0", "press MineScript PlayButton");
            game.Run("press MineScript MineClick " + System.Array.IndexOf(Map(mines), 0));
            Assert.Single(game.Control.LoadNormalData().all_skins);
            // Leaving the scene saves the pending win too.
            game.Run("press MineScript BackButton");
            Assert.Equal("GamesScene", GamePlayer.scene);
            Assert.Equal(2, game.Control.LoadNormalData().all_skins.Count);
        }
    }

    [Fact]
    public void TowerClimbsRowByRowAndPaysTheStake()
    {
        using (var game = new Game().Profile())
        {
            game.Run("load TowerScene", "press TowerScript ClickTowerButton 0");
            var tower = game.Script<TowerScript>();
            // A tile click before Play only shows a message.
            Assert.Equal("You need to start game!", tower.MessageText.text);
            game.Run("press TowerScript CloseMessagePanel", "press TowerScript PlayButton", "press TowerScript ChooseLevel hard");
            // Changing level after Play is ignored, and starting the round gives 20 exp.
            Assert.Equal("easy", Game.Get<string>(tower, "level"));
            Assert.Equal(20, game.Inv.exp);
            int[] map = Map(tower, "map");
            // Easy rows are three buttons wide. This picks column 1 when the map marks column 0,
            // otherwise column 0, so the trap is avoided.
            int safe0 = map[0] == 1 ? 1 : 0;
            // Button 4 sits in the second row, which cannot be clicked before the first.
            game.Run("press TowerScript ClickTowerButton 4");
            Assert.Equal("The Tower starts from below!", tower.MessageText.text);
            // With the round running, Escape is refused with a message and the scene stays.
            game.Run("press TowerScript PlayButton", "key escape");
            Assert.Equal("Please end game!", tower.MessageText.text);
            Assert.Equal("TowerScene", GamePlayer.scene);
            game.Run("press TowerScript ClickTowerButton " + safe0, "press TowerScript ClickTowerButton " + (3 + (map[1] == 1 ? 1 : 0)));
            // After two rows, 10 * 1.2 * 1.2 = 14.4 is shown in thousands: 0.0144, rounded to
            // $0.01k.
            Assert.Equal("$" + (10 * 1.2 * 1.2 / 1000).ToString("0.00") + "k", tower.CoinText.text);
            // Play now cashes out: skins worth at least 14.4 dollars are added and saved.
            game.Run("press TowerScript PlayButton");
            Assert.True(tower.WinPanel.activeSelf);
            Assert.True(game.Inv.all_skins.Sum(x => x.value / 100.0) >= 10 * 1.2 * 1.2);
            Assert.Equal(game.Inv.all_skins.Count, game.Control.LoadNormalData().all_skins.Count);
            game.Run("press TowerScript BackButton");
            Assert.Equal("GamesScene", GamePlayer.scene);
        }
    }

    [Fact]
    public void TowerCashOutPaysTheClaimInCents()
    {
        using (var game = new Game().Profile())
        {
            game.Run("load TowerScene", "press TowerScript ChooseLevel hard");
            var tower = game.Script<TowerScript>();
            // About 213.68 dollars for the four hard rows.
            double claim = 10 * System.Math.Pow(2.15, 4);
            for (int round = 0; round < 2; round++)
            {
                game.Inv.all_skins.Clear();
                // ConfirmWin closes the previous round's win panel before a new round starts.
                game.Run("press TowerScript ConfirmWin", "press TowerScript PlayButton");
                // On hard the map's column is the safe one, so row * 3 + map - 1 is the safe
                // button.
                for (int row = 0; row < 4; row++) game.Run("press TowerScript ClickTowerButton " + (row * 3 + Map(tower, "map")[row] - 1));
                game.Run("press TowerScript PlayButton");
                Assert.True(tower.WinPanel.activeSelf);
                double paid = game.Inv.all_skins.Sum(x => x.value / 100.0);
                // The last pick may pass the claim by less than 80% of a remainder of at most 5;
                // with no skin under $7 the last remainder finds none and the rest stays unpaid.
                if (round == 0) Assert.InRange(paid - claim, 0, 4);
                else Assert.True(paid > 0 && paid < claim);
                // Removing skins under $7 after round 0 sets up round 1's shortfall.
                game.Control.skins.all_skins.RemoveAll(x => x.value < 700);
            }
        }
    }

    [Fact]
    public void TowerTrapsEndTheRoundByLevel()
    {
        using (var game = new Game().Profile())
        {
            game.Run("load TowerScene", "press TowerScript ChooseLevel medium", "press TowerScript PlayButton");
            var tower = game.Script<TowerScript>();
            // Medium uses the two-column panel.
            Assert.True(tower.ColumnsPanels[1].activeSelf);
            // On medium the map's column is the trap, so this first click ends the round.
            int trap = Map(tower, "map")[0] - 1;
            game.Run("press TowerScript ClickTowerButton " + trap);
            Assert.True(Game.Get<bool>(tower, "game_over"));
            Assert.Equal("Play", tower.logic_buttons[3].GetComponentInChildren<Text>().text);
            // Every row reveals its trap. columns_buttons_2 runs top-down, so row r with map value
            // m is button 15 - (2r + m - 1): row 0 with map 1 is button 15, and row 7 with map 2
            // is button 0.
            for (int row = 0; row < 8; row++)
                Assert.Same(tower.sprites[7], tower.columns_buttons_2[15 - (row * 2 + Map(tower, "map")[row] - 1)].GetComponent<Image>().sprite);
            // A lost round pays nothing.
            Assert.Empty(game.Inv.all_skins);

            game.Run("press TowerScript ChooseLevel hard", "press TowerScript PlayButton");
            int safe = Map(tower, "map")[0] - 1;
            game.Run("press TowerScript ClickTowerButton " + safe);
            Assert.False(Game.Get<bool>(tower, "game_over"));
            // The second-row pick is a column that is not safe, so the round ends.
            game.Run("press TowerScript ClickTowerButton " + (3 + (Map(tower, "map")[1] == 1 ? 1 : 0)));
            Assert.True(Game.Get<bool>(tower, "game_over"));
        }
    }

    [Fact]
    public void TowerSkinPanelPagesAndHighlightsOneTile()
    {
        using (var game = new Game().Profile())
        {
            game.Inv.all_skins.AddRange(game.Control.skins.all_skins.Take(30).Select(x => new Item(x)));
            game.Run("load TowerScene", "press TowerScript SelectSkinButton");
            var tower = game.Script<TowerScript>();
            Assert.True(tower.InventoryPanel.activeSelf);
            // With 30 skins, the panel starts with 26 buttons, and clicking the last one shows all
            // 30.
            Assert.Equal(26, Object.FindObjectsOfType(typeof(TowerInventoryButton)).Length);
            game.Run("press TowerInventoryButton:25 Button_Click");
            Assert.Equal(30, Object.FindObjectsOfType(typeof(TowerInventoryButton)).Length);
            var first = (TowerInventoryButton)Object.FindObjectsOfType(typeof(TowerInventoryButton))[0];
            var second = (TowerInventoryButton)Object.FindObjectsOfType(typeof(TowerInventoryButton))[1];
            game.Run("press TowerInventoryButton:0 Button_Click");
            // Clicking a skin remembers its background as previous. Choosing another darkens the
            // old one and whitens the new one.
            Assert.Same(first.BgImage, tower.previous);
            game.Run("press TowerInventoryButton:1 Button_Click");
            Assert.Same(first.BgSpriteDark, first.BgImage.sprite);
            Assert.Same(second.BgSpriteWhite, second.BgImage.sprite);
            game.Run("press TowerScript SelectInventoryButton");
            Assert.False(tower.InventoryPanel.activeSelf);
            // Neither confirming nor exiting the panel removes skins from the inventory.
            game.Run("press TowerScript SelectSkinButton", "press TowerScript ExitInventory");
            Assert.False(tower.InventoryPanel.activeSelf);
            Assert.Equal(30, game.Inv.all_skins.Count);
        }
    }
}
