/*
 * Runs a board game on a Unity 8x8 grid: it fills the grid with piece objects, maps pointer hits
 * to cells, and applies moves in the order StartMove, ShowEnimation, EndMove, which share the
 * Pieces grid, SelectedPiece and dragPiece. When the previous scene was not the search scene,
 * Start replays a saved comma-separated move list, delays the final move by one second, and ends
 * the game with the recorded win method. In the search scene, Update lets only the user whose id
 * owns the side to move drag a piece, and releasing sends the move as JSON over the socket.
 * MoveDice parses incoming move JSON and applies it as a received move, which is the only path in
 * live play that changes the board.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CheckersBoard : MonoBehaviour
{

    /// <summary>
    /// When true the board is drawn turned by 180 degrees: cell (x,y) is placed at (7-x,7-y) and
    /// pointer hits are mirrored the same way.
    /// </summary>
    public bool Flip { get; set; }
    /// <summary>
    /// Passed through EndMove to MovePiece: RECIEVER applies a move to the board, SENDER only sends
    /// it over the socket.
    /// </summary>
    private const int SENDER = 0;
    private const int RECIEVER = 1;
    /// <summary>
    /// True from the moment StartMove picks up a piece until EndMove drops it; while set, the piece
    /// follows the pointer and the touched row is clamped to 0..7.
    /// </summary>
    private bool dragPiece = false;
    /// <summary>
    /// Set only for the final move of a replay, so MovePiece ends the game with
    /// GameHistory.win_method after that move.
    /// </summary>
    private bool isLastPiece = false;
    /// <summary>
    /// Target cells for the selected piece; MovePiece accepts a received move only onto a cell
    /// flagged here and clears every flag afterwards.
    /// </summary>
    public bool[,] ValidSlots { get; set; }
    /// <summary>
    /// AnyPossibleMoves resets this and reads it after each CheckMoves call to decide whether to
    /// stop scanning.
    /// </summary>
    public bool MoveablePiece { get; set; }
    public Piece SelectedPiece { get; set; }
    /// <summary>
    /// Indexed [x,y]; a null entry is an empty cell.
    /// </summary>
    public Piece[,] Pieces { get; set; }
    public History GameHistory { get; private set; }
    public GameObject SelectedArea { get; private set; }
    public GameObject StartMoveArea { get; private set; }
    public GameObject EndMoveArea { get; private set; }

    /// <summary>
    /// Chooses between live play (true) and replay of a stored history (false).
    /// </summary>
    private bool isSearchScene = false;
    /// <summary>
    /// Keeps the piece created for each cell when the board was generated.
    /// </summary>
    private Piece[,] startPieces;
    private GameSettings gameSettings;

    [Header("Game Board Coordinates")]
    [SerializeField] private Vector3 boardOffset;
    [SerializeField] private Vector3 pieceOffset;
    /// <summary>
    /// Cell under the pointer, or (-10,-10) when the raycast hits nothing, so IsOnBoard rejects it.
    /// </summary>
    [SerializeField] private Vector2 touchPosition;
    /// <summary>
    /// Cell of the piece chosen in CheckTurn; used as the move source when the pointer is released.
    /// </summary>
    [SerializeField] private Vector2 startPosition;
    [SerializeField] private Vector2 endPosition;

    [Header("Game Board Components")]
    [SerializeField] private RectTransform boardTransform = null;
    /// <summary>
    /// A dragged piece is reparented here and scaled by 2; EndMove undoes both.
    /// </summary>
    [SerializeField] private RectTransform movingPieceParent = null;
    [SerializeField] private GameObject white;
    [SerializeField] private GameObject black;

    [Header("Player Masks")]
    [SerializeField] private GameObject topPlayerMask = null;
    [SerializeField] private GameObject bottomPlayerMask = null;

    private void Awake()
    {
        // Shrinks the board on wider screens. A 1024 by 768 portrait screen gives ratio 1.33, so
        // the scale is 0.75; ratios of 1.6 or more keep the scale unchanged.
        if (boardTransform != null)
        {
            float height = Screen.height;
            float width = Screen.width;
            float ratio = height / width;

            if (ratio < 1.35f) boardTransform.localScale = Vector2.one * 0.75f;
            else if (ratio < 1.45f) boardTransform.localScale = Vector2.one * 0.8f;
            else if (ratio < 1.6f) boardTransform.localScale = Vector2.one * 0.9f;
        }

        dragPiece = false;
        isLastPiece = false;

        // Live play is assumed only when the stored previous scene equals the searching scene.
        isSearchScene = Util.GetPreference(Constants.PREVIOUS_SCENE).Equals(Constants.SEARCHING_SCENE);

        ValidSlots = new bool[8, 8];
        startPieces = new Piece[8, 8];
        Pieces = new Piece[8, 8];

        gameSettings = FindObjectOfType<GameSettings>();

        // The three highlight objects are found by tag and hidden at once; a missing tag would
        // leave a null that the following SetActive calls throw on.
        SelectedArea = GameObject.FindGameObjectWithTag("select");
        StartMoveArea = GameObject.FindGameObjectWithTag("start");
        EndMoveArea = GameObject.FindGameObjectWithTag("end");

        SelectedArea.SetActive(false);
        StartMoveArea.SetActive(false);
        EndMoveArea.SetActive(false);

        if (!isSearchScene)
        {
            // GameHistory is loaded only for replay and remains null in the search scene.
            GameHistory = JsonUtility.FromJson<History>(Util.GetPreference(Constants.GAME_HISTORY_OBJECT));
        }
    }

    private void Start()
    {
        // The board must exist before replay, because each replayed move reads Pieces.
        GenerateBoard();

        if (!isSearchScene)
        {
            topPlayerMask.GetComponent<Button>().interactable = false;
            bottomPlayerMask.GetComponent<Button>().interactable = false;

            // Each entry has the form x1:y1:x2:y2. An empty moves string splits into one empty
            // entry, which int.Parse rejects with an exception.
            string[] moves = GameHistory.moves.Split(',');
            int count = 1;
            foreach (string move in moves)
            {
                string[] points = move.Split(':');

                int x1 = int.Parse(points[0]);
                int y1 = int.Parse(points[1]);
                int x2 = int.Parse(points[2]);
                int y2 = int.Parse(points[3]);

                // The first move (count 1, odd) is played as Black and the second as White, so
                // turns alternate starting with Black.
                gameSettings.PlayerTurn = (Util.IsEven(count)) ? GameSettings.Turn.White : GameSettings.Turn.Black;

                // isLastPiece is set before the coroutine starts, so it is already true when the
                // delayed final move reaches MovePiece.
                if (count == moves.Length)
                {
                    isLastPiece = true;
                    gameSettings.ShowConnectingPopup(false);
                    StartCoroutine(DelayMove(x1, y1, x2, y2));
                }
                else
                {
                    // Replays through the same steps as live input; RECIEVER makes MovePiece
                    // change the board.
                    StartMove(x1, y1);
                    ShowEnimation(x1, y1);
                    EndMove(x1, y1, x2, y2, RECIEVER);
                }

                count++;
            }
        }
    }

    private void Update()
    {
        // Input is read only while the latest move is on screen, the game is neither over nor
        // paused, and the local id is the one playing the side to move.
        if (isSearchScene && gameSettings.VisibleMove == gameSettings.MoveIndex && !gameSettings.IsGameOver && !gameSettings.IsGamePaused)
        {
            if ((gameSettings.Usid.Equals(gameSettings.GameStart.bUSID) && gameSettings.PlayerTurn == GameSettings.Turn.Black) || (gameSettings.Usid.Equals(gameSettings.GameStart.wUSID) && gameSettings.PlayerTurn == GameSettings.Turn.White))
            {
                UpdateMouseOver();

                int x = (int)touchPosition.x;
                int y = (int)touchPosition.y;

                // Press selects, hold drags and highlights, release ends the move from
                // startPosition to the cell under the pointer.
                if (Input.GetMouseButtonDown(0))
                {
                    StartMove(x, y);
                }
                if (Input.GetMouseButton(0))
                {
                    ShowEnimation(x, y);
                }
                if (Input.GetMouseButtonUp(0))
                {
                    EndMove((int)startPosition.x, (int)startPosition.y, x, y, SENDER);
                }
            }
        }
    }

    private void GenerateBoard()
    {
        for (int y = 0; y < 8; y++)
        {
            // Both flags are true on even indices, so the XOR is true when x+y is odd: (1,0) gets
            // white and (0,0) gets black. Cells (3,3) and (4,3) are left empty, so 62 pieces are
            // created.
            bool oddRow = (y % 2 == 0);
            for (int x = 0; x < 8; x++)
            {
                if (y == 3 && (x == 3 || x == 4)) continue;

                bool oddColumn = (x % 2 == 0);
                GeneratePiece((oddColumn ^ oddRow) ? white : black, x, y);
            }
        }
    }

    /// <summary>
    /// Applies one move after a one-second wait, using the same three steps as a direct replay.
    /// </summary>
    IEnumerator DelayMove(int x1, int y1, int x2, int y2)
    {
        yield return new WaitForSeconds(1F);
        StartMove(x1, y1);
        ShowEnimation(x1, y1);
        EndMove(x1, y1, x2, y2, RECIEVER);
    }

    /// <summary>
    /// The prefab must carry a Piece component. The piece is parented to the board and stored in
    /// both grids before it is positioned.
    /// </summary>
    private void GeneratePiece(GameObject piece, int x, int y)
    {
        GameObject obj = Instantiate(piece);
        obj.transform.SetParent(transform);
        Piece p = obj.GetComponent<Piece>();

        Pieces[x, y] = p;
        startPieces[x, y] = Pieces[x, y];
        PositionPiece(p, x, y);
    }

    /// <summary>
    /// Recomputes each piece's local position from its cell, so calling this after changing Flip
    /// redraws the board for the new side.
    /// </summary>
    public void RepositionPieces()
    {
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                if (Pieces[x, y] != null)
                {
                    PositionPiece(Pieces[x, y], x, y);
                }
            }
        }
    }

    private void UpdateMouseOver()
    {
        RaycastHit info;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out info, 100f))
        {
            if (!Flip)
            {
                // World units are divided into cells of 135, shifted by 4 to centre the grid, and
                // y is raised by 10 first. x = 0 gives column 4, and x = -700 gives (int)(-1.19) =
                // -1. Because the cast truncates toward zero, x = -600 gives (int)(-0.44) = 0.
                touchPosition.x = (int)(info.point.x / 135f + 4f);
                touchPosition.y = (int)((info.point.y + 10f) / 135f + 4f);
            }
            else
            {
                // With Flip, x = 0 maps to column 7 - 4 = 3.
                touchPosition.x = 7 - (int)(info.point.x / 135f + 4f);
                touchPosition.y = 7 - (int)((info.point.y + 10f) / 135f + 4f);
            }

            // Releasing just above or below the board during a drag lands on the edge row; columns
            // are not clamped.
            if (dragPiece)
            {
                if (touchPosition.y < 0) touchPosition.y = 0;
                else if (touchPosition.y > 7) touchPosition.y = 7;
            }
        }
        else touchPosition = Vector2.one * -10;
    }

    /// <summary>
    /// Off-board presses are ignored. Pressing an occupied cell drops any earlier selection so that
    /// a new piece can be picked. Pressing an empty cell keeps the current selection, and EndMove
    /// then treats that as a tap-to-move.
    /// </summary>
    private void StartMove(int x, int y)
    {
        if (!IsOnBoard(x, y)) return;

        if (Pieces[x, y] != null)
        {
            SelectedPiece = null;
        }
        if (SelectedPiece == null)
        {
            CheckTurn(x, y);

            if (SelectedPiece != null)
            {
                StartMoveArea.SetActive(false);
                EndMoveArea.SetActive(false);
                // Doubling the scale and reparenting are undone by EndMove, so the two calls must
                // stay paired.
                SelectedPiece.transform.localScale *= 2;
                SelectedPiece.transform.SetParent(movingPieceParent);
                dragPiece = true;
            }
        }
    }

    /// <summary>
    /// While dragging, the piece follows the pointer and is pushed 9 units along z. The selection
    /// highlight always moves to (x,y).
    /// </summary>
    private void ShowEnimation(int x, int y)
    {
        if (SelectedPiece != null)
        {
            if (dragPiece)
            {
                SelectedPiece.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition) + Vector3.forward * 9;
            }
            SelectArea(x, y);
        }
    }

    private void EndMove(int x1, int y1, int x2, int y2, int isReciever)
    {
        // A received move in live play first advances the view until VisibleMove passes MoveIndex,
        // which MovePiece requires before it changes the board.
        if (isReciever == RECIEVER && isSearchScene)
        {
            GoToCurrentPosition();
        }
        if (dragPiece)
        {
            SelectedPiece.transform.localScale /= 2;
            SelectedPiece.transform.SetParent(transform);
            dragPiece = false;

            if (IsOnBoard(x1, y1) && IsOnBoard(x2, y2))
            {
                // Dropping on the start cell snaps the piece back. It stays selected, so a later
                // tap on a target cell goes through the non-drag branch below.
                if ((x2 == x1 && y2 == y1))
                {
                    PositionPiece(SelectedPiece, x1, y1);
                    SelectPiece(x1, y1);
                }
                else
                {
                    MovePiece(SelectedPiece, x1, y1, x2, y2, isReciever);
                }
            }
            else
            {
                // An off-board source or target snaps the piece back to its source cell.
                PositionPiece(SelectedPiece, x1, y1);
            }
        }
        else if (SelectedPiece != null)
        {
            // Tap-to-move: with a piece still selected, a second tap moves it, and an off-board
            // tap drops the selection.
            if (IsOnBoard(x1, y1) && IsOnBoard(x2, y2))
                MovePiece(SelectedPiece, x1, y1, x2, y2, isReciever);
            else
                SelectedPiece = null;
        }
    }

    private static bool IsOnBoard(int x, int y)
    {
        return x >= 0 && x <= 7 && y >= 0 && y <= 7;
    }

    private void GoToCurrentPosition()
    {
        Debug.LogError("Before Play GoToCurrentPosition Visible Move : " + gameSettings.VisibleMove + "\nMove Index : " + gameSettings.MoveIndex);

        // Number of forward steps needed. With MoveIndex 5 and VisibleMove 3 the result is 3, so
        // ForwardMoveButton is pressed three times. When VisibleMove is already MoveIndex + 1, the
        // result is 0 and nothing happens.
        int move = gameSettings.MoveIndex - gameSettings.VisibleMove + 1;

        if (move == 0) return;

        GameUIButtonFunctions gameUI = FindObjectOfType<GameUIButtonFunctions>();

        for (; move != 0; move--)
        {
            gameUI.ForwardMoveButton();
        }
    }

    /// <summary>
    /// A piece is selected only when its colour matches the side to move. Otherwise the highlight
    /// is hidden, and the call has no effect once the game is over.
    /// </summary>
    private void CheckTurn(int x, int y)
    {
        if (!gameSettings.IsGameOver)
        {
            bool isPlayerTurn = false;

            if (Pieces[x, y] != null)
            {
                if (gameSettings.PlayerTurn == GameSettings.Turn.Black && Pieces[x, y].pieceColor == Piece.PieceColors.Black) isPlayerTurn = true;
                else if (gameSettings.PlayerTurn == GameSettings.Turn.White && Pieces[x, y].pieceColor == Piece.PieceColors.White) isPlayerTurn = true;
            }

            if (isPlayerTurn)
            {
                startPosition = SelectPiece(x, y);
                SelectArea(x, y);
            }
            else
            {
                SelectedArea.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Selects the piece at (x,y) and runs its CheckMoves, returning the cell. When a piece is
    /// already selected or the cell is empty, it returns Vector2.zero and nothing changes.
    /// </summary>
    private Vector2 SelectPiece(int x, int y)
    {
        if (SelectedPiece == null)
        {
            Piece p = Pieces[x, y];
            if (p != null)
            {
                SelectedPiece = p;
                SelectedPiece.CheckMoves(x, y);
                return new Vector2(x, y);
            }
            else return Vector2.zero;
        }
        else return Vector2.zero;
    }

    private void MovePiece(Piece piece, int x1, int y1, int x2, int y2, int isReciever)
    {
        if (isReciever == RECIEVER)
        {
            // The board changes only while the newest move is on screen, so a move received while
            // browsing history is not applied here.
            if (gameSettings.VisibleMove == gameSettings.MoveIndex)
            {
                if (piece.Moveable && ValidSlots[x2, y2])
                {
                    // The piece is placed at the target before TakePiece runs, and its source cell
                    // is cleared only afterwards.
                    PositionPiece(piece, x2, y2);

                    Pieces[x2, y2] = piece;

                    TakePiece(piece, x1, y1, x2, y2);

                    // NoOfTakenPieces gets one entry per move, holding the number of pieces
                    // removed by that move; a double jump stores 2.
                    gameSettings.NoOfTakenPieces.Add(gameSettings.NumberOfCapturedPieces);
                    gameSettings.NumberOfCapturedPieces = 0;

                    gameSettings.MovesList.Add(x1 + ":" + y1 + ":" + x2 + ":" + y2);
                    gameSettings.RecordMove(new Vector2(x1, y1), x2, y2);

                    Pieces[x1, y1] = null;

                    // In live play, AnyPossibleMoves checks the opponent's pieces. When none can
                    // move, GameOver is called with the current turn, but only on the device whose
                    // user owns that turn.
                    if (isSearchScene && !AnyPossibleMoves())
                    {
                        if (gameSettings.Usid.Equals(gameSettings.GameStart.bUSID) && gameSettings.PlayerTurn == GameSettings.Turn.Black) gameSettings.GameOver(gameSettings.PlayerTurn, GameSettings.WinMethod.NoMoreMoves);
                        if (gameSettings.Usid.Equals(gameSettings.GameStart.wUSID) && gameSettings.PlayerTurn == GameSettings.Turn.White) gameSettings.GameOver(gameSettings.PlayerTurn, GameSettings.WinMethod.NoMoreMoves);
                    }

                    if (isLastPiece)
                    {
                        // Maps the stored text to a WinMethod. For "Disconnection" or any unlisted
                        // text, GameOver is not called, though the masks are still enabled.
                        switch (GameHistory.win_method)
                        {
                            case "Abort":
                                {
                                    gameSettings.GameOver(gameSettings.PlayerTurn, GameSettings.WinMethod.Abort);
                                    break;
                                }

                            case "Resignation":
                                {
                                    gameSettings.GameOver(gameSettings.PlayerTurn, GameSettings.WinMethod.Resignation);
                                    break;
                                }

                            case "TimeUp":
                                {
                                    gameSettings.GameOver(gameSettings.PlayerTurn, GameSettings.WinMethod.TimeUp);
                                    break;
                                }

                            case "AutoResign":
                                {
                                    gameSettings.GameOver(gameSettings.PlayerTurn, GameSettings.WinMethod.AutoResign);
                                    break;
                                }
                            case "NoMoreMoves":
                                {
                                    gameSettings.GameOver(gameSettings.PlayerTurn, GameSettings.WinMethod.NoMoreMoves);
                                    break;
                                }

                            case "Disconnection":
                                {
                                    break;
                                }
                        }

                        topPlayerMask.GetComponent<Button>().interactable = true;
                        bottomPlayerMask.GetComponent<Button>().interactable = true;
                    }

                    // Marks the source and target cells of the last applied move.
                    MoveArea(x1, y1, x2, y2);
                }
                else
                {
                    PositionPiece(piece, x1, y1);
                }

                SelectedArea.SetActive(false);
            }

            // Runs for every received move, even one skipped while browsing history, so stale
            // targets never carry over to the next selection.
            for (int x = 0; x < 8; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    if (ValidSlots[x, y])
                    {
                        ValidSlots[x, y] = false;
                    }
                }
            }

            SelectedPiece = null;
        }
        else
        {
            // The sender's board is not changed here. The keys match the fields MoveDice reads:
            // coordinates, sender id, the moving side's remaining time as ti, and its turn name as
            // tu.
            JSONObject data = new JSONObject();
            data.AddInt("x1", x1);
            data.AddInt("y1", y1);
            data.AddInt("x2", x2);
            data.AddInt("y2", y2);
            data.AddString("id", gameSettings.Usid);
            data.AddFloat("ti", gameSettings.PlayerTurn == GameSettings.Turn.Black ? gameSettings.BlackTime : gameSettings.WhiteTime);
            data.AddString("tu", gameSettings.PlayerTurn == GameSettings.Turn.Black ? GameSettings.Turn.Black.ToString() : GameSettings.Turn.White.ToString());

            SocketUtils.SendMessage(DalledorSocket.GAME_MOVE_EVENT, data.ToJsonObjectString());
        }
    }

    /// <summary>
    /// Removes each piece jumped over on the way from (x1,y1) to (x2,y2), stepping the target back
    /// one cell toward the source. For (0,3) to (4,3), the recursion first removes (1,3) for the
    /// hop to (2,3), then removes (3,3). A single-cell step would land on the source cell itself.
    /// </summary>
    private void TakePiece(Piece piece, int x1, int y1, int x2, int y2)
    {
        if (x2 > x1)
        {
            if (x2 > x1 + 2)
            {
                TakePiece(piece, x1, y1, x2 - 2, y2);
            }
            x2--;
        }
        else if (x2 < x1)
        {
            if (x2 < x1 - 2)
            {
                TakePiece(piece, x1, y1, x2 + 2, y2);
            }
            x2++;
        }

        if (y2 > y1)
        {
            if (y2 > y1 + 2)
            {
                TakePiece(piece, x1, y1, x2, y2 - 2);
            }
            y2--;
        }
        else if (y2 < y1)
        {
            if (y2 < y1 - 2)
            {
                TakePiece(piece, x1, y1, x2, y2 + 2);
            }
            y2++;
        }

        // Each removal is logged in gameSettings as the object and its cell, and the removal and
        // capture counters are both incremented.
        GameObject removedGameObject = Pieces[x2, y2].gameObject;
        gameSettings.RemovedPieces.Add(removedGameObject);
        gameSettings.RemovedPiecePositions.Add(new Vector2(x2, y2));
        gameSettings.RemoveIndex++;
        gameSettings.NumberOfCapturedPieces++;
        Pieces[x2, y2].gameObject.SetActive(false);
        Pieces[x2, y2] = null;
    }

    /// <summary>
    /// Scans the pieces of the side not on turn (White pieces when Black is to move) and stops at
    /// the first one whose CheckMoves sets MoveablePiece. In the Black-turn branch, both the early
    /// stop and the turn switch happen only in the search scene.
    /// </summary>
    private bool AnyPossibleMoves()
    {
        MoveablePiece = false;

        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                if (Pieces[x, y] != null)
                {
                    if (gameSettings.PlayerTurn == GameSettings.Turn.Black && Pieces[x, y].pieceColor == Piece.PieceColors.White)
                    {
                        Pieces[x, y].CheckMoves(x, y);
                        if (MoveablePiece && isSearchScene)
                        {
                            gameSettings.SwitchTurn();
                            break;
                        }
                    }
                    else if (gameSettings.PlayerTurn == GameSettings.Turn.White && Pieces[x, y].pieceColor == Piece.PieceColors.Black)
                    {
                        Pieces[x, y].CheckMoves(x, y);
                        if (MoveablePiece)
                        {
                            if (isSearchScene) gameSettings.SwitchTurn();
                            break;
                        }
                    }
                }
            }

            if (MoveablePiece) break;
        }

        return MoveablePiece;
    }

    /// <summary>
    /// Places the highlight one unit deeper in z than pieces, mirrored when Flip is set.
    /// </summary>
    public void SelectArea(int x, int y)
    {
        if (!SelectedArea.activeSelf)
        {
            SelectedArea.SetActive(true);
        }
        if (!Flip)
            SelectedArea.transform.localPosition = Vector3.right * x * pieceOffset.x + Vector3.up * y * pieceOffset.y + new Vector3(boardOffset.x, boardOffset.y, boardOffset.z + 1f);
        else
            SelectedArea.transform.localPosition = Vector3.right * (7 - x) * pieceOffset.x + Vector3.up * (7 - y) * pieceOffset.y + new Vector3(boardOffset.x, boardOffset.y, boardOffset.z + 1f);
    }

    /// <summary>
    /// Local position is boardOffset plus x columns and y rows of pieceOffset. With Flip, cell
    /// (2,5) is drawn where (5,2) would be.
    /// </summary>
    public void PositionPiece(Piece p, int x, int y)
    {
        if (!Flip)
            p.transform.localPosition = (Vector3.right * x) * pieceOffset.x + (Vector3.up * y) * pieceOffset.y + boardOffset;
        else
            p.transform.localPosition = ((Vector3.right * (7 - x)) * pieceOffset.x + (Vector3.up * (7 - y)) * pieceOffset.y + boardOffset);
    }

    /// <summary>
    /// Shows and places both last-move markers, using the same cell-to-position mapping as
    /// SelectArea.
    /// </summary>
    public void MoveArea(int x1, int y1, int x2, int y2)
    {
        if (!StartMoveArea.activeSelf)
        {
            StartMoveArea.SetActive(true);
        }
        if (!EndMoveArea.activeSelf)
        {
            EndMoveArea.SetActive(true);
        }

        if (!Flip)
        {
            StartMoveArea.transform.localPosition = Vector3.right * x1 * pieceOffset.x + Vector3.up * y1 * pieceOffset.y + new Vector3(boardOffset.x, boardOffset.y, boardOffset.z + 1f);
            EndMoveArea.transform.localPosition = Vector3.right * x2 * pieceOffset.x + Vector3.up * y2 * pieceOffset.y + new Vector3(boardOffset.x, boardOffset.y, boardOffset.z + 1f);
        }
        else
        {
            StartMoveArea.transform.localPosition = Vector3.right * (7 - x1) * pieceOffset.x + Vector3.up * (7 - y1) * pieceOffset.y + new Vector3(boardOffset.x, boardOffset.y, boardOffset.z + 1f);
            EndMoveArea.transform.localPosition = Vector3.right * (7 - x2) * pieceOffset.x + Vector3.up * (7 - y2) * pieceOffset.y + new Vector3(boardOffset.x, boardOffset.y, boardOffset.z + 1f);
        }
    }

    public void MoveDice(string response)
    {
        // Backslashes are stripped so that escaped JSON parses into Moves.
        Moves moves = JsonUtility.FromJson<Moves>(response.Replace("\\", string.Empty));

        // Only the other player's message updates a clock, setting the side named in tu to the
        // time ti; the local clock is left alone.
        if (!moves.id.Equals(gameSettings.Usid))
        {
            if (moves.tu.Equals(GameSettings.Turn.Black.ToString()))
            {
                gameSettings.BlackTime = moves.ti;
            }
            else
            {
                gameSettings.WhiteTime = moves.ti;
            }
        }

        // Off-board coordinates are dropped before any selection changes.
        if (!IsOnBoard(moves.x1, moves.y1) || !IsOnBoard(moves.x2, moves.y2)) return;

        StartMove(moves.x1, moves.y1);
        ShowEnimation(moves.x1, moves.y1);
        EndMove(moves.x1, moves.y1, moves.x2, moves.y2, RECIEVER);
    }
}
