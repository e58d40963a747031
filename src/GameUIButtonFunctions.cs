/*
 * Handles the game screen's buttons: leaving for the menu or a new search, the options panel with
 * its abort/resign confirmation, and stepping backward and forward through the moves played.
 * Escape walks the same panels, opening the options, closing them or cancelling the confirmation,
 * but only while the search-scene flag is set and the game isn't over. Move stepping keeps
 * GameSettings' VisibleMove between 0 and MoveIndex and uses RemoveIndex as a cursor into the
 * captured pieces: forward steps advance it and backward steps rewind it, so the two buttons must
 * stay exact inverses.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class GameUIButtonFunctions : MonoBehaviour
{
    /// <summary>
    /// Tell Update which panel Escape should close next.
    /// </summary>
    private bool optionsOpen, confirmResign;

    private CheckersBoard checkersBoard;
    private GameSettings gameSetting;

    [Header("Quit Game Options")]
    [SerializeField] GameObject optionsPanel;
    [SerializeField] Text abortResignButtonText;
    [SerializeField] Text abortResignOptionsText;
    [SerializeField] GameObject abortWindow;

    void Awake()
    {
        optionsOpen = false;
        confirmResign = false;
        checkersBoard = FindObjectOfType<CheckersBoard>();
        gameSetting = FindObjectOfType<GameSettings>();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (gameSetting.IsSearchScene && !gameSetting.IsGameOver)
            {
                // Checked in this order: with nothing open, Escape opens the options; with the
                // options open, it closes them; with the confirmation open, it declines it.
                if (!optionsOpen && !confirmResign)
                {
                    OptionsButton();
                }
                else if (optionsOpen)
                {
                    CancelOption();
                }
                else if (confirmResign)
                {
                    DeclineAbort();
                }
            }
        }
    }


    public void TopMenuButton()
    {
        // The socket is closed before the scene changes, and the tap is recorded in a preference.
        SocketFactory.CloseSocket();
        Util.SavePreference(Constants.IS_MENU_TAPPED, "true");
        SceneManager.LoadScene(Constants.MENU_SCENE);
    }

    public void NewGame()
    {
        SocketFactory.CloseSocket();
        Util.SavePreference(Constants.IS_NEW_GAME_TAPPED, "true");
        SceneManager.LoadScene(Constants.SEARCHING_SCENE);
    }

    public void OptionsButton()
    {
        // Once at least one move has been made, the abort option is relabelled as resign. Nothing
        // here switches the labels back, so they stay "Resign" for the rest of the scene.
        if (gameSetting.MoveIndex > 0)
        {
            abortResignButtonText.text = "Resign";
            abortResignOptionsText.text = "Resign?";
        }
        optionsPanel.SetActive(true);
        optionsOpen = true;
    }

    public void AbortResignOption()
    {
        optionsPanel.SetActive(false);
        abortWindow.SetActive(true);
        optionsOpen = false;
        confirmResign = true;
    }

    public void ChatButton()
    {
    }

    public void CancelOption()
    {
        optionsOpen = false;
        optionsPanel.SetActive(false);
    }

    public void ConfirmAbort()
    {
        abortWindow.SetActive(false);
        // Hands the decision to GameSettings, and does so whether the label read abort or resign.
        gameSetting.BackButtonPressedEvent();
        optionsOpen = false;
        confirmResign = false;
    }

    public void DeclineAbort()
    {
        abortWindow.SetActive(false);
        optionsOpen = false;
        confirmResign = false;
    }

    // Public Function For Navigating To Backward in Moves.
    public void BackwardMoveButton()
    {
        Debug.LogError("BackwardMoveButton Visible Move : " + gameSetting.VisibleMove + "\nMove Index : " + gameSetting.MoveIndex);
        // Turn Off Select Button.
        if (checkersBoard.SelectedPiece != null)        // Reset to Start Position.
        {
            checkersBoard.SelectedPiece = null;
            checkersBoard.SelectArea(0, 0);
        }

        // At VisibleMove 0 nothing is undone; the move highlights are just hidden.
        if (gameSetting.VisibleMove > 0)
        {
            if (!checkersBoard.StartMoveArea.activeSelf)
            {
                checkersBoard.StartMoveArea.SetActive(true);
                checkersBoard.EndMoveArea.SetActive(true);
            }

            // VisibleMove counts the moves shown, so after the decrement it indexes the move being
            // undone. From 3 it becomes 2: entry 2 is reverted, and move index 1 gets the yellow
            // text and the board highlight.
            gameSetting.VisibleMove--;
            List<Vector2> finalPosition = gameSetting.FinalPositions;
            List<Vector2> initialPosition = gameSetting.InitialPositions;
            gameSetting.MoveTexts[gameSetting.VisibleMove].color = Color.white;
            if (gameSetting.VisibleMove > 0)
            {
                gameSetting.MoveTexts[gameSetting.VisibleMove - 1].color = Color.yellow;
                checkersBoard.MoveArea((int)initialPosition[gameSetting.VisibleMove - 1].x, (int)initialPosition[gameSetting.VisibleMove - 1].y,
                                        (int)finalPosition[gameSetting.VisibleMove - 1].x, (int)finalPosition[gameSetting.VisibleMove - 1].y);
            }
            else
            {
                checkersBoard.StartMoveArea.SetActive(false);
                checkersBoard.EndMoveArea.SetActive(false);
            }

            List<Vector2> removedPiecePosition = gameSetting.RemovedPiecePositions;
            List<int> takenPieceSequence = gameSetting.NoOfTakenPieces;

            // Perform Moving Piece
            Piece currentPiece = checkersBoard.Pieces[(int)finalPosition[gameSetting.VisibleMove].x, (int)finalPosition[gameSetting.VisibleMove].y];
            // The piece is taken from the move's end square, put back on its start square, and the
            // end square is cleared.
            checkersBoard.PositionPiece(currentPiece, (int)initialPosition[gameSetting.VisibleMove].x, (int)initialPosition[gameSetting.VisibleMove].y);
            checkersBoard.Pieces[(int)initialPosition[gameSetting.VisibleMove].x, (int)initialPosition[gameSetting.VisibleMove].y] = currentPiece;
            checkersBoard.Pieces[(int)finalPosition[gameSetting.VisibleMove].x, (int)finalPosition[gameSetting.VisibleMove].y] = null;

            // Perform Removed Pieces.
            for (int takenCount = takenPieceSequence[gameSetting.VisibleMove]; takenCount > 0; takenCount--)
            {
                // Captured pieces are restored from RemoveIndex downward, the reverse of the
                // forward step's increment-then-read. A move that took two pieces with RemoveIndex
                // at 5 restores entries 5 and 4 and leaves the cursor at 3.
                int removeX = (int)removedPiecePosition[gameSetting.RemoveIndex].x;
                int removeY = (int)removedPiecePosition[gameSetting.RemoveIndex].y;
                GameObject removedPiece = gameSetting.RemovedPieces[gameSetting.RemoveIndex];
                removedPiece.SetActive(true);
                checkersBoard.Pieces[removeX, removeY] = removedPiece.GetComponent<Piece>();
                checkersBoard.PositionPiece(checkersBoard.Pieces[removeX, removeY], removeX, removeY);
                gameSetting.RemoveIndex--;
            }
        }
        else
        {
            checkersBoard.StartMoveArea.SetActive(false);
            checkersBoard.EndMoveArea.SetActive(false);
        }
    }

    // Public Function For Navigating To Forward in Moves.
    public void ForwardMoveButton()
    {
        Debug.LogError("ForwardMoveButton Visible Move : " + gameSetting.VisibleMove + "\nMove Index : " + gameSetting.MoveIndex);
        // Does nothing once every recorded move is shown, for example when MoveIndex and
        // VisibleMove are both 4.
        if (gameSetting.VisibleMove < gameSetting.MoveIndex)
        {
            if (gameSetting.VisibleMove > 0)
            {
                gameSetting.MoveTexts[gameSetting.VisibleMove - 1].color = Color.white;
            }

            gameSetting.MoveTexts[gameSetting.VisibleMove].color = Color.yellow;
            List<Vector2> initialPositions = gameSetting.InitialPositions;
            List<Vector2> finalPositions = gameSetting.FinalPositions;
            // Highlights the start and end squares of the move about to be replayed, which is
            // indexed by the current VisibleMove.
            checkersBoard.MoveArea((int)initialPositions[gameSetting.VisibleMove].x, (int)initialPositions[gameSetting.VisibleMove].y,
                                    (int)finalPositions[gameSetting.VisibleMove].x, (int)finalPositions[gameSetting.VisibleMove].y);

            List<Vector2> removedPiecePosition = gameSetting.RemovedPiecePositions;
            List<int> takenPieceSequence = gameSetting.NoOfTakenPieces;

            // Perform Moving Piece
            Piece currentPiece = checkersBoard.Pieces[(int)initialPositions[gameSetting.VisibleMove].x, (int)initialPositions[gameSetting.VisibleMove].y];
            checkersBoard.PositionPiece(currentPiece, (int)finalPositions[gameSetting.VisibleMove].x, (int)finalPositions[gameSetting.VisibleMove].y);
            checkersBoard.Pieces[(int)initialPositions[gameSetting.VisibleMove].x, (int)initialPositions[gameSetting.VisibleMove].y] = null;
            checkersBoard.Pieces[(int)finalPositions[gameSetting.VisibleMove].x, (int)finalPositions[gameSetting.VisibleMove].y] = currentPiece;

            // Perform Removed Pieces.
            for (int takenCount = takenPieceSequence[gameSetting.VisibleMove]; takenCount > 0; takenCount--)
            {
                // Increments before reading, so from 3 a two-piece capture hides entries 4 and 5
                // and leaves RemoveIndex at 5, the value a backward step starts from.
                gameSetting.RemoveIndex++;
                int removeX = (int)removedPiecePosition[gameSetting.RemoveIndex].x;
                int removeY = (int)removedPiecePosition[gameSetting.RemoveIndex].y;
                GameObject removedPiece = gameSetting.RemovedPieces[gameSetting.RemoveIndex];
                // The captured piece is hidden, not destroyed, so a backward step can re-enable it
                // and put it back on the board.
                removedPiece.SetActive(false);
                checkersBoard.Pieces[removeX, removeY] = null;
            }
            // Incremented last because every step above indexes the move by its old value.
            gameSetting.VisibleMove++;
        }
    }
    public void DefualtAd()
    {
        // Looks up the popup component on every call, so the scene must contain one.
        FacebookPopup facebookPopup = FindObjectOfType<FacebookPopup>();
        facebookPopup.FaceBookAdd();

    }
}
