/*
 * Points the player at a fresh temporary save folder and a chosen seed, boots it, feeds it text
 * commands, and captures everything written to Console. Tests run one at a time because console
 * output, environment variables and the GlobalControl singleton are shared by the whole process.
 * The helpers read that singleton, find scene objects, and read private fields by reflection.
 * Dispose restores standard output and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the player on a fresh save folder and runs typed commands, keeping what it prints.</summary>
public class Game : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps each test's save files apart.
    /// </summary>
    public readonly string data = Path.Combine(Path.GetTempPath(), "skins-test-" + Guid.NewGuid().ToString("N"));
    public StringWriter output = new StringWriter();

    public Game(int seed = 1)
    {
        // Set in the constructor, before Boot, so both values are in place when the player starts.
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        Environment.SetEnvironmentVariable("GAME_SEED", seed.ToString());
        Console.SetOut(output);
    }

    public GlobalControl Control { get { return GlobalControl.Instance; } }
    public Inventory Inv { get { return GlobalControl.Instance.inventory; } }

    /// <summary>Boots the player, as its start command does.</summary>
    public Game Boot()
    {
        GamePlayer.Boot();
        return this;
    }

    /// <summary>Boots with a saved profile, so the menu stays up.</summary>
    public Game Profile(string nick = "Alice")
    {
        Directory.CreateDirectory(data);
        // Writes a minimal save holding only nick and avatar, so boot finds an existing profile.
        File.WriteAllText(Path.Combine(data, "inventory.blt"), "{\"nick\":\"" + nick + "\",\"avatar\":\"03\"}");
        return Boot();
    }

    public string Run(params string[] commands)
    {
        // Remembers where the output stood, so only text printed by these commands is returned.
        int start = output.ToString().Length;
        foreach (string command in commands) GamePlayer.Execute(command);
        return output.ToString().Substring(start);
    }

    public Item Skin(string name)
    {
        return new Item(Control.skins.all_skins.First(x => x.name.Contains(name)));
    }

    public T Script<T>() where T : UnityEngine.Object
    {
        // First throws if no object of the type is loaded.
        return (T)UnityEngine.Object.FindObjectsOfType(typeof(T)).First();
    }

    public static T Get<T>(object target, string field)
    {
        // Reads public or private instance fields. A wrong name makes GetField return null, and
        // the call then throws NullReferenceException.
        return (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);
    }

    public void Dispose()
    {
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }
}
