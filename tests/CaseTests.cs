/*
 * Drives the case screens through typed commands and checks scene changes, the timed spin, and
 * what each open adds to the inventory. Every test boots a fresh profile, runs commands in order,
 * and then reads the shared GlobalControl state. Reachable flattens a catalogue's tier lists, so a
 * won skin can be matched by id against the catalogue its case type should draw from.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class CaseTests
{
    /// <summary>
    /// Concatenates the nine tier lists in order. A null tier is skipped instead of making
    /// SelectMany throw.
    /// </summary>
    static List<Item> Reachable(Skins skins)
    {
        return new[] { skins.grey_skins, skins.lightblue_skins, skins.blue_skins, skins.pink_skins, skins.purple_skins, skins.red_skins, skins.gold_skins, skins.knife_skins, skins.mystic_skins }
            .Where(list => list != null).SelectMany(list => list).ToList();
    }

    [Fact]
    public void SpecialCasesChooseTheCaseType()
    {
        using (var game = new Game().Profile())
        {
            // The first Back press comes right after loading and is expected to be ignored. After
            // a 0.3 s wait, the same press leaves to ToolsScene.
            game.Run("load SpecialCasesScene", "press SpecialCasesScript BackButton");
            Assert.Equal("SpecialCasesScene", GamePlayer.scene);
            game.Run("wait 0.3", "press SpecialCasesScript BackButton");
            Assert.Equal("ToolsScene", GamePlayer.scene);
            // Choosing a case both stores its type on GlobalControl and moves to CaseScene.
            game.Run("load SpecialCasesScene", "press SpecialCasesScript ChangeScene awp");
            Assert.Equal("awp", game.Control.case_type);
            Assert.Equal("CaseScene", GamePlayer.scene);
            game.Run("load SpecialCasesScene", "key escape");
            Assert.Equal("ToolsScene", GamePlayer.scene);
        }
    }

    [Fact]
    public void OpeningSpinsThenAddsTheWonSkin()
    {
        using (var game = new Game().Profile())
        {
            // Escape and Back are pressed while the reel is still spinning. The asserts below
            // expect both to be ignored, and expect the exp from opening to be counted at once,
            // before any skin is added.
            game.Run("load SpecialCasesScene", "press SpecialCasesScript ChangeScene pistols", "press CaseScript Open", "key escape", "press CaseScript BackButton");
            var cases = game.Script<CaseScript>();
            Assert.Equal("CaseScene", GamePlayer.scene);
            Assert.False(cases.WinCasePanel.activeSelf);
            Assert.Empty(game.Inv.all_skins);
            Assert.Equal(2, game.Inv.exp);
            // After six seconds the spin has ended: the win panel shows, exactly one skin was
            // added, it comes from the pistols catalogue, and it is already written to the save
            // file.
            game.Run("wait 6");
            Assert.True(cases.WinCasePanel.activeSelf);
            Item won = Assert.Single(game.Inv.all_skins);
            Assert.Contains(Reachable(game.Control.skins_pistols), x => x.id == won.id);
            Assert.Single(game.Control.LoadNormalData().all_skins);
            // With case_type still pistols, Back returns to the special-cases menu. Switching to
            // normal makes Escape return to ToolsScene instead.
            game.Run("press CaseScript ConfirmWin", "press CaseScript BackButton");
            Assert.Equal("SpecialCasesScene", GamePlayer.scene);
            game.Control.case_type = "normal";
            game.Run("load CaseScene", "key escape");
            Assert.Equal("ToolsScene", GamePlayer.scene);
        }
    }

    [Fact]
    public void UnlockedReelsWinOneSkinEach()
    {
        using (var game = new Game().Profile())
        {
            // With both extra reels unlocked, one open is expected to give three skins, one per
            // reel.
            game.Inv.unlock1 = game.Inv.unlock2 = true;
            game.Run("load CaseScene", "press CaseScript Open", "wait 6");
            Assert.Equal(3, game.Inv.all_skins.Count);
        }
    }

    [Fact]
    public void FourKnifesMakesTheNextOpenWinAKnife()
    {
        using (var game = new Game().Profile())
        {
            // FourKnifes prints the rewarded-video line and arms a one-shot flag. The open that
            // follows must draw from the normal catalogue's knife tier and clear four_knifes
            // again.
            game.Run("load CaseScene", "press CaseScript FourKnifes", "press CaseScript Open", "wait 6");
            Assert.Contains("rewarded video knifes", game.output.ToString());
            Assert.Contains(game.Control.skins.knife_skins, x => x.id == game.Inv.all_skins[0].id);
            Assert.False(Game.Get<bool>(game.Script<CaseScript>(), "four_knifes"));
        }
    }

    [Fact]
    public void EachCaseTypeDrawsFromItsOwnCatalogue()
    {
        // Seed 7 fixes the draws. One inventory collects all ten opens, so the newest skin is the
        // last entry.
        using (var game = new Game(7).Profile())
        {
            var catalogues = new Dictionary<string, Skins>
            {
                { "normal", game.Control.skins }, { "pistols", game.Control.skins_pistols }, { "smg", game.Control.skins_smg },
                { "heavy", game.Control.skins_heavy }, { "awp", game.Control.skins_awp }, { "rifles", game.Control.skins_rifles },
                { "hydra", game.Control.skins_hydra }, { "stickers", game.Control.skins_stickers }, { "grafiti", game.Control.skins_graffiti },
                { "spectrum2", game.Control.skins_spectrum2 }
            };
            foreach (var pair in catalogues)
            {
                game.Control.case_type = pair.Key;
                game.Run("load CaseScene", "press CaseScript Open", "wait 6");
                Item won = game.Inv.all_skins.Last();
                Assert.True(Reachable(pair.Value).Any(x => x.id == won.id), pair.Key + " " + won.name + " " + game.Inv.all_skins.Count);
                // Besides coming from its own catalogue, each won skin must also match a
                // normal-catalogue entry by both name and value.
                Assert.Contains(game.Control.skins.all_skins, x => x.name == won.name && x.value == won.value);
            }
            // Ten case types with no unlocked reels add one skin each.
            Assert.Equal(10, game.Inv.all_skins.Count);
        }
    }
}
