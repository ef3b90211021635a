// The start: does the host's part for the game's scripts. It builds the three scenes of the build settings
// as the engine would load them, loads Puzzle, and takes typed commands, one a line, until the input ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
    public static void AddScenes() {
        // Engine.Load runs this lambda with loading set, so AddComponent wakes nothing yet. Awake
        // runs on every new component only after the whole scene is built, so the fields set below
        // are in place before any script wakes.
        Engine.AddScene("Puzzle", () => {
            AddApplicationManager();
            new GameObject("Score Text").AddComponent<Text>().text = "Score: 0";
            var board = new GameObject("Board").AddComponent<PuzzleBoard>();
            board.width = board.height = 8;
            // The one Break object returned here goes to all four pieces, so they share the same
            // prefab.
            var breakPrefab = Engine.Prefab("Break");
            board.puzzlePiecePrefabs = new List<PuzzlePiece> {
                Piece("Production1", breakPrefab), Piece("Production2", breakPrefab), Piece("Production3", breakPrefab), Piece("Stone", breakPrefab)
            };
            // Index 3 is Stone, the fourth entry above, so these two lines depend on the list's
            // order.
            board.puzzlePiecePrefabs[3].matchable = false;
            board.puzzlePiecePrefabs[3].spawnChanceWeight = 0.2f;
            var background = new GameObject("Background").AddComponent<BackgroundMover>();
            // (3.5, -3.5) is the middle of the 8 x 8 board, whose cells the tests find at x 0 to 7
            // and y 0 to -7 under a board at the origin.
            background.transform.position = new Vector3(3.5f, -3.5f, 10);
            background.end = new Vector3(0, 1, 0);
            background.duration = 3;
            var logo = new GameObject("Logo").AddComponent<Wiggle>();
            logo.transform.position = new Vector3(3.5f, 2, 0);
            logo.duration = 1;
            new GameObject("Mouse Manager").AddComponent<MouseManager>();
        });
        Engine.AddScene("Basics", () => {
            AddApplicationManager();
            var basics = new GameObject("Basics").AddComponent<Basics>();
            basics.cubeA = new GameObject("Cube A").transform;
            basics.cubeB = new GameObject("Cube B").transform;
            basics.cubeB.position = new Vector3(2, 0, 0);
        });
        Engine.AddScene("Sequences", () => {
            AddApplicationManager();
            new GameObject("Sequences").AddComponent<Sequences>().target = new GameObject("Target").transform;
        });
    }

    /// <summary>
    /// Every scene gets this object, and Main's scene command finds it by this exact name.
    /// </summary>
    static void AddApplicationManager() => new GameObject("Application Manager").AddComponent<ApplicationManager>();

    /// <summary>
    /// The prefab is outside Engine.objects, so AddComponent here wakes nothing; copies are woken
    /// when Instantiate clones them.
    /// </summary>
    static PuzzlePiece Piece(string identifier, GameObject breakPrefab) {
        var piece = Engine.Prefab(identifier).AddComponent<PuzzlePiece>();
        piece.identifier = identifier;
        piece.breakPrefab = breakPrefab;
        return piece;
    }

    static void Main() {
        AddScenes();
        // LoadScene only records the name. The Frame after it builds and wakes the scene and runs
        // its first Start and Update before any command is read.
        SceneManager.LoadScene("Puzzle");
        Engine.Frame();
        for (string line; (line = Console.ReadLine()) != null;) {
            // Empty entries are dropped, so extra spaces don't shift the arguments. A blank line
            // gives no words, which the empty case ignores.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words.Length > 0 ? words[0] : "") {
                case "click":
                    // A button other than 0 skips OnMouseDown and calls only OnMouseOver on the
                    // hit object. The frame runs even when nothing is hit.
                    Engine.Click(Number(words[1]), Number(words[2]), words.Length > 3 ? int.Parse(words[3]) : 0);
                    break;
                case "wait":
                    // Engine.Run rounds seconds × 60 to whole frames: wait 0.5 runs 30 frames, and
                    // wait 0.001 runs none.
                    Engine.Run(Number(words[1]));
                    break;
                case "show":
                    Console.Write(Engine.Show());
                    break;
                case "scene":
                    GameObject.Find("Application Manager").GetComponent<ApplicationManager>().ChangeScene(words[1]);
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("Commands: click X Y [BUTTON], wait SECONDS, show, scene NAME");
                    break;
            }
        }
    }

    /// <summary>
    /// The invariant culture makes 0.5 parse the same whatever the machine's locale; text that is
    /// not a number throws a FormatException.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
}
