/*
 * Runs one scripted session from login to results and prints it to the console. Main first starts
 * the GameServer with account "7", then registers and loads scene 0, logs in and presses single
 * player. It then steps 600 frames, printing every new notification and one status line per 60
 * frames. At the end it lists the spawned players, entities and items, and any logged errors. Each
 * step depends on the one before: the UICaller and UIStuff exist only after the scene is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using TMPro;
using UnityEngine;

/// <summary>
/// Starts the game as the engine would: the scenes are registered and built in code, the
/// game-server stand-in runs, a logged-in player presses single player, and about ten seconds of
/// frames run while the UI is printed.
/// </summary>
public static class Program
{
    public static void Main()
    {
        using var server = new GameServer();
        server.Start();
        server.Accounts.Add("7");
        // Logs still end up in Host.Logs, which the last loop filters for lines that start with
        // Error or Exception.
        Host.EchoLogs = false;

        GameScenes.Register();
        Host.LoadScene(0);
        GameScenes.LogIn("Explorer");
        Console.WriteLine($"Scene: {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}; pressing Single Player");
        // FindObjectOfType gives the first UICaller it finds; if the loaded scene has none, this
        // line throws.
        UnityEngine.Object.FindObjectOfType<UICaller>().PlaySinglePlayerGame();

        // Where(seen.Add) keeps only notifications not printed before, because HashSet.Add returns
        // false for a duplicate. A notification lives five seconds (about 300 steps), so without
        // the set each one would print on every frame.
        var seen = new HashSet<TMP_Text>();
        for (int second = 1; second <= 10; second++)
        {
            for (int frame = 0; frame < 60; frame++)
            {
                Host.Step();
                foreach (var note in GameScenes.Notifications().Where(seen.Add))
                    Console.WriteLine($"  [{Time.time:0.00}s] notification: {note.text}");
            }
            // CommonVars.ourPlayer goes through Unity's bool conversion, so a missing or destroyed
            // player prints false instead of throwing.
            Console.WriteLine($"{second,2}s  scene: {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}; {UIStuff.playersListText.text}; " +
                              $"game started: {(CommonVars.ourPlayer ? CommonVars.ourPlayer.gameStarted : false)}; action text: \"{UIStuff.actionText.text}\"");
        }

        Console.WriteLine("Spawned:");
        foreach (var player in UnityEngine.Object.FindObjectsOfType<Player>())
            Console.WriteLine($"  player {player.username} (rank {player.rank}, hp {player.hp}) at {player.transform.position}");
        foreach (var entity in UnityEngine.Object.FindObjectsOfType<Entity>())
            Console.WriteLine($"  entity {entity.entityName} ({entity.myState}, hp {entity.hp}) at {entity.transform.position}");
        foreach (var item in UnityEngine.Object.FindObjectsOfType<Item>())
            Console.WriteLine($"  item {item.itemName}{(item.isExit ? " (exit to " + item.theLevelIWouldBringToOnLevel0 + ")" : "")} charge {item.charge} at {item.transform.position}");
        foreach (var line in Host.Logs.Where(l => l.StartsWith("Error") || l.StartsWith("Exception")))
            Console.WriteLine("  log: " + line);
    }
}
