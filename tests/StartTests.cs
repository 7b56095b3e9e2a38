using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstLaunchGoesToProfileAndSavesNickname()
    {
        using (var game = new Game().Boot())
        {
            Assert.Equal("ProfileScene", GamePlayer.scene);
            game.Run("press ProfileScript ChooseAvatar 07", "type ProfileScript inputfield  Bob ", "press ProfileScript SaveButton");
            Assert.Equal("Menu", GamePlayer.scene);
            Assert.Equal("Bob", game.Inv.nick);
            Assert.Equal("07", game.Inv.avatar);
            game.Boot();
            Assert.Equal("Menu", GamePlayer.scene);
            Assert.Equal("Bob", game.Inv.nick);
        }
    }
}
