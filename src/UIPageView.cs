/*
 * Base for tabs that lay items out as pages of up to six cells in a HorizontalScrollSnap. Update
 * builds the grid once the scroll reports init and GetGoodsCount is above zero. CreateGrid adds
 * one page per six items, places cells in two rows and three columns, and adds page dots when
 * there is more than one page. ShowPage then lets the subclass fill each cell through FillCell and
 * fades the cells in while input is locked. Deactivation clears gridCreated and destroys rows,
 * pages and dots, so the next activation rebuilds them.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class UIPageView : UIBaseTab
{
    private const int maxItemsOnPage = 6;
    private const int rowCount = 2;
    public RectTransform content;
    public GameObject rowPrefab;
    public Transform pagePrefab;
    public Transform pageDotParent;
    public HorizontalScrollSnap scroll;

    /// <summary>
    /// Holds every cell across all pages in item order, so cell i shows item i.
    /// </summary>
    protected UIWorkshopRow[] rows;
    private Transform[] pages;
    private int activePageItemsCount;
    private int currentPage;
    private UIPageDot[] pageDots;   
    private bool gridCreated;

    protected virtual int GetGoodsCount()
    {
        return 0;
    }

    public override void OnBecomeInactive()
    {
        base.OnBecomeInactive();
        gridCreated = false;
        UnloadScrollView();
    }

    public virtual void ReloadItems()
    { 

    }

    public void CreateGrid()
    {
        Transform page = null;
        UnloadScrollView();       
      
        int goodCount = GetGoodsCount();
        if (goodCount <= 0)
            return;

        rows = new UIWorkshopRow[goodCount];

        // Ceiling of count divided by 6: 6 items give 1 page, 7 give 2 and 13 give 3.
        int pageCount = ((GetGoodsCount() - 1) / maxItemsOnPage) + 1;
        Vector2 pagePos = Vector2.zero;

        // Pages
        for (int i = 0; i < pageCount; i++)
        {            
            page = (Transform)Instantiate(pagePrefab, pagePos, Quaternion.identity);            
            scroll.AddChild(page.gameObject);           
            // Pages are placed one scroll width plus 10 apart along x.
            pagePos.x += scroll.GetComponent<RectTransform>().sizeDelta.x + 10;

            CreatePageGrid(page, i);
        }

        CreatePageDots();

        ShowPage();
    }

    private void CreatePageGrid(Transform page, int pageNumber)
    {
        int remainder = GetGoodsCount(); // count of elements
       
        int offsetIndex = pageNumber * maxItemsOnPage; // array offset
        GameObject item = null;
       
        remainder -= pageNumber * maxItemsOnPage;
        // With 8 items, page 0 has remainder 8 and so 6 cells. Page 1 has remainder 2 and so 8 - 6
        // = 2 cells.
        int elementsOnPage = remainder > maxItemsOnPage ? maxItemsOnPage : GetGoodsCount() - offsetIndex;

        int rowId = 0;
        UIWorkshopRow row = null;
        float startX = 0;
        float startY = 0;
        
        float[] cellSize = new float[] { 250f, 300f };
        float cellGapX = cellSize[0] + 30;
        float cellGapY = cellSize[1] + 20;

        RectTransform pageRect = page.GetComponent<RectTransform>();
        RectTransform scrollRect = scroll.GetComponent<RectTransform>();

        // Centers a 3 by 2 block: three 250-wide cells with two 30 gaps (810 wide) and two
        // 300-high cells with one 20 gap (620 high). On a 1000 by 800 page this gives centerX 95
        // and centerY 90.
        float centerX = pageRect.rect.width / 2f - (cellSize[0] * 3 + 60) / 2f;
        float centerY = pageRect.rect.height / 2f - (cellSize[1] * 2 + 20) / 2f;
       
        startX = centerX;
        startY = -centerY;
        for (int i = 0; i < elementsOnPage; i++)
        {
            item = (GameObject)Instantiate(rowPrefab, new Vector3(startX, startY, 0), Quaternion.identity);
            item.transform.SetParent(page, false);
            row = item.GetComponent<UIWorkshopRow>();
            row.scrollElement.SetData(scrollRect, row.transition);

            rows[offsetIndex] = row;
            offsetIndex++;

            // Cells fill top to bottom, then move right. Cell 0 is top left, cell 1 is below it,
            // and cell 2 starts the next column 280 units to the right.
            if (rowId < rowCount - 1)
            {
                rowId++;
                startY -= cellGapY;
            }
            else
            {
                rowId = 0;
                startY = -centerY;
                startX += cellGapX;
            }
        }
    }

    protected virtual void FillCell(UIWorkshopRow cell, int index)
    { 

    }

    private System.Collections.IEnumerator UpdatePageViewElements(float pauseTime)
    {
        yield return new WaitForSeconds(pauseTime);

        if (rows != null)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i].scrollElement.RecalcAlpha(); 
            }
        }              
    }

    private void ShowPage()
    {       
        int remainder = rows.Length;
        if (remainder <= 0)
        {
            UILockScreen.instance.EnableInput(true);
            return;
        }
            
        for (int i = 0; i < remainder; i++)
        {
            FillCell(rows[i], i);
            rows[i].transition.Init();
            rows[i].transition.FadeIn(Utils.ITEM_FADE_TIME);
        }

        // Input stays locked for the fade time plus 0.1 seconds. The coroutine recalculates each
        // cell's alpha after the same pause, once the fades are done.
        UILockScreen.instance.EnableInput(false);
        UILockScreen.instance.EnableInputAfterPause(Utils.ITEM_FADE_TIME + 0.1f);

        StartCoroutine(UpdatePageViewElements(Utils.ITEM_FADE_TIME + 0.1f));
    }

    public void UnloadScrollView()
    {
        currentPage = 0;
        if (rows != null)
        {
            for (int i = 0; i < rows.Length; i++)
                Destroy(rows[i].gameObject);
            rows = null;
        }

        // The number of pages to remove is recomputed from GetGoodsCount, so the item count must
        // still match the one the pages were built with. Pages are always taken from index 0.
        if (content.childCount > 0)
        {
            int pageCount = ((GetGoodsCount() - 1) / maxItemsOnPage) + 1;
            GameObject removedObject = null;

            for (int i = 0; i < pageCount; i++)
            {
                scroll.RemoveChild(0, out removedObject);
                Destroy(removedObject);
            }
        }

        RemovePageDots();
    }

    public override void FadeInElements(float fadeTime, int subPanel)
    {
        base.FadeInElements(fadeTime, subPanel);

        if (rows != null)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                // Only active cells fade in.
                if (rows[i].gameObject.activeSelf)
                    rows[i].transition.FadeIn(fadeTime);
            }
        }

        // Indicators
        if (pageDots != null)
        {
            for (int i = 0; i < pageDots.Length; i++)
            {
                pageDots[i].transition.FadeIn(fadeTime);
            }
        }
    }

    public override void FadeOut(float fadeTime, int subPanel)
    {
        base.FadeOut(fadeTime, subPanel);

        if (rows != null)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i].transition.FadeOut(fadeTime);
            }
        }

        // Indicators
        if (pageDots != null)
        {
            for (int i = 0; i < pageDots.Length; i++)
            {
                pageDots[i].transition.FadeOut(fadeTime);
            }
        }
    }

    private void CreatePageDots()
    {
        int pageCount = ((GetGoodsCount() - 1) / maxItemsOnPage) + 1;

        // A single page gets no dots, and pageDots stays null.
        if (pageCount == 1) return;

        GameObject dot = null;
        UIPageDot pageDot = null;

        pageDots = new UIPageDot[pageCount];
        for (int i = 0; i < pageCount; i++)
        {
            dot = (GameObject)Instantiate(MainMenu.instance.pageDotPrefab, new Vector3(), Quaternion.identity);
            dot.transform.SetParent(pageDotParent, false);
            pageDot = dot.GetComponent<UIPageDot>();
            pageDot.transition.FadeIn(fadeInTime);

            pageDots[i] = pageDot;
        }

        UpdateCurrentPageDot(0);
    }

    private void UpdateCurrentPageDot(int newPage)
    {
        currentPage = newPage;
        if (pageDots == null) return;
        for (int i = 0; i < pageDots.Length; i++)
        {
            pageDots[i].image.sprite = MainMenu.instance.pageDot;
        }
        // A page index past the last dot leaves every dot unselected.
        if ((currentPage < pageDots.Length))
        {
            UIPageDot activeDot = pageDots[currentPage];
            activeDot.image.sprite = MainMenu.instance.pageDotSelected;
        }
    }

    private void RemovePageDots()
    {
        if (pageDots != null)
        {
            for (int i = 0; i < pageDots.Length; i++)
                Destroy(pageDots[i].gameObject);
            pageDots = null;
        }
    }

    protected override void Update()
    {
        base.Update();

        // gridCreated makes this run once per activation; OnBecomeInactive resets it.
        if (scroll.init && !gridCreated && GetGoodsCount() > 0)
        {
            gridCreated = true;
            CreateGrid();
        }
    }

}
