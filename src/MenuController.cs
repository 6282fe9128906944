using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stack of Pages on one menu tree: the top page is the one in front, and Back pops it. The
/// tree is shown and hidden as a whole by TurnOn and TurnOff, and its pages sit under it.
/// </summary>
public class MenuController : MonoBehaviour
{
    [Tooltip("The first page of the menu: pushed whenever the menu is shown with an empty stack, and the one ResetToInitialPage restarts from.")]
    [SerializeField] private Page _initialPage;

    // The last entry is the top of the stack. A list, so pages can be taken out below the top.
    private readonly List<Page> _pageStack = new List<Page>();

    private Page TopPage => _pageStack[_pageStack.Count - 1];

    private void OnEnable()
    {
        if (_pageStack.Count == 0)
        {
            Push(_initialPage, true);
        }
    }

    public void TurnOn()
    {
        gameObject.SetActive(true);
    }

    public void TurnOff()
    {
        gameObject.SetActive(false);
    }

    public bool IsPageOnTopOfStack(Page page)
    {
        return _pageStack.Count > 0 && TopPage == page;
    }

    /// <summary>
    /// The page goes on top even when it is already in the stack, so pushing it twice stacks it
    /// twice.
    /// </summary>
    public void PushPage(Page page)
    {
        Push(page, false);
    }

    public void PopPage()
    {
        Pop(1, false, true);
    }

    public void PopAllPages()
    {
        Pop(_pageStack.Count, false, false);
    }

    /// <summary>
    /// Closes every page above popTo and pushes push over it. When popTo is not in the stack, the
    /// stack is emptied and popTo pushed first, so it always ends as popTo, push.
    /// </summary>
    public void PopToPageAndPush(Page popTo, Page push, bool instant)
    {
        int index = _pageStack.LastIndexOf(popTo);
        if (index < 0)
        {
            Pop(_pageStack.Count, instant, false);
            Push(popTo, instant);
        }
        else
        {
            Pop(_pageStack.Count - 1 - index, instant, false);
        }

        Push(push, instant);
    }

    /// <summary>
    /// Steps back backSteps pages, at most the whole stack, and pushes the page in their place.
    /// </summary>
    public void ReplacePage(Page page, int backSteps)
    {
        Pop(Mathf.Clamp(backSteps, 0, _pageStack.Count), false, false);
        Push(page, false);
    }

    /// <summary>
    /// Empties the stack and pushes the initial page, both at once.
    /// </summary>
    public void ResetToInitialPage()
    {
        Pop(_pageStack.Count, true, false);
        Push(_initialPage, true);
    }

    /// <summary>
    /// Closes at once every page above the section: the second page of the stack, the one
    /// opened straight from the first page. The menu then reopens on that section.
    /// </summary>
    public void CollapseToSection()
    {
        Pop(Mathf.Max(0, _pageStack.Count - 2), true, true);
    }

    /// <summary>
    /// Page.CloseInstant: a page on top is popped as by PopPage, one lower in the stack is taken
    /// out of it, and either way the page is hidden at once.
    /// </summary>
    internal void ClosePageInstant(Page page)
    {
        int index = _pageStack.LastIndexOf(page);
        if (index >= 0 && index == _pageStack.Count - 1)
        {
            Pop(1, true, true);
            return;
        }

        if (index >= 0)
        {
            _pageStack.RemoveAt(index);
        }

        page.Exit(true);
    }

    private void Push(Page page, bool instant)
    {
        // EnableOnQuestCompletion pushes whichever of its two pages applies, and either may be
        // left unassigned.
        if (page == null)
        {
            return;
        }

        if (_pageStack.Count > 0 && TopPage.ExitOnNewPagePush)
        {
            TopPage.Exit(instant);
        }

        _pageStack.Add(page);
        page.Enter(instant);
    }

    /// <summary>
    /// Takes count pages off the top, each exiting. The page left on top is entered again only
    /// when enterNewTop: a page about to be covered keeps the state it had while covered.
    /// </summary>
    private void Pop(int count, bool instant, bool enterNewTop)
    {
        for (int i = 0; i < count && _pageStack.Count > 0; i++)
        {
            Page page = TopPage;
            _pageStack.RemoveAt(_pageStack.Count - 1);
            page.Exit(instant);
        }

        if (enterNewTop && _pageStack.Count > 0)
        {
            TopPage.Enter(instant);
        }
    }
}
