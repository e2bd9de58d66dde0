/*
 * Toggles one child object between shown and hidden on each click, and records the result in
 * isOpening, which FoldableMenu reads before calling OnButtonClick to decide which way to shift
 * the layout.
 */
using UnityEngine;

public class ParentMenu : MonoBehaviour
{
    public float offset;
    public bool isOpening = false;
    public GameObject child;

    public bool isCanClick = true;
    // Use this for initialization
    void Start()
    {

    }

    public void OnButtonClick()
    {
        // When isCanClick is false, clicks are ignored; both branches below set it back to true.
        if (isCanClick == false)
        {
            return;
        }

        if (!isOpening)
        {
            ShowChildMenu();
        }
        else
        {
            HideChildMenu();
        }
    }

    private void ShowChildMenu()
    {
        child.SetActive(true);
        isCanClick = true;
        isOpening = true;
    }

    private void HideChildMenu()
    {
        child.SetActive(false);
        isCanClick = true;
        isOpening = false;
    }
}
