/*
 * Tests startup and the menu-side screens: first launch, profile editing, the consent panel, menu
 * buttons with ads, the rate prompt and the inventory. Boot restarts the game from saved data, so
 * the tests use it to check what persists and what each launch shows. Profile starts from an
 * existing profile, where the nickname is "Alice" and the avatar is "03".
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstLaunchGoesToProfileAndProgressSurvivesARestart()
    {
        // With no save, the first boot opens the profile scene. Saving an avatar and a nickname
        // leads to the menu, and a second Boot goes straight to the menu with both kept.
        using (var game = new Game().Boot())
        {
            Assert.Equal("ProfileScene", GamePlayer.scene);
            game.Run("press ProfileScript ChooseAvatar 07", "type ProfileScript inputfield  Bob ", "press ProfileScript SaveButton");
            Assert.Equal("Menu", GamePlayer.scene);
            Assert.Equal("07", game.Inv.avatar);
            game.Boot();
            Assert.Equal("Menu", GamePlayer.scene);
            Assert.Equal("Bob", game.Inv.nick);
        }
    }

    [Fact]
    public void GdprPanelShowsUntilAccepted()
    {
        using (var game = new Game().Profile())
        {
            var gdpr = game.Script<GPDR>();
            // The consent panel shows on launch, and Details swaps its text for the details view.
            game.Run("wait 0.1");
            Assert.True(gdpr._panel.activeSelf);
            game.Run("press GPDR Details");
            Assert.True(gdpr.DetailsPanel.activeSelf);
            Assert.False(gdpr.GPDRText.activeSelf);
            game.Run("press GPDR AcceptGPDR");
            Assert.False(gdpr._panel.activeSelf);
            // Once consent is accepted, a restart makes no web request and does not show the panel
            // again.
            Assert.DoesNotContain("Web request", game.Boot().Run("wait 0.1"));
            Assert.False(game.Script<GPDR>()._panel.activeSelf);
            Assert.Contains("Quit", game.Run("press GPDR ExitButtonClick"));
            Assert.True(Application.quit);
        }
    }

    [Fact]
    public void ProfileMarksTheAvatarAndNeedsANickname()
    {
        using (var game = new Game().Profile())
        {
            game.Run("press MenuScript ProfileClick", "wait 0.3", "press MenuScript ProfileClick");
            Assert.Equal("ProfileScene", GamePlayer.scene);
            Assert.Equal("Alice", game.Script<ProfileScript>().inputfield.text);
            // The current avatar is tinted green. Choosing another one moves the tint to it.
            Assert.Equal(Color.green, GameObject.Find("avatar-03").GetComponent<Image>().color);
            game.Run("press ProfileScript ChooseAvatar 11");
            Assert.Equal(Color.white, GameObject.Find("avatar-03").GetComponent<Image>().color);
            Assert.Equal(Color.green, GameObject.Find("avatar-11").GetComponent<Image>().color);
            // Saving with an empty nickname stays on the profile scene and keeps the old avatar.
            game.Run("type ProfileScript inputfield", "press ProfileScript SaveButton");
            Assert.Equal("ProfileScene", GamePlayer.scene);
            Assert.Equal("03", game.Inv.avatar);
            game.Run("key escape");
            Assert.Equal("Menu", GamePlayer.scene);
        }
    }

    [Fact]
    public void MenuButtonsAndAds()
    {
        using (var game = new Game().Profile())
        {
            var menu = game.Script<MenuScript>();
            game.Run("press MenuScript AudioClick");
            Assert.True(game.Control.block_audio);
            Assert.Equal(menu.MuteAudio[1], menu.ButtonSprite.sprite);
            game.Run("press MenuScript AudioClick");
            Assert.Equal(menu.MuteAudio[0], menu.ButtonSprite.sprite);
            Assert.Contains("OpenURL https://www.facebook.com/", game.Run("press MenuScript FacebookClick"));
            // Pushing counter past ad makes the next scene change show an interstitial. The
            // counter then resets to 0, and ad is drawn again between 9 and 13.
            game.Control.counter = game.Control.ad + 1;
            Assert.Contains("Ad: interstitial", game.Run("press MenuScript ChangeScene ToolsScene", "load Menu"));
            Assert.Equal(0, game.Control.counter);
            Assert.InRange(game.Control.ad, 9, 13);
        }
    }

    [Fact]
    public void RatePromptOnceTheInventoryIsWorth30000()
    {
        using (var game = new Game().Profile())
        {
            Assert.False(game.Script<MenuScript>().MessagePanel.activeSelf);
            // Four Diamondbacks bring the inventory to the 30000 worth in the test's name. Loading
            // the menu does not show the prompt, but the next Boot does.
            game.Inv.all_skins.AddRange(Enumerable.Repeat(game.Skin("Diamondback"), 4));
            game.Control.SaveData();
            game.Run("load Menu");
            Assert.False(game.Script<MenuScript>().MessagePanel.activeSelf);
            game.Boot();
            var menu = game.Script<MenuScript>();
            Assert.True(menu.MessagePanel.activeSelf);
            // Button 1 opens the second panel and button 2 opens the store page. After that the
            // prompt does not come back on later boots.
            game.Run("press MenuScript ButtonClick 1");
            Assert.True(menu.MessagePanel2.activeSelf);
            Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=", game.Run("press MenuScript ButtonClick 2"));
            Assert.False(menu.MessagePanel2.activeSelf);
            game.Boot();
            Assert.False(game.Script<MenuScript>().MessagePanel.activeSelf);
        }
    }

    [Fact]
    public void InventoryPagesDetailsAndReset()
    {
        using (var game = new Game().Profile())
        {
            game.Inv.all_skins.AddRange(game.Control.skins.all_skins.Take(40).Select(x => new Item(x)));
            // The first page lists 35 of the 40 skins, and the total is their summed value in
            // dollars. The first click, made straight after loading, opens no details.
            game.Run("press MenuScript ChangeScene InventoryScene", "press InventoryButton:2 Button_Click");
            var inventory = game.Script<InventoryScript>();
            Assert.Equal("35/40 skins", inventory.count_skins.text);
            Assert.Equal("Total: $" + (game.Inv.all_skins.Sum(x => x.value) / 100.0).ToString("0.00"), inventory.total_value.text);
            Assert.False(inventory.SkinPanel.activeSelf);
            game.Run("wait 0.3", "press InventoryButton:2 Button_Click");
            Assert.True(inventory.SkinPanel.activeSelf);
            Assert.Equal(game.Inv.all_skins[2].name, inventory.skin_text.text);
            // Pressing tile 35, the plus tile, shows all 40, and with everything listed no plus
            // tile remains.
            game.Run("press InventoryScript OKButton", "press InventoryButton:35 Button_Click");
            Assert.Equal("40/40 skins", inventory.count_skins.text);
            Assert.Null(GameObject.Find("plus"));
            // Reset asks first. Cancel keeps every skin, while Ok empties the inventory and
            // returns to the menu.
            game.Run("press InventoryScript ResetButton", "press InventoryScript Cancel");
            Assert.Equal(40, game.Inv.all_skins.Count);
            game.Run("press InventoryScript ResetButton", "press InventoryScript Ok");
            Assert.Empty(game.Inv.all_skins);
            Assert.Equal("Menu", GamePlayer.scene);
            game.Run("load InventoryScene", "press InventoryScript BackButton");
            Assert.Equal("Menu", GamePlayer.scene);
            game.Run("load InventoryScene", "key escape");
            Assert.Equal("Menu", GamePlayer.scene);
        }
    }
}
