/*
 * Drives the game through the engine in-process. Each test builds scenes with the example's
 * Program.AddScenes, loads one with a single Engine.Frame, then runs frames, clicks and waits and
 * checks where pieces, objects and tweens end up. Engine's lists and the kept DOTween runner are
 * static and shared, so the assembly attribute turns off parallel tests, and each Load replaces
 * the previous scene's objects. Puzzle and Place lay out a known board so that swaps, runs and
 * refills can be checked cell by cell, and Click maps cells to world points.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
    /// <summary>
    /// Repeat calls of AddScenes just overwrite the same scene entries. The one Frame builds the
    /// scene, wakes it and runs its first Start and Update.
    /// </summary>
    static void Load(string scene) {
        Program.AddScenes();
        SceneManager.LoadScene(scene);
        Engine.Frame();
    }

    /// <summary>
    /// Sums the absolute differences and wants under 0.01, since tweens land near their ends after
    /// whole frames, not exactly on them.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) {
        var d = expected - actual;
        Assert.True(Math.Abs(d.x) + Math.Abs(d.y) + Math.Abs(d.z) < 0.01f, $"expected {expected}, was {actual}");
    }

    [Fact]
    public void BoardStartsFullAndScalesIn() {
        Load("Puzzle");
        var board = GameObject.Find("Board").GetComponent<PuzzleBoard>();
        // This is 66 frames at the fixed 1/60 s, enough for the scale-in that the loop checks.
        Engine.Run(1.1f);
        for (int x = 0; x < 8; x++) {
            for (int y = 0; y < 8; y++) {
                var piece = board.board[x, y];
                Assert.True(piece != null);
                Assert.Equal(new Vector2(x, y), piece.position);
                // Cell (x, y) sits at local (x, -y), so rows run downward from y 0.
                Assert.Equal(new Vector3(x, -y, 0), piece.transform.localPosition);
                Near(new Vector3(1, 1, 1), piece.transform.localScale);
            }
        }
        // A first prefab two cells wide is passed over at the right edge.
        board.puzzlePiecePrefabs[0].width = 2;
        board.board[7, 0].Remove();
        board.SpawnBasicPuzzlePiece(new Vector2(7, 0));
        Assert.Equal(1, board.board[7, 0].width);
    }

    /// <summary>
    /// Lays the board out as (x + 2y) % 3 of the three Production prefabs, which holds no run, but for
    /// Production3 at (1, 7), then the given changes: swapping (2, 7) and (3, 7) lines up three in the bottom row.
    /// </summary>
    static PuzzleBoard Puzzle(params (int x, int y, int prefab)[] changes) {
        Load("Puzzle");
        var board = GameObject.Find("Board").GetComponent<PuzzleBoard>();
        for (int x = 0; x < 8; x++) {
            for (int y = 0; y < 8; y++) {
                // Row 7 reads 2, 2, 1, 2, 0 from x = 0, with the override at x = 1. Swapping (2,
                // 7) and (3, 7) gives 2, 2, 2, 1, a run at x 0 to 2. Elsewhere, neighbours across
                // differ by 1 and down by 2 mod 3.
                Place(board, x, y, x == 1 && y == 7 ? 2 : (x + 2 * y) % 3);
            }
        }
        foreach (var (x, y, prefab) in changes) {
            Place(board, x, y, prefab);
        }
        Engine.Run(1);
        return board;
    }

    static void Place(PuzzleBoard board, int x, int y, int prefab, int width = 1) {
        // Clone wakes the copy inside Instantiate, so its Awake runs before board and width are
        // set on the next lines.
        var piece = UnityEngine.Object.Instantiate(board.puzzlePiecePrefabs[prefab], board.transform, false);
        piece.board = board;
        piece.width = width;
        piece.MoveToPosition(new Vector2(x, y));
    }

    /// <summary>
    /// Row y sits at world -y under the board at the origin: cell (2, 7) is clicked at (2, -7).
    /// </summary>
    static void Click(int x, int y, int button = 0) => Engine.Click(x, -y, button);

    [Fact]
    public void ClickedNeighboursTradeCellsAndGlide() {
        var board = Puzzle();
        PuzzlePiece a = board.board[4, 0], b = board.board[5, 0];
        Click(4, 0);
        Click(5, 0);
        // The cells trade at once on the second click; the pieces then glide there during the 0.6
        // s run.
        Assert.Same(b, board.board[4, 0]);
        Assert.Same(a, board.board[5, 0]);
        Engine.Run(0.6f);
        Near(new Vector3(5, 0, 0), a.transform.localPosition);
        Near(new Vector3(4, 0, 0), b.transform.localPosition);
        Assert.False(board.Busy);
        // A two-wide piece is swapped neither way round.
        Place(board, 6, 2, 3, 2);
        PuzzlePiece wide = board.board[6, 2], left = board.board[5, 2];
        foreach (var (first, second) in new[] { (6, 5), (5, 6) }) {
            Click(first, 2);
            Click(second, 2);
            Engine.Run(1);
            Assert.Same(left, board.board[5, 2]);
            Assert.Same(wide, board.board[6, 2]);
            Assert.Same(wide, board.board[7, 2]);
        }
    }

    [Fact]
    public void RefusedSwapLeavesBothPiecesAndShakes() {
        var board = Puzzle();
        PuzzlePiece a = board.board[4, 0], b = board.board[5, 0], c = board.board[6, 0];
        Click(4, 0);
        // Cells 4 and 6 are not neighbours, so the swap is refused and a turns about z within 0.1
        // s. Then an unmovable b refuses a neighbour swap too, and a must end at x 4 with no
        // rotation.
        Click(6, 0);
        Engine.Run(0.1f);
        Assert.NotEqual(0, a.transform.eulerAngles.z);
        Engine.Run(0.5f);
        b.movable = false;
        Click(4, 0);
        Click(5, 0);
        Engine.Run(1);
        Assert.Same(a, board.board[4, 0]);
        Assert.Same(b, board.board[5, 0]);
        Assert.Same(c, board.board[6, 0]);
        Near(new Vector3(4, 0, 0), a.transform.localPosition);
        Near(new Vector3(0, 0, 0), a.transform.eulerAngles);
    }

    [Fact]
    public void RunOfThreeClearsScoresAndLeavesBreaks() {
        var board = Puzzle();
        // Breaks already in the scene are counted first, so only those this swap adds are checked.
        int breaks = Engine.objects.Count(o => o.name == "Break(Clone)");
        Click(2, 7);
        Click(3, 7);
        Engine.Run(0.6f);
        Assert.Equal(3ul, board.Score);
        Assert.Equal("Score: 3", GameObject.Find("Score Text").GetComponent<Text>().text);
        var added = Engine.objects.Where(o => o.name == "Break(Clone)").Skip(breaks).ToList();
        Assert.Equal(3, added.Count);
        for (int x = 0; x < 3; x++) {
            // Each break sits at its cleared cell, (x, -7), one unit further along z.
            Near(new Vector3(x, -7, 1), added[x].transform.position);
        }
        // A two-wide Production3 in the run is one piece and scores once.
        board = Puzzle();
        // Row 7 already holds 2 at x 0 and 1, so the two-wide piece covers both. The run still
        // spans x 0 to 2 but is two pieces, which scores 2.
        Place(board, 0, 7, 2, 2);
        Click(2, 7);
        Click(3, 7);
        Engine.Run(0.6f);
        Assert.Equal(2ul, board.Score);
    }

    [Fact]
    public void PiecesFallStoneLeavesAndBoardRefillsUntilSettled() {
        // The Stone at (0, 6) sits right above the run's first cell. The check stone == null
        // relies on Engine's rule that a destroyed object equals null.
        var board = Puzzle((0, 6, 3));
        var stone = board.board[0, 6];
        Click(2, 7);
        Click(3, 7);
        Engine.Run(1.2f);
        Assert.True(stone == null);
        Assert.Equal(3ul, board.Score);
        // 20 s is 1200 frames, time for the cascades and refills to settle.
        Engine.Run(20);
        Assert.False(board.Busy);
        for (int x = 0; x < 8; x++) {
            for (int y = 0; y < 8; y++) {
                Assert.True(board.board[x, y] != null);
            }
        }
        for (int x = 0; x < 8; x++) {
            for (int y = 0; y < 8; y++) {
                // InRun looks two cells right or down, so x and y stop below 6.
                Assert.False(x < 6 && InRun(board, x, y, 1, 0) || y < 6 && InRun(board, x, y, 0, 1));
            }
        }
        // Column 0's top three clear; the refill draws a 2 x 2 piece on most draws, which fits there nowhere.
        board = Puzzle((0, 0, 2));
        board.puzzlePiecePrefabs[0].spawnChanceWeight = 0.005f;
        board.puzzlePiecePrefabs[1].spawnChanceWeight = 1.666f;
        board.puzzlePiecePrefabs[1].width = board.puzzlePiecePrefabs[1].height = 2;
        var kept = new[] { board.board[1, 0], board.board[1, 1], board.board[0, 3], board.board[1, 3] };
        Click(0, 2);
        Click(1, 2);
        Engine.Run(3);
        Assert.All(kept, piece => Assert.True(piece != null));
    }

    static bool InRun(PuzzleBoard board, int x, int y, int dx, int dy) {
        var piece = board.board[x, y];
        // Stones are not matchable, so a line of them is not a run; other pieces match by
        // identifier.
        return piece.matchable && board.board[x + dx, y + dy].identifier == piece.identifier && board.board[x + 2 * dx, y + 2 * dy].identifier == piece.identifier;
    }

    [Fact]
    public void RightClickLogsPositionAndMiddleClickPrintsBoard() {
        Puzzle((0, 6, 3));
        var log = new StringWriter();
        Console.SetOut(log);
        // Buttons 1 and 2 reach the scripts only through OnMouseOver, since the engine calls
        // OnMouseDown for button 0 alone. The logged position has y positive again, and the board
        // prints as rows of P, with S for the Stone at (0, 6).
        Click(3, 2, 1);
        Click(0, 0, 2);
        var rows = Enumerable.Repeat("P P P P P P P P ", 8).ToArray();
        rows[6] = "S P P P P P P P ";
        Assert.Contains("Pos: (3.00, 2.00)", log.ToString());
        Assert.Contains(string.Join(Environment.NewLine, rows), log.ToString());
    }

    [Fact]
    public void SceneChangesOnlyToScenesInTheBuildSettings() {
        Load("Puzzle");
        var board = GameObject.Find("Board");
        var manager = GameObject.Find("Application Manager").GetComponent<ApplicationManager>();
        var log = new StringWriter();
        Console.SetOut(log);
        // An unknown name logs the build-settings error and leaves the board in place. A known one
        // replaces every unkept object, so the old board then equals null.
        manager.ChangeScene("Nowhere");
        Engine.Frame();
        Assert.Contains("'Nowhere' couldn't be loaded", log.ToString());
        Assert.Same(board, GameObject.Find("Board"));
        manager.ChangeScene("Basics");
        Engine.Frame();
        Assert.True(board == null);
        Assert.Null(GameObject.Find("Board"));
        // Cube A is built at x 0, so a nonzero x shows that Basics moved it during the frame that
        // loaded the scene.
        Assert.NotEqual(0, GameObject.Find("Cube A").transform.position.x);
    }

    [Fact]
    public void BackgroundEasesOutAndBackForever() {
        Load("Puzzle");
        var mover = GameObject.Find("Background").GetComponent<BackgroundMover>();
        var start = mover.transform.position;
        // Run rounds to whole frames, so this runs 179 frames, one short of the 3 s duration.
        Engine.Run(mover.duration - 1f / 60);
        Near(start + mover.end, mover.transform.position);
        Engine.Run(mover.duration);
        Near(start, mover.transform.position);
        Engine.Run(mover.duration / 4);
        // Being 0.0625 of the way a quarter through is InOutCubic's value, 4 × 0.25³; OutQuad, the
        // default ease, would give 0.4375.
        Near(start + mover.end * 0.0625f, mover.transform.position);
        // Engine.Show calls OnDrawGizmosSelected on every component, selected or not, so the
        // background's red sphere is in its output.
        Assert.Contains($"gizmo sphere {Color.red} at {mover.transform.position + mover.end} radius 1", Engine.Show());
    }

    [Fact]
    public void CubesMoveByOffsetAndBackForever() {
        Load("Basics");
        var cubes = new[] { GameObject.Find("Cube A").transform, GameObject.Find("Cube B").transform };
        // 59/60 s is 59 frames, which with the Load frame makes 60 since the scene was built.
        // Another second moves each cube by (2, -2, 0).
        Engine.Run(59f / 60);
        var away = cubes.Select(cube => cube.position).ToArray();
        Engine.Run(1);
        for (int i = 0; i < 2; i++) {
            Near(away[i] - new Vector3(-2, 2, 0), cubes[i].position);
        }
        Engine.Run(3);
        for (int i = 0; i < 2; i++) {
            Near(away[i], cubes[i].position);
        }
    }

    [Fact]
    public void SequenceRisesTurnsSquashesSlidesAndYoyosHome() {
        Load("Sequences");
        var target = GameObject.Find("Target").transform;
        // The target is checked after 59 frames, then 60 more, then 420 more, when the yoyo has
        // brought it home.
        Engine.Run(59f / 60);
        Near(new Vector3(3, 2, 0), target.position);
        Near(new Vector3(0, 135, 0), target.eulerAngles);
        Near(new Vector3(1, 1, 1), target.localScale);
        Engine.Run(1);
        Near(new Vector3(4, 2, 0), target.position);
        Near(new Vector3(1, 0.2f, 1), target.localScale);
        Engine.Run(7);
        Near(new Vector3(0, 0, 0), target.position);
        Near(new Vector3(0, 0, 0), target.eulerAngles);
        Near(new Vector3(1, 1, 1), target.localScale);
    }

    [Fact]
    public void LogoShakesWithinFifteenDegreesAndReturnsEachLoop() {
        Load("Puzzle");
        var logo = GameObject.Find("Logo").GetComponent<Wiggle>();
        float largest = 0;
        // Checks come at frames 59 and 119 after the Load frame, where each one-second loop should
        // have brought the rotation back to 0.
        for (int frame = 1; frame < 120 * logo.duration; frame++) {
            Engine.Frame();
            largest = Math.Max(largest, Math.Abs(logo.transform.eulerAngles.z));
            if (frame % (60 * logo.duration) == 59) {
                Near(new Vector3(0, 0, 0), logo.transform.eulerAngles);
            }
        }
        Assert.InRange(largest, 1, 15);
    }
}
