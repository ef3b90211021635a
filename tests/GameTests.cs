using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
    static void Load(string scene) {
        Program.AddScenes();
        SceneManager.LoadScene(scene);
        Engine.Frame();
    }

    static void Near(Vector3 expected, Vector3 actual) {
        var d = expected - actual;
        Assert.True(Math.Abs(d.x) + Math.Abs(d.y) + Math.Abs(d.z) < 0.01f, $"expected {expected}, was {actual}");
    }

    [Fact]
    public void BoardStartsFullAndScalesIn() {
        Load("Puzzle");
        var board = GameObject.Find("Board").GetComponent<PuzzleBoard>();
        Engine.Run(1.1f);
        for (int x = 0; x < 8; x++) {
            for (int y = 0; y < 8; y++) {
                var piece = board.board[x, y];
                Assert.True(piece != null);
                Assert.Equal(new Vector2(x, y), piece.position);
                Assert.Equal(new Vector3(x, -y, 0), piece.transform.localPosition);
                Near(new Vector3(1, 1, 1), piece.transform.localScale);
            }
        }
    }
}
