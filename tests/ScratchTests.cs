/*
 * Covers scratch cards: the choose scene that hands out and spends cards, and the card scene where
 * touches scratch tiles. Touch turns a tile index into screen coordinates. Matching reads the
 * card's private map and prize list through Game.Get, so a test can scratch a winning set of tiles
 * on purpose and then look up the prize it should receive.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ScratchTests
{
    /// <summary>
    /// Tiles form a 3x3 grid of 100-pixel cells numbered row by row, and the touch lands on the
    /// centre of the cell. For example, tile 5 gives x = 5 % 3 * 100 + 50 = 250 and y = 5 / 3 * 100
    /// + 50 = 150.
    /// </summary>
    static string Touch(int tile)
    {
        return "touch " + (tile % 3 * 100 + 50) + " " + (tile / 3 * 100 + 50);
    }

    /// <summary>Three tiles showing the same prize, and one showing another, read from the card's map.</summary>
    static List<int> Matching(ScratchScript scratch, out int other)
    {
        int[] map = Game.Get<int[]>(scratch, "map");
        // Picks the lowest prize index from 0 to 2 that appears on at least three tiles. First
        // throws if no prize does.
        int prize = Enumerable.Range(0, 3).First(p => map.Count(m => m == p) >= 3);
        // The other tile is the first whose prize differs from the matched one. FindIndex returns
        // -1 if every tile matches.
        other = System.Array.FindIndex(map, m => m != prize);
        // Returns the first three matching tiles in grid order, even if the prize appears more
        // often.
        return Enumerable.Range(0, 9).Where(i => map[i] == prize).Take(3).ToList();
    }

    [Fact]
    public void ChooseSceneGivesCardsAndOpensOnlyWithCards()
    {
        using (var game = new Game().Profile())
        {
            // With no cards, ClickButton 0 does not leave the choose scene. Card 7 is locked,
            // while card 8 can be pressed.
            game.Run("load ScratchChooseScene", "press ScratchChooseScript BackButton", "press ScratchChooseScript ClickButton 0");
            var choose = game.Script<ScratchChooseScript>();
            Assert.Equal("ScratchChooseScene", GamePlayer.scene);
            Assert.False(choose.buttons[7].interactable);
            Assert.True(choose.buttons[8].interactable);
            // After 30 seconds one card has been granted and saved, which unlocks card 0. The
            // reward then raises the count to 16.
            game.Run("wait 30");
            Assert.Equal(1, game.Control.LoadNormalData().scratch);
            Assert.True(choose.buttons[0].interactable);
            game.Run("press ScratchChooseScript RewardButton", "wait 0.1");
            Assert.Equal("16", choose.Count_scratchs.text);
            Assert.Equal(16, game.Control.LoadNormalData().scratch);
            game.Run("press ScratchChooseScript ClickButton 5");
            Assert.Equal("ScratchScene", GamePlayer.scene);
            Assert.Equal(5, game.Control.type_scratch);
            game.Run("press ScratchScript BackButton", "wait 0.3", "press ScratchChooseScript BackButton");
            Assert.Equal("GamesScene", GamePlayer.scene);
        }
    }

    [Fact]
    public void ThreeMatchingPicksWinTheSkinOnce()
    {
        using (var game = new Game(3).Profile())
        {
            game.Inv.scratch = 1;
            // A touch while the info panel is open scratches nothing and spends no card.
            game.Run("load ScratchChooseScene", "press ScratchChooseScript ClickButton 2", "press ScratchScript InfoButton", "touch 50 50");
            var scratch = game.Script<ScratchScript>();
            Assert.Equal(1, game.Inv.scratch);
            game.Run("press ScratchScript XButton");
            int other;
            List<int> tiles = Matching(scratch, out other);
            UnityEngine.Sprite card = scratch.renderers[tiles[0]].sprite;
            // The first touch on a tile spends the card, grants 10 experience and swaps in a
            // scratched copy of the tile's sprite. Touching again keeps replacing it.
            game.Run(Touch(tiles[0]));
            UnityEngine.Sprite scratched = scratch.renderers[tiles[0]].sprite;
            game.Run(Touch(tiles[0]), Touch(tiles[1]));
            // A held touch replaces the tile's copy every frame: the replaced copy is freed, the card's own sprite is not.
            Assert.True(scratched == null && scratched.texture == null && card != null);
            Assert.Equal(0, game.Control.LoadNormalData().scratch);
            Assert.Equal(10, game.Inv.exp);
            Assert.Empty(game.Inv.all_skins);
            // The scratched spot is now transparent, but no skin has been given yet.
            Assert.True(scratch.renderers[tiles[0]].sprite.texture.GetPixel(50, 50).a == 0);
            // Scratching the third match awards the prize, and the later touch on the other tile
            // must not award it again, so exactly one skin is saved.
            game.Run(Touch(tiles[2]), "wait 0.5", Touch(other));
            Item prize = Game.Get<List<Item>>(scratch, "ToWinItems")[Game.Get<int[]>(scratch, "map")[tiles[0]]];
            Assert.Contains("Crimson Web", prize.name);
            Assert.Equal(prize.name, Assert.Single(game.Control.LoadNormalData().all_skins).name);
            Assert.True(scratch.PlayAgainButton.interactable);
            game.Run("press ScratchScript PlayAgain");
            Assert.Equal("ScratchChooseScene", GamePlayer.scene);
        }
    }

    [Fact]
    public void FreeCardsPayCardsAndCostNone()
    {
        using (var game = new Game(4).Profile())
        {
            // Card 8 costs no card, so the count stays 0 while it still grants experience. Right
            // after the last touch, the win animation is not yet showing.
            game.Run("load ScratchChooseScene", "press ScratchChooseScript ClickButton 8");
            var scratch = game.Script<ScratchScript>();
            int other;
            List<int> tiles = Matching(scratch, out other);
            string prize = Game.Get<List<Item>>(scratch, "ToWinItems")[Game.Get<int[]>(scratch, "map")[tiles[0]]].name;
            game.Run(Touch(tiles[0]), Touch(other), Touch(tiles[1]), Touch(tiles[2]));
            Assert.Equal(0, game.Inv.scratch);
            Assert.Equal(10, game.Inv.exp);
            Assert.False(scratch.WinAnimation.activeSelf);
            // PlayAgain on this card opens a new card in ScratchScene rather than going back to
            // the choose scene.
            game.Run("touch 0 0", "press ScratchScript PlayAgain");
            Assert.Equal("ScratchScene", GamePlayer.scene);

            scratch = game.Script<ScratchScript>();
            tiles = Matching(scratch, out other);
            prize = Game.Get<List<Item>>(scratch, "ToWinItems")[Game.Get<int[]>(scratch, "map")[tiles[0]]].name;
            game.Run(Touch(tiles[0]), Touch(tiles[1]), Touch(tiles[2]), "wait 0.2");
            Assert.True(scratch.WinAnimation.activeSelf);
            // Here the prize is extra cards, and the saved count equals the prize's multiplier,
            // such as 5 for freeas5x.
            Assert.Equal(new Dictionary<string, int> { { "freeas2x", 2 }, { "freeas5x", 5 }, { "freeas10x", 10 } }[prize], game.Control.LoadNormalData().scratch);
            game.Run("key escape");
            Assert.Equal("ScratchChooseScene", GamePlayer.scene);
        }
    }
}
