/*
 * One board piece, which can cover several cells: it writes itself into every cell of the board
 * array it covers, and moves, swaps and removal keep that array and its position field in step. A
 * position of (-1, -1) marks a piece not yet placed, so its first move snaps it into place. Later
 * moves register it as busy and animate it until the move coroutine unregisters it. Clicks pass
 * the piece to the board for selection, and other mouse buttons log debug views.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class PuzzlePiece : MonoBehaviour {
    public string identifier;
    public GameObject breakPrefab;

    /// <summary>
    /// Set by the board's match scan and read when clearing matches; NonSerialized keeps these out
    /// of saved prefab data.
    /// </summary>
    [System.NonSerialized]
    public bool matchedHorizontally;
    [System.NonSerialized]
    public bool matchedVertically;
    public bool movable = true;
    public bool matchable = true;
    public int width = 1;
    public int height = 1;
    /// <summary>
    /// Relative odds of this prefab in the board's weighted draw; only its share of the total
    /// weight matters.
    /// </summary>
    public float spawnChanceWeight = 0.5f;
    public float scaleInDuration = 1;

    [System.NonSerialized]
    public PuzzleBoard board;

    /// <summary>
    /// (-1, -1) marks a piece not yet placed; MoveToPosition tests it to choose between snapping
    /// and animating.
    /// </summary>
    [System.NonSerialized]
    public Vector2 position = new Vector2(-1, -1);
    /// <summary>
    /// Grows from zero scale with a bounce; Awake runs on Instantiate, before the board and
    /// position are assigned.
    /// </summary>
    void Awake() {
        transform.localScale = new Vector3(0, 0, 0);
        transform.DOScale(new Vector3(1, 1, 1), scaleInDuration)
            .SetEase(Ease.OutBounce);
    }

    private void OnMouseDown() {
        board.SelectPuzzlePiece(this);
    }

    /// <summary>
    /// Right click logs this piece's cell; middle click logs the whole board row by row, with the
    /// first letter of each identifier and N for empty cells.
    /// </summary>
    private void OnMouseOver() {
        if (Input.GetMouseButtonDown(1)) {
            Debug.Log("Pos: " + position.ToString() );
        } else if(Input.GetMouseButtonDown(2)) {
            for (int y = 0; y < board.height; y++) {
                string rowString = string.Empty;
                for (int x = 0; x < board.width; x++) {
                    if (board.board[x, y] != null) {
                        rowString += board.board[x, y].identifier[0] + " ";
                    } else {
                        rowString += "N ";
                    }
                }
                Debug.Log(rowString);
            }
        }
    }

    public void Remove() {
        // Unregisters first because destroying the object ends any move coroutine running on it,
        // which would then never unregister it and would leave the board Busy. It then clears
        // every covered cell, spawns breakPrefab one unit in front and destroys the piece.
        board.UnregisterBusyPiece(this);
        for (int i = 0; i < width; i++) {
            for (int j = 0; j < height; j++) {
                board.board[(int)position.x + i, (int)position.y + j] = null;
            }
        }
        if(breakPrefab != null) {
            Instantiate(breakPrefab, transform.position + transform.forward, breakPrefab.transform.rotation);
        }
        if(this != null) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Places the piece with its top-left cell at the given position. Any other piece already in a
    /// target cell is removed, so callers must move only onto cells they mean to overwrite.
    /// </summary>
    public void MoveToPosition(Vector2 _boardPosition) {
        bool wasInit = position != new Vector2(-1, -1);
        if (wasInit) {
            board.RegisterBusyPiece(this);

            //Unregister own pieces
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {
                    board.board[(int)position.x + i, (int)position.y + j] = null;
                }
            }
        }

        position = _boardPosition;
        for (int i = 0; i < width; i++) {
            for (int j = 0; j < height; j++) {
                if (board.board[(int)position.x + i, (int)position.y + j] != null) {
                    board.board[(int)position.x + i, (int)position.y + j].Remove();
                }
                board.board[(int)position.x + i, (int)position.y + j] = this;
            }
        }
            
        if(wasInit) {
            StartCoroutine(MoveToBoardPosition_Coroutine());
        } else {
            // Board y grows downward, so it is negated for the local position.
            transform.localPosition = new Vector3(position.x, -position.y, 0);
        }
    }

    /// <summary>
    /// Exchanges board cells and positions first, then animates both; each piece leaves the busy
    /// list when its own coroutine finishes.
    /// </summary>
    public void Swap(PuzzlePiece _piece) {
        // Only single-cell pieces are swapped.
        if(width != 1 || height != 1 || _piece.width != 1 || _piece.height != 1) {
            return;
        }
        board.RegisterBusyPiece(this);
        board.RegisterBusyPiece(_piece);
        board.board[(int)_piece.position.x, (int)_piece.position.y] = this;
        board.board[(int)position.x, (int)position.y] = _piece;

        Vector2 oldPosition = this.position;
        position = _piece.position;
        _piece.position = oldPosition;
        StartCoroutine(MoveToBoardPosition_Coroutine());
        // Both coroutines run on this piece's object, so both stop if it is destroyed.
        StartCoroutine(_piece.MoveToBoardPosition_Coroutine());
    }

    /// <summary>
    /// Each frame moves the piece by a fraction of the remaining distance equal to the elapsed
    /// time, from 0 up to 0.5. At 0.25 seconds it covers a quarter of the remaining gap.
    /// </summary>
    public IEnumerator MoveToBoardPosition_Coroutine() {
        float timer = 0.0f;
        while (timer < 0.5) {
            transform.localPosition = Vector2.Lerp(transform.localPosition, new Vector3(position.x, -position.y, 0), timer);
            yield return null;
            timer += Time.deltaTime;
        }
        board.UnregisterBusyPiece(this);
    }


    public void MoveFailed() {
        // A short shake shows the refused move and ends at the piece's own rotation.
        transform.DOShakeRotation(0.5f, new Vector3(0, 0, 20), 10, 30, true);
    }
}
