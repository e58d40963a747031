/*
 * Pages horizontally through a set of rule or legal panels. Start puts the first panel at x 0 and
 * the rest 1080 units to the right. Each turn slides the current and neighbouring panel over about
 * ten frames, and the dots and arrow buttons follow the page index. Turns come from the arrow
 * handlers or from horizontal swipes, and everything runs only while the owning menu has set
 * IsOpen.
 */
using UnityEngine;
using UnityEngine.UI;

public class OtherMenus : MonoBehaviour 
{
    #region Private Variables
    
    /// <summary>
    /// Set when a finger lands. It tells Reset whether to clear the drag or to cancel a pending
    /// scroll.
    /// </summary>
    private bool touch;
    private bool isDragging;
    private bool scrollRight;
    private bool scrollLeft;
    private bool isScrolling;

    private int dotIndex;

    private float movePosition;

    private Vector2 startPosition;
    private Vector2 deltaSwipe;

    #endregion Private Variables

    #region Public Variables

    public bool IsOpen { get; set; }

    #endregion Public Variables

    #region Public Asset Variables

    [Header("Information Display Objects")]
    [SerializeField]
    private Transform texts;
    [SerializeField]
    private RectTransform[] rules;
    [SerializeField]
    private Image[]dots;

    [Header("Scroll Buttons")] 
    [SerializeField]
    private GameObject forwardButton;
    [SerializeField]
    private GameObject backButton;

    #endregion Public Asset Variables

    #region Properties

    public Transform Texts
    {
        get{ return texts; }
    }

    #endregion Properties

    #region Monobehaviour Functions

    private void Awake() 
    {
        isDragging = false;
        isScrolling = false;
        scrollRight = false;
        scrollLeft = false;
        dotIndex = 0;
        movePosition = 0f;
    }

    private void Start() 
    {
        if (rules.Length > 0)
        {
            rules[0].anchoredPosition = Vector2.zero;
            
            for (int i = 1; i < rules.Length; i++)
            {
                rules[i].anchoredPosition = Vector2.right * 1080;
            }
        }

        if (backButton != null)
        {
            backButton.SetActive(false);
        }
    }

    private void Update() 
    {
        if (IsOpen)
        {
            UpdateTouches();

            if (scrollRight)
            {
                isScrolling = true;

                if (movePosition < 1)
                {
                    movePosition += 0.1f;

                    // Right turn: the current page slides from 0 to -1080 while the next comes in
                    // from 1080. RightButton only arms this below the last index, so dotIndex+1
                    // exists.
                    rules[dotIndex].anchoredPosition = Mathf.Lerp(0, -1080, movePosition) * Vector2.right;

                    rules[dotIndex+1].anchoredPosition = Mathf.Lerp(1080, 0, movePosition) * Vector2.right;
                }
                else
                {
                    isScrolling = false;
                    scrollRight = false;
                    Reset();

                    if (dots.Length > 0)
                    {
                        if (dots[dotIndex] != null)
                        {
                            dots[dotIndex].color = Color.black;
                            dots[dotIndex+1].color = Color.white;
                        }
                    }
            
                    dotIndex++;

                    // With two pages, reaching page 1 both shows back and hides forward.
                    if (dotIndex == 1)
                        backButton.SetActive(true);
                    if (dotIndex == (rules.Length - 1))
                        forwardButton.SetActive(false);
                }
            }

            if (scrollLeft)
            {
                if (movePosition < 1)
                {
                    isScrolling = true;
                    movePosition += 0.1f;
                    // Mirrors the right turn: the current page leaves toward 1080 and the previous
                    // returns from -1080. LeftButton guarantees dotIndex is at least 1.
                    rules[dotIndex].anchoredPosition = Mathf.Lerp(0, 1080, movePosition) * Vector2.right;
                    rules[dotIndex-1].anchoredPosition = Mathf.Lerp(-1080, 0, movePosition) * Vector2.right;
                }
                else
                {
                    isScrolling = false;
                    scrollLeft = false;
                    Reset();

                    if (dots.Length > 0)
                    {
                        if (dots[dotIndex] != null)
                        {
                            dots[dotIndex].color = Color.black;
                            dots[dotIndex-1].color = Color.white;
                        }
                    }

                    dotIndex--;

                    if (dotIndex == 0)
                        backButton.SetActive(false);
                    // Leaving the last page re-shows the forward arrow; e.g. with 4 pages,
                    // arriving at index 2 shows it.
                    if (dotIndex == (rules.Length - 2))
                        forwardButton.SetActive(true);
                }
            }
        }
    }

    #endregion Monobehaviour Functions

    #region Private Functions

    /// <summary>
    /// With a touch recorded, clears only the drag, so an armed scroll keeps running; without one,
    /// cancels any armed scroll. Either way the slide fraction restarts at 0.
    /// </summary>
    private void Reset()
    {
        if (touch)
        {
            touch = false;
            isDragging = false;
            startPosition = Vector2.zero;
            deltaSwipe = Vector2.zero;
        }
        else
        {
            scrollLeft = false;
            scrollRight = false;
        }
        
        movePosition = 0f;
    }

    private void UpdateTouches()
    {
        var currentPosition = Input.mousePosition.y;

        if (Input.touches.Length > 0)
        {
            if (Input.touches[0].phase == TouchPhase.Began)
            {
                touch = true;
                isDragging = true;
                startPosition = Input.touches[0].position;
            }
            else if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
            {
                // A finger lifted mid-slide keeps its drag state; otherwise Reset drops it, so a
                // swipe shorter than the threshold is discarded.
                if (!isScrolling)
                    Reset();
            }
        }

        deltaSwipe = Vector2.zero;

        if (isDragging)
        {
            if (Input.touches.Length > 0)
            {
                deltaSwipe = Input.touches[0].position - startPosition;
            }
            else if (Input.GetMouseButton(0))
            {
                // isDragging is only set by a touch Began, so this branch measures the mouse from
                // that touch's start point.
                deltaSwipe = (Vector2)Input.mousePosition - startPosition;
            }
        }

        // True only when the pointer height lies inside the band, e.g. between 256 and 1600 on a
        // 1920 pixel tall screen.
        if (currentPosition == Mathf.Clamp(currentPosition, Screen.height / 7.5f, Screen.height / 1.2f))
        {
            // A drag of more than 200 pixels rightward shows the previous page, and one leftward
            // shows the next. Reset runs first and clears the drag, so the same drag cannot fire
            // again.
            if (deltaSwipe.x > 200f)
            {
                Reset();
                LeftButton();
            }
            else if (deltaSwipe.x < -200f)
            {
                Reset();
                RightButton();
            }
        }
    }

    #endregion Private Functions

    #region Public Function

    /// <summary>
    /// Arms a turn only when no slide is running and a next page exists, so taps during a slide are
    /// ignored.
    /// </summary>
    public void RightButton()
    {
        if ((!isScrolling) && (!scrollRight) && (dotIndex < (rules.Length - 1)))
        {
            scrollRight = true;
        }
    }

    public void LeftButton()
    {
        if ((!isScrolling) && (!scrollLeft) && (dotIndex > 0))
        {
            scrollLeft = true;
        }
    }

    #endregion Public Function
}
