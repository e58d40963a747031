/*
 * Finds where a checkers piece can move: it may jump orthogonally over an adjacent occupied cell
 * into the empty cell beyond, and from there keep jumping in the same direction. CheckMoves tries
 * all four directions and marks each landing cell in checkersBoard.ValidSlots, using
 * CheckExtraMove to follow chains. It only sets marks and the board's MoveablePiece flag, so
 * clearing them between turns is left to the caller. The jumped cell may hold a piece of either
 * color.
 */
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum Sides { Left, Up, Right, Down };
    public enum PieceColors { Black, White };

    private CheckersBoard checkersBoard;
    public PieceColors pieceColor;

    public bool Moveable { get; private set; }

    private void Awake()
    {
        checkersBoard = FindObjectOfType<CheckersBoard>();
    }

    private void CheckExtraMove(Sides side, int x, int y)
    {
        if (side == Sides.Left && x > 1 &&
            checkersBoard.Pieces[x - 1, y] != null && checkersBoard.Pieces[x - 2, y] == null)
        {
            CheckValidSlots(x - 2, y);
            CheckExtraMove(Sides.Left, x - 2, y);
        }

        // Pieces.Length / 8 is the first dimension when the second is 8; on an 8x8 board it is 8,
        // so x < 6 keeps x + 2 within 7.
        if (side == Sides.Right && x < checkersBoard.Pieces.Length / 8 - 2 &&
            checkersBoard.Pieces[x + 1, y] != null && checkersBoard.Pieces[x + 2, y] == null)
        {
            CheckValidSlots(x + 2, y);
            CheckExtraMove(Sides.Right, x + 2, y);
        }

        if (side == Sides.Down && y > 1 &&
            checkersBoard.Pieces[x, y - 1] != null && checkersBoard.Pieces[x, y - 2] == null)
        {
            CheckValidSlots(x, y - 2);
            CheckExtraMove(Sides.Down, x, y - 2);
        }

        if (side == Sides.Up && y < checkersBoard.Pieces.Length / 8 - 2 &&
            checkersBoard.Pieces[x, y + 1] != null && checkersBoard.Pieces[x, y + 2] == null)
        {
            CheckValidSlots(x, y + 2);
            CheckExtraMove(Sides.Up, x, y + 2);
        }
    }

    private void CheckValidSlots(int x, int y)
    {
        checkersBoard.ValidSlots[x, y] = true;
    }

    /// <summary>
    /// Moveable is reset per call, then set if any direction allows a jump. Example: at x = 6 with
    /// pieces at 5, 3 and 1 and empty cells at 4, 2 and 0 on that row, slots 4, 2 and 0 are all
    /// marked.
    /// </summary>
    public void CheckMoves(int x, int y)
    {
        Moveable = false;

        if (x > 1 && checkersBoard.Pieces[x - 1, y] != null && checkersBoard.Pieces[x - 2, y] == null)
        {
            CheckValidSlots(x - 2, y);
            CheckExtraMove(Sides.Left, x - 2, y);
            Moveable = true;
            checkersBoard.MoveablePiece = true;
        }

        if (x < checkersBoard.Pieces.Length / 8 - 2 &&
            checkersBoard.Pieces[x + 1, y] != null && checkersBoard.Pieces[x + 2, y] == null)
        {
            CheckValidSlots(x + 2, y);
            CheckExtraMove(Sides.Right, x + 2, y);
            Moveable = true;
            checkersBoard.MoveablePiece = true;
        }

        if (y > 1 && checkersBoard.Pieces[x, y - 1] != null && checkersBoard.Pieces[x, y - 2] == null)
        {
            CheckValidSlots(x, y - 2);
            CheckExtraMove(Sides.Down, x, y - 2);
            Moveable = true;
            checkersBoard.MoveablePiece = true;
        }

        if (y < checkersBoard.Pieces.Length / 8 - 2 &&
            checkersBoard.Pieces[x, y + 1] != null && checkersBoard.Pieces[x, y + 2] == null)
        {
            CheckValidSlots(x, y + 2);
            CheckExtraMove(Sides.Up, x, y + 2);
            Moveable = true;
            checkersBoard.MoveablePiece = true;
        }
    }
}
