/*
 * Runs the scene in a terminal. A background thread feeds typed or piped characters into a
 * concurrent queue, MainScene is registered and loaded, and the loop steps the engine at 60 frames
 * a second until Engine.quit is set. Each frame passes at most one key to the engine, and a status
 * line is printed on a state change or once per game second.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: loads MainScene and runs frames in real time, 60 a second. Keys come from the terminal or
/// piped stdin: Space jumps, f dashes (Fire1), Esc pauses, goes back or quits.
/// </summary>
public static class Program {
    public static void Main() {
        var keys = new ConcurrentQueue<char>();
        // A background thread doesn't keep the process alive after Main returns. Piped input is
        // read until end of stream (-1); terminal input is read one key at a time without echo.
        new Thread(() => {
            if (Console.IsInputRedirected)
                for (int c; (c = Console.In.Read()) != -1;) keys.Enqueue((char)c);
            else
                while (true) keys.Enqueue(Console.ReadKey(true).KeyChar);
        }) { IsBackground = true }.Start();

        Engine.AddScene("MainScene", MainScene.Build);
        SceneManager.LoadScene("MainScene");

        var clock = Stopwatch.StartNew();
        string lastState = null;
        float nextStatus = 0;
        for (long frame = 1; !Engine.quit; frame++) {
            if (keys.TryDequeue(out char c)) {
                if (c == ' ') Engine.Press(KeyCode.Space);
                else if (c == 27) Engine.Press(KeyCode.Escape);
                else if (char.IsLetter(c)) Engine.Press(KeyCode.A + (char.ToLower(c) - 'a'));
            }
            Engine.Step();

            GameManager gm = UnityEngine.Object.FindObjectOfType<GameManager>();
            bool changed = gm && gm.gameState.ToString() != lastState;
            if (changed || gm && Time.time >= nextStatus) {
                lastState = gm.gameState.ToString();
                // The next periodic line comes at the next whole second, e.g. 2.3 gives 3.
                nextStatus = Mathf.Floor(Time.time) + 1;
                Player player = UnityEngine.Object.FindObjectOfType<Player>();
                int lives = gm.livesUIParent.GetComponentsInChildren<Animator>().Count(a => !a.GetBool("Lost"));
                Console.WriteLine($"[{Time.time,6:F1}s] {gm.gameState,-12} score {gm.scoreText.text,-8} coins {gm.coinsText.text,-4} lives {lives} knight {player.transform.position}");
                if (changed && gm.gameState == GameManager.GameState.GameOverMenu)
                    Console.WriteLine(gm.gameOverUI.GetComponentInChildren<Text>().text);
            }

            // Frame n is due at n * 1000 / 60 ms, e.g. frame 3 at 50 ms; with 42 ms elapsed it
            // sleeps 8 ms. When the loop is behind, wait isn't positive, so frames run back to
            // back until they catch up.
            int wait = (int)(frame * 1000 / 60 - clock.ElapsedMilliseconds);
            if (wait > 0) Thread.Sleep(wait);
        }
    }
}
