using UnityEngine;

/// <summary>
/// Jumps the move history to this move's text: it wakes while its move is recorded, so the moves
/// shown then are GameSettings.MoveIndex plus this one.
/// </summary>
public class TopBarMoves : MonoBehaviour 
{
	private int goToIndex;

    private GameUIButtonFunctions uiButtons;
	private CheckersBoard checkersBoard;
	private GameSettings gameSettings;

	private void Awake() 
    {
        uiButtons = FindObjectOfType<GameUIButtonFunctions>();
		checkersBoard = FindObjectOfType<CheckersBoard>();
		gameSettings = FindObjectOfType<GameSettings>();
		goToIndex = gameSettings.MoveIndex + 1;
	}
	
	/// <summary>
	/// Steps one move at a time; each button call must change VisibleMove or these loops never end.
	/// </summary>
	public void GoToMove () 
    {
        if(gameSettings.VisibleMove > goToIndex)
        {
            while(gameSettings.VisibleMove > goToIndex)
            {
                uiButtons.BackwardMoveButton();
            }
        }
        else if(gameSettings.VisibleMove < goToIndex)
        {
            while(gameSettings.VisibleMove < goToIndex)
            {
                uiButtons.ForwardMoveButton();
            }
        }

        // The selection is cleared so no stale highlight stays on a board that has changed.
        if(checkersBoard.SelectedPiece != null)
        {
            checkersBoard.SelectedPiece = null;
            checkersBoard.SelectedArea.transform.position = Vector3.zero;
        }
	}
}
