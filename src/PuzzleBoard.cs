/*
 * Runs a match-three grid. It fills a width by height array of pieces by weighted random draws and
 * lets the player swap neighbouring single-cell pieces. It then repeatedly clears runs of three or
 * more, drops pieces down, removes stones in the bottom row and refills empty cells. Row zero is
 * the top and y grows downward, which falls and spawns rely on. Pieces report animations through
 * RegisterBusyPiece and UnregisterBusyPiece, and UpdateBoard waits for that busy list to empty
 * between stages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleBoard : MonoBehaviour {
    public int width;
    public int height;
    public List<PuzzlePiece> puzzlePiecePrefabs;

    /// <summary>
    /// Backing value for Score; assigning it directly skips the score text update that the Score
    /// setter performs.
    /// </summary>
    public ulong score;

    /// <summary>
    /// True while any piece is registered as moving; SwapPieces refuses work and UpdateBoard waits
    /// while it holds.
    /// </summary>
    public bool Busy {
        get { return busyPieces.Count > 0; }
    }

    public ulong Score {
        get {
            return score;
        }
        private set {
            score = value;
            scoreText.text = "Score: " + score;
        }
    }

    /// <summary>
    /// Indexed [x, y] with y = 0 as the top row; a piece covering several cells is stored in each
    /// of them.
    /// </summary>
    public PuzzlePiece[,] board;

    /// <summary>
    /// Holds the first clicked piece until a second, different piece is clicked.
    /// </summary>
    PuzzlePiece selectedPuzzlePiece;
    /// <summary>
    /// May hold one piece several times; each registration needs its own UnregisterBusyPiece call
    /// before Busy turns false.
    /// </summary>
    List<PuzzlePiece> busyPieces = new List<PuzzlePiece>();

    /// <summary>
    /// Sum of every prefab's spawnChanceWeight; each spawn draws a number between zero and this
    /// total.
    /// </summary>
    float totalSpawnChanceWeight;

    public Text scoreText;

    private void Awake() {
        // The Score setter writes to this label, found by the object name Score Text.
        scoreText = GameObject.Find("Score Text").GetComponent<Text>();
    }

    void Start() {
        //Calculate total spawn chance weight
        foreach(var puzzlePiecePrefab in puzzlePiecePrefabs) {
            // Weights must be summed before the first spawn below, or every draw would be made
            // against a total of zero.
            totalSpawnChanceWeight += puzzlePiecePrefab.spawnChanceWeight;
        }


        //Initialize board
        board = new PuzzlePiece[width, height];
        for(int i = 0; i < width; i++) {
            for(int j = 0; j < height; j++) {
                // Cells already covered by an earlier multi-cell piece are not null and are
                // skipped.
                if(board[i, j] == null) {
                    SpawnBasicPuzzlePiece(new Vector2(i, j));
                }
            }
        }
    }

    /// <summary>
    /// Fills a cell in the top two rows for SpawnNewPieces. Example: at (3, 1) a prefab of height 2
    /// gives 1 + 2 &gt; 2 and is redrawn, while one of height 1 is kept if its cells are empty.
    /// </summary>
    public void SpawnBasicPuzzlePieceAtTop(Vector2 _position) {
        PuzzlePiece prefabToSpawn = null;
        bool takesExistingSpace = false;
        int i = 0;
        // Redraws until the piece fits across the width, within the first two rows and in empty
        // cells, giving up after 1000 tries.
        while(prefabToSpawn == null || takesExistingSpace || _position.x + prefabToSpawn.width > width || _position.y + prefabToSpawn.height > 2) {
            // Weighted pick: with weights 0.5, 0.3 and 0.2, a draw of 0.65 passes the first sum of
            // 0.5 and stops at 0.8, choosing the second prefab.
            float spawnChance = Random.Range(0.0f, totalSpawnChanceWeight);
            float sum = 0.0f;
            i++;

            foreach(var puzzlePiecePrefab in puzzlePiecePrefabs) {
                sum += puzzlePiecePrefab.spawnChanceWeight;
                if(spawnChance <= sum) {
                    prefabToSpawn = puzzlePiecePrefab;
                    break;
                }
            }
            takesExistingSpace = false;
            // These bounds stop the scan at the board edge so indexing stays inside the array;
            // prefabs reaching past the edge are refused by the loop condition instead.
            for(int k = 0; k < prefabToSpawn.width && _position.x + k < width; k++) {
                for(int l = 0; l < prefabToSpawn.height && _position.y + l < height; l++) {
                    takesExistingSpace |= board[(int)_position.x + k, (int)_position.y + l] != null;
                }
            }

            // After more than 1000 draws the loop exits and the last drawn prefab is placed as
            // drawn.
            if(i > 1000) {
                break;
            }
        }

        // Created under the board without keeping its world position; since it has no position
        // yet, MoveToPosition snaps it into its cells.
        PuzzlePiece puzzlePiece = Instantiate(prefabToSpawn, transform, false);
        puzzlePiece.board = this;
        puzzlePiece.MoveToPosition(_position);
    }

    /// <summary>
    /// Fills a cell anywhere on the board, trying up to 1000 draws; each draw either yields a
    /// prefab that fits inside the board over empty cells or is discarded.
    /// </summary>
    public void SpawnBasicPuzzlePiece(Vector2 _position) {
        PuzzlePiece prefabToSpawn = null;
        for(int i = 0; i < 1000 && prefabToSpawn == null; i++) {
            float spawnChance = Random.Range(0.0f, totalSpawnChanceWeight);
            float sum = 0.0f;
            bool takesExistingSpace = false;
            foreach(var puzzlePiecePrefab in puzzlePiecePrefabs) {
                sum += puzzlePiecePrefab.spawnChanceWeight;
                // A drawn prefab that does not fit here is discarded and redrawn.
                if(spawnChance <= sum && (_position.x + puzzlePiecePrefab.width > width || _position.y + puzzlePiecePrefab.height > height)) {
                    break;
                }
                // Occupancy is tested only after the bounds test above, so every indexed cell lies
                // inside the array.
                if(spawnChance <= sum) {
                    for(int k = 0; k < puzzlePiecePrefab.width; k++) {
                        for(int l = 0; l < puzzlePiecePrefab.height; l++) {
                            if (board[(int)_position.x + k, (int)_position.y + l] != null) {
                                takesExistingSpace = true;
                                break;
                            }
                        }
                        if(takesExistingSpace) {
                            break;
                        }
                    }

                    if (!takesExistingSpace) {
                        prefabToSpawn = puzzlePiecePrefab;
                    }
                    // The foreach stops at the first prefab whose running weight reaches the draw,
                    // whether or not that prefab was accepted.
                    break;
                }
            }
        }
        PuzzlePiece puzzlePiece = Instantiate(prefabToSpawn, transform, false);
        puzzlePiece.board = this;
        puzzlePiece.MoveToPosition(_position);
    }

    /// <summary>
    /// Clicking the selected piece again keeps it selected; any other piece triggers a swap attempt
    /// and clears the selection, even when the swap is refused.
    /// </summary>
    public void SelectPuzzlePiece(PuzzlePiece _piece) {
        if(selectedPuzzlePiece == null) {
            selectedPuzzlePiece = _piece;
        } else {
            if(_piece != selectedPuzzlePiece) {
                SwapPieces(selectedPuzzlePiece, _piece);
                selectedPuzzlePiece = null;
            }
        }
    }

    public void SwapPieces(PuzzlePiece _piece1, PuzzlePiece _piece2) {
        // Nothing happens while pieces are still moving. A distance of at most 1 admits only
        // orthogonal neighbours, since diagonal cells lie about 1.41 apart.
        if(!Busy) {
            Debug.Log(Vector2.Distance(_piece1.position, _piece2.position));
            if(_piece1.movable && _piece2.movable && Vector2.Distance(_piece1.position, _piece2.position) <= 1) {
                _piece1.Swap(_piece2);
            } else {
                _piece1.MoveFailed();
                _piece2.MoveFailed();
            }
            // A board pass also follows a refused swap; it first waits for the swap animations to
            // finish.
            StartCoroutine(UpdateBoard());
        }
    }

    /// <summary>
    /// Each pass waits for animations, clears matches, then applies falls. If anything matched or
    /// fell, it removes bottom-row stones and starts a new pass. Otherwise it spawns into empty
    /// cells and starts a new pass only if something spawned. Passes stop once nothing matches,
    /// falls or spawns.
    /// </summary>
    public IEnumerator UpdateBoard() {
        while(Busy) {
            yield return null;
        }

        bool changesPerformed = CheckMatches();
        if(changesPerformed) {
            for(int i = 0; i < width; i++) {
                for(int j = 0; j < height; j++) {
                    if(board[i, j] != null) {
                        if(board[i, j].matchedHorizontally || board[i, j].matchedVertically) {
                            if(board[i, j].identifier == "Production1" || board[i, j].identifier == "Production2" || board[i, j].identifier == "Production3") {
                                // Only pieces with these three identifiers add to the score; other
                                // matched pieces are removed without scoring.
                                Score++;
                            }
                            // Remove clears every cell the piece covers, so later cells of the
                            // same piece read null and are not removed twice.
                            board[i, j].Remove();
                        }
                    }
                }
            }
        }
       
        while(Busy) {
            yield return null;
        }

        for(int i = 0; i < width; i++) {
            // Rows are scanned bottom up, so lower pieces fall first and free the cells that
            // pieces above them fall into.
            for(int j = height - 1; j >= 0; j--) {
                if(board[i, j] != null) {
                    changesPerformed |= PerformFalls(board[i, j]);
                }
            }
        }

        while(Busy) {
            yield return null;
        }

        // Cleared matches or falls can form new runs, so the board is checked again before any
        // refill.
        if(changesPerformed) {
            CheckForScoredPieces();
            while(Busy) {
                yield return null;
            }
            StartCoroutine(UpdateBoard());
        } else {
            changesPerformed = SpawnNewPieces();
            if(changesPerformed) {
                StartCoroutine(UpdateBoard());
            }
        }
    }

    /// <summary>
    /// Flags runs of three or more equal identifiers, scanning right and down from each matchable
    /// piece. Example: in a row A A A B, the scan from the first A flags all three; the second A is
    /// then skipped because it is already flagged horizontally.
    /// </summary>
    bool CheckMatches() {
        bool matchesFound = false;
        for(int i = 0; i < width; i++) {
            for(int j = 0; j < height; j++) {
                if (board[i, j] != null && board[i, j].matchable) {
                    if (!board[i, j].matchedHorizontally) {
                        int matchCount = 1;
                        while (true) {
                            if (i + matchCount < width && board[i + matchCount, j] != null && board[i + matchCount, j].identifier == board[i, j].identifier) {
                                matchCount++;
                            } else {
                                break;
                            }
                        }

                        if (matchCount >= 3) {
                            matchesFound = true;
                            for(int k = 0; k < matchCount; k++) {
                                board[i + k, j].matchedHorizontally = true;
                            }
                        }
                    }

                    if (!board[i, j].matchedVertically) {
                        int matchCount = 1;
                        while (true) {
                            if (j + matchCount < height && board[i, j + matchCount] != null && board[i, j + matchCount].identifier == board[i, j].identifier) {
                                matchCount++;
                            } else {
                                break;
                            }
                        }

                        if (matchCount >= 3) {
                            matchesFound = true;
                            for (int k = 0; k < matchCount; k++) {
                                board[i, j + k].matchedVertically = true;
                            }
                        }
                    }
                }
            }
        }

        return matchesFound;
    }

    /// <summary>
    /// Moves a piece straight down by the number of rows that are empty under all of its columns.
    /// Example: a 1x1 piece at y = 2 on a board of height 6, with rows 3 and 4 empty and row 5
    /// filled, gets fallSpeed 2 and lands at y = 4.
    /// </summary>
    bool PerformFalls(PuzzlePiece _piece) {
        bool fallPerformed = false;
        int fallSpeed = 0;
        while (true) {
            bool isClear = true;
            for(int i = 0; i < _piece.width; i++) {
                // The row just below the piece's bottom edge, shifted by fallSpeed, must be empty
                // in every column the piece covers; reaching the bottom of the board also stops
                // the fall.
                if ((int)_piece.position.y + _piece.height + fallSpeed >= height || board[(int)_piece.position.x + i, (int)_piece.position.y + _piece.height + fallSpeed] != null) {
                    isClear = false;
                }
            }
             
            if(isClear) {
                fallSpeed++;
            } else {
                break;
            }
        }

        if(fallSpeed > 0) {
            fallPerformed = true;
            board[(int)_piece.position.x, (int)_piece.position.y] = null;
            // MoveToPosition writes the piece into its new cells and starts its animation, which
            // keeps Busy true until it lands.
            _piece.MoveToPosition(new Vector2(_piece.position.x, _piece.position.y + fallSpeed));
            board[(int)_piece.position.x, (int)_piece.position.y] = _piece;
        }
        return fallPerformed;
    }

    /// <summary>
    /// Scans columns left to right and each column from the top. A multi-cell piece fills several
    /// cells at once, and those cells are no longer null when reached. New pieces snap into place
    /// without registering as busy, so the next pass can check them at once.
    /// </summary>
    bool SpawnNewPieces() {
        bool spawnPerformed = false;
        for(int i = 0; i < width; i++) {
            for(int j = 0; j < height; j++) {
                if(board[i, j] == null) {
                    // Rows zero and one are filled with pieces that fit in the top rows, and the
                    // rest use the general spawn.
                    if(j < 2) {
                        SpawnBasicPuzzlePieceAtTop(new Vector2(i, j));
                        spawnPerformed = true;
                    } else {
                        SpawnBasicPuzzlePiece(new Vector2(i, j));
                        spawnPerformed = true;
                    }
                }
            }
        }
        return spawnPerformed;
    }

    public void RegisterBusyPiece(PuzzlePiece _piece) {
        busyPieces.Add(_piece);
    }

    public void UnregisterBusyPiece(PuzzlePiece _piece) {
        busyPieces.Remove(_piece);
    }

    /// <summary>
    /// Removes Stone pieces sitting in the bottom row without adding to the score; only that row is
    /// checked.
    /// </summary>
    public void CheckForScoredPieces() {
        for(int i = 0; i < width; i++) {
            PuzzlePiece piece = board[i, height - 1];
            if(piece != null && piece.identifier == "Stone") {
                piece.Remove();
            }
        }
    }
}
