/*
 * Runs the in-game scrap almanac: a Spine skeleton whose animation tracks show a handle, page
 * bookmarks, scrap slots, counters and newspaper strips, backed by a list of scrap records.
 * PickupScrap marks scraps collected and new, ActivateAlmanach and DeactivateAlmanach show or hide
 * the handle, and ClickHandle opens the book, after which ClickBookmark and ClickArrow change
 * currentPage and play a page-turn animation. Page contents are drawn by the LoadPage coroutine,
 * started on opening and whenever the skeleton raises a change-page event; it reveals collected
 * scraps, clears their new flag and saves. A short Pause lockout after each open, close or page
 * turn makes clicks during the animation be ignored.
 */
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;
using ParticlePlayground;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlmanachManager : MonoBehaviour
{
    /// <summary>
    /// One scrap record; page and id place it in a slot, and id counts from 1 because it selects
    /// slot-&lt;id&gt; and scrapSlotBones[id - 1].
    /// </summary>
    [System.Serializable]
    public class AlmanachScrap
    {
        public int page;
        public int id;
        public bool isCollected;
        /// <summary>
        /// Set on collection and cleared only when LoadPage shows the scrap; any new scrap makes
        /// the handle glow and its page's bookmark blue.
        /// </summary>
        public bool isNew;
        /// <summary>
        /// Quest scraps are never drawn at random by ash pickups; they are matched by questAct and
        /// questPosition against the picked-up ScrapScript's act and pos.
        /// </summary>
        public bool isQuestScrap;
        public int questAct;
        public int questPosition;
    }

    [HideInInspector]
    public static AlmanachManager instance;

    private bool isActivated = false;
    [HideInInspector]
    public bool isOpen = false;
    private int currentPage = 1;
    public SkeletonAnimation skel;    
    public int totalPages;
    public GameObject mainMenus;
    public GameObject scrapConfetti;

    public List<AlmanachScrap> scraps = new List<AlmanachScrap>();
    /// <summary>
    /// Last shuffled candidate list built by an ash pickup, kept for inspection only.
    /// </summary>
    public List<AlmanachScrap> visibleTestFiteredScraps;
    public List<Collider2D> handleColls = new List<Collider2D>();
    public List<Collider2D> bookmarkColliders = new List<Collider2D>();
    /// <summary>
    /// Ascending page numbers that hold at least one collected scrap; rebuilt on each opening and
    /// used by the arrows to skip empty pages.
    /// </summary>
    private List<int> activePages = new List<int>();
    public List<Transform> scrapSlotBones = new List<Transform>();

    public List<Collider2D> newspaperColls = new List<Collider2D>();

    public SpriteFader almanachBG;
    public GameObject scrapEffect;

    /// <summary>
    /// Whether track 80 is playing the glow loop, so opening knows to play glow-off rather than
    /// just clearing the track.
    /// </summary>
    private bool handleIsGlowing = false;
    /// <summary>
    /// True during the lockout started by Pause; the bookmark, arrow and handle clicks ignore input
    /// while it is set.
    /// </summary>
    private bool isPaused = false;

    private void Awake()
    {
        instance = this;
    }

    public void AlmanachTint(int act, string tintAnim, bool bossAct)
    {
        StartCoroutine(AlmanachTintingRoutine(act, tintAnim, bossAct));
    }

    /// <summary>
    /// Tints run on track 5; a normal act appends its number to the animation name, so act 2 with
    /// tint-act- plays tint-act-2, while a boss act uses the name as given. The skeleton is enabled
    /// for three frames so the animation is applied even while the almanac is hidden, then hidden
    /// again unless it has been activated meanwhile.
    /// </summary>
    IEnumerator AlmanachTintingRoutine(int act, string tintAnim, bool bossAct)
    {
        skel.gameObject.SetActive(true);

        if (!bossAct)
        {
            skel.state.SetAnimation(5, tintAnim + act, false);
        }
        else
        {
            skel.state.SetAnimation(5, tintAnim, false);
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (!isActivated)
        {
            skel.gameObject.SetActive(false);
        }        
    }

    void Start()
    {        
        // Animation events drive page loading and the final hide after deactivation, see
        // AnimationEventListener.
        skel.state.Event += AnimationEventListener;
       
        // Bookmarks start unclickable; SetBookmarks enables one per page once that page has a
        // collected scrap.
        foreach (Collider2D c in bookmarkColliders)
        {
            c.enabled = false;
        }

        // Applies the act 1 tint at startup.
        StartCoroutine(AlmanachTintingRoutine(1, "tint-act-", false));
    }

    /// <summary>
    /// Pages 2 to 5 are kept only once highestSavegameValue exceeds 200, 300, 400 and 500
    /// respectively, so a value of exactly 300 unlocks page 2 but not page 3, while pages 1 and 6
    /// to 8 are always kept. The result is ordered by page in that sequence rather than by list
    /// position, and scraps on any other page are dropped.
    /// </summary>
    private List<AlmanachScrap> actFilteredScraps(List<AlmanachScrap> list)
    {
        List<AlmanachScrap> filteredScraps = new List<AlmanachScrap>();

        int highestSavegameValue = SavegameSystem.instance.highestSavegameValue;
        
        if (highestSavegameValue > 200)
        {
            filteredScraps.AddRange(list.FindAll(s => s.page == 2));
        }
        if (highestSavegameValue > 300)
        {
            filteredScraps.AddRange(list.FindAll(s => s.page == 3));
        }
        if (highestSavegameValue > 400)
        {
            filteredScraps.AddRange(list.FindAll(s => s.page == 4));
        }
        if (highestSavegameValue > 500)
        {
            filteredScraps.AddRange(list.FindAll(s => s.page == 5));
        }

        filteredScraps.AddRange(list.FindAll(s => s.page == 1));
        filteredScraps.AddRange(list.FindAll(s => s.page == 6));
        filteredScraps.AddRange(list.FindAll(s => s.page == 7));
        filteredScraps.AddRange(list.FindAll(s => s.page == 8));

        return filteredScraps;
    }

    public void PickupScrap(bool isAshScrap, GameObject scrapGO)
    {
        // True only when this pickup turned an uncollected scrap into a collected one; it decides
        // whether the handle starts glowing.
        bool scrapCollected = false;

        // ash scrap
        if (isAshScrap)
        {
            // find potential scraps
            List<AlmanachScrap> potentialScraps = scraps.FindAll(s => s.isQuestScrap == false && s.isCollected == false);

            // filter act
            potentialScraps = actFilteredScraps(potentialScraps);
            
            // shuffle potential scraps
            potentialScraps.Shuffle();
            
            // save for test utility
            visibleTestFiteredScraps = potentialScraps;

            // try to pick scrap from current act
            AlmanachScrap p = potentialScraps.Find(s => s.page == PatientManager.instance.currentAct);

            // A roll from 1 to 100; a scrap from the current act's page is granted on 36 or more,
            // about a 65 percent chance, and otherwise the pickup counts as a duplicate even if
            // other pages still have uncollected scraps. Example: a roll of 35 with an uncollected
            // current-act scrap gives the duplicate sound.
            int chance = UnityEngine.Random.Range(1, 101);

            if (p != null)
            {                
                // If the player has no ordinary scrap from the current act's page yet, the roll is
                // forced to 100 so the first one is guaranteed.
                if (scraps.Find(s => s.isCollected == true && s.isQuestScrap == false && s.page == PatientManager.instance.currentAct) == null)
                {
                    // no scraps from current act are collected - guarantee a new scraps
                    chance = 100;
                }

                // pickup percentage
                if (chance > 35)
                {
                    // ok
                    p.isCollected = true;
                    p.isNew = true;                    
                }
                else
                {
                    // duplicate anyway
                    p = null;
                }
            }
            else
            {
                // With nothing left on the current act's page, the first shuffled candidate from
                // any unlocked page is taken, which is a random pick; an empty list leaves p null
                // and plays the duplicate sound.
                p = potentialScraps.Count > 0 ? potentialScraps[0] : null;
            }

            if (p != null)
            {                
                // Repeating the flags is harmless for the current-act case and needed for the
                // fallback pick.
                p.isCollected = true;
                p.isNew = true;
                scrapCollected = true;
                DarkTonic.MasterAudio.MasterAudio.PlaySound("scrap-collect", 1);
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySound("scrap-collect-duplicate", 1);
            }

            // Confetti is spawned for new and duplicate pickups alike.
            GameObject confetti = Instantiate(scrapConfetti, scrapGO.transform.position, Quaternion.identity);
            confetti.GetComponent<PlaygroundParticlesC>().emit = true;
        }

        // quest scrap
        else
        {
            // find scrap
            ScrapScript s = scrapGO.GetComponent<ScrapScript>();
            // Quest scraps are identified by act and position, not by page or id.
            AlmanachScrap p = scraps.Find(a => a.isQuestScrap == true && a.questAct == s.act && a.questPosition == s.pos);

            if (p == null)
            {
                Debug.LogWarning("Warning: Quest Scrap was not found in list.");
            }
            else if (p.isCollected == false)
            {
                p.isCollected = true;
                p.isNew = true;
                scrapCollected = true;
                DarkTonic.MasterAudio.MasterAudio.PlaySound("scrap-collect", 1);
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySound("scrap-collect-duplicate", 1);
            }

            // A missing record maps to act 0, position 0, which matches none of the checks below;
            // for a found scrap the achievement is set on every pickup, duplicates included.
            int act = p != null ? p.questAct : 0;
            int pos = p != null ? p.questPosition : 0;
            
            if (act == 1 && pos == 22)
            {
                SteamAchievements.instance.SetAchievement("CIGARETTE_SCRAP");
            } else if (act == 2 && pos == 16)
            {
                SteamAchievements.instance.SetAchievement("PARTY_INVITATION_SCRAP");
            }
            else if (act == 2 && pos == 20)
            {
                SteamAchievements.instance.SetAchievement("WEDDING_RING_SCRAP");
            }
            else if (act == 3 && pos == 20)
            {
                SteamAchievements.instance.SetAchievement("CHICKEN_LEG_SCRAP");
            }
            else if (act == 4 && pos == 13)
            {
                SteamAchievements.instance.SetAchievement("INSPECTOR_SCRAP_1");
            }
            else if (act == 4 && pos == 26)
            {
                SteamAchievements.instance.SetAchievement("INSPECTOR_SCRAP_2");
            }
            else if (act == 5 && pos == 10)
            {
                SteamAchievements.instance.SetAchievement("GHOSTJEWEL_SCRAP");
            }
            // check if all other scraps are collected
            if (scraps.FindAll(x => x.isQuestScrap == true && x.isCollected == true).Count == 9)
            {
                // Reached when the count of collected quest scraps is exactly 9.
                SteamAchievements.instance.SetAchievement("ALL_SPECIAL_SCRAPS_COLLECTED");
            }

            GameObject confetti = Instantiate(scrapConfetti, scrapGO.transform.position, Quaternion.identity);
            confetti.GetComponent<PlaygroundParticlesC>().emit = true;

            
        }

        // check if this is the first scrap collected
        if (scraps.FindAll(x => x.isCollected == true).Count == 1)
        {
            // Reached whenever exactly one scrap of either kind is collected in total, including
            // on a duplicate pickup at that point.
            SteamAchievements.instance.SetAchievement("FIRST_SCRAP");
        }

        // The glow only starts for a genuinely new scrap and is not restarted if already on;
        // opening the almanac turns it off.
        if (handleIsGlowing == false)
        {
            if (scrapCollected)
            {
                handleIsGlowing = true;
                skel.state.SetAnimation(80, "glow-idle", true);                
            }
        }
        // At act 1 position 17 a pickup stops the block manager's break, as closing the almanac
        // does at the same spot.
        if (PatientManager.instance.currentAct == 1 && PatientManager.instance.currentPosition == 17)
        {
            BlockManager.instance.StopBreak();
        }
    }

    /// <summary>
    /// Track 70 shows how many scraps of currentPage are collected and track 71 the page's total,
    /// so a page of 12 with 5 collected plays num-first-5 and num-last-12. Track 70 also carries
    /// the bookmark-active animation, which this call replaces once the page has loaded.
    /// </summary>
    private void SetNums()
    {
        List<AlmanachScrap> scrapsOfCurrentPage = scraps.FindAll(s => s.page == currentPage);
        skel.state.SetAnimation(70, "num-first-" + scrapsOfCurrentPage.FindAll(s => s.isCollected == true).Count.ToString(), false);
        skel.state.SetAnimation(71, "num-last-" + scrapsOfCurrentPage.Count, false);
    }

    /// <summary>
    /// Pages without any collected scrap keep their bookmark disabled and untouched. For the rest,
    /// track 60 + p loops blue while the page has new scraps, switched to a one-shot fade on
    /// currentPage, and track 50 + p shows gold when every scrap of the page is collected, gray
    /// otherwise. bookmarkColliders needs one entry per page from 1 to totalPages.
    /// </summary>
    private void SetBookmarks()
    {
        int pagesComplete = 0;
        for (int p = 1; p <= totalPages; p++)
        {
            List<AlmanachScrap> scrapsOfPage = scraps.FindAll(s => s.page == p);
            int scrapsOfPageCollected = scrapsOfPage.FindAll(s => s.isCollected == true).Count;

            if (scrapsOfPageCollected > 0)
            {
                bookmarkColliders[p - 1].enabled = true;
                if (scrapsOfPage.FindAll(s => s.isNew == true).Count > 0)
                {
                    // new scraps found on this page
                    skel.state.SetAnimation(60 + p, "bookmark-" + p + "-blue", true);
                    // LoadPage calls this before clearing isNew, so the page being opened still
                    // counts as new here and gets the fade instead of the loop.
                    if (currentPage == p)
                    {
                        // new scrap found on current page
                        skel.state.SetAnimation(60 + p, "bookmark-" + p + "-blue-fade", false);
                    }                    

                    if (scrapsOfPageCollected == scrapsOfPage.Count)
                    {                        
                        skel.state.SetAnimation(50 + p, "bookmark-" + p + "-gold", false);
                        pagesComplete++;
                    }
                    else
                    {
                        skel.state.SetAnimation(50 + p, "bookmark-" + p + "-gray", false);
                    }                    
                }
                else if (scrapsOfPageCollected == scrapsOfPage.Count)
                {
                    skel.state.SetAnimation(50 + p, "bookmark-" + p + "-gold", false);
                    pagesComplete++;
                }
                else
                {
                    skel.state.SetAnimation(50 + p, "bookmark-" + p + "-gray", false);
                }
            }            
        }

        if (pagesComplete > 0)
        {
            SteamAchievements.instance.SetAchievement("ALMANACH_ONE_PAGE_COMPLETE");
        }
        // Set only when exactly 8 pages are gold, regardless of totalPages.
        if (pagesComplete == 8)
        {
            SteamAchievements.instance.SetAchievement("ALMANACH_COMPLETE");
        }
    }

    /// <summary>
    /// id is a page number. Only currentPage and the animations change here; the page is redrawn by
    /// LoadPage when the skeleton raises change-page. Clicking the page already shown does nothing.
    /// </summary>
    public void ClickBookmark(int id)
    {
        if (isActivated && isOpen && isPaused == false && currentPage != id)
        {
            currentPage = id;
            skel.state.SetAnimation(70, "bookmark-" + currentPage + "-active", false);
            skel.state.SetAnimation(0, "new-page", false);
            skel.state.SetAnimation(100, "press-bookmark-" + id.ToString(), false);
            MasterAudio.PlaySound("almanach-switch-page", 1);
            Pause(0.6f);
        }
    }

    /// <summary>
    /// Walks pages 1 to totalPages in order, so the list stays ascending.
    /// </summary>
    private void RefreshActivePages()
    {
        activePages.Clear();

        for (int p = 1; p <= totalPages; p++)
        {
            List<AlmanachScrap> scrapsOfPage = scraps.FindAll(s => s.page == p && s.isCollected == true);
            if (scrapsOfPage.Count > 0)
            {
                activePages.Add(p);
            }
        }
    }

    /// <summary>
    /// Moves through activePages, wrapping at either end, and does nothing with fewer than two such
    /// pages. Example with activePages 1, 3, 6: next from 3 gives 6, next from 6 gives 1 because 7
    /// exceeds the last entry, and previous from 1 gives 6.
    /// </summary>
    public void ClickArrow(bool nextPage)
    {
        if (isActivated && isOpen && isPaused == false && activePages.Count > 1)
        {
            if (nextPage)
            {
                if (currentPage + 1 > activePages[activePages.Count - 1])
                {
                    currentPage = activePages[0];
                }
                else
                {
                    // IndexOf looks up currentPage's place in activePages, so this step relies on
                    // currentPage being one of them.
                    currentPage = activePages[activePages.IndexOf(currentPage) + 1];
                }
                skel.state.SetAnimation(150, "press-arrow-right", false);
            }
            else
            {
                if (currentPage <= activePages[0])
                {
                    currentPage = activePages[activePages.Count - 1];
                }
                else
                {
                    currentPage = activePages[activePages.IndexOf(currentPage) - 1];
                }
                skel.state.SetAnimation(151, "press-arrow-left", false);
            }
            skel.state.SetAnimation(70, "bookmark-" + currentPage + "-active", false);
            skel.state.SetAnimation(0, "new-page", false);
            MasterAudio.PlaySound("almanach-switch-page", 1);
            Pause(0.6f);
        }
    }

    IEnumerator LoadPage()
    {
        // Tracks 1 to 18 cover the per-slot tracks 10 + id for ids 1 to 8, so animations left from
        // the previous page's slots stop.
        for (int i = 1; i <= 18; i++)
        {
            skel.state.ClearTrack(i);
        }

        skel.state.SetAnimation(100, "hide-all", false);
        skel.state.SetAnimation(101, "setup-page-" + currentPage, false);
        SetBookmarks();

        // Three frames pass after hide-all and setup-page start before the slot attachments below
        // are set.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        List<AlmanachScrap> currentScraps = scraps.FindAll(s => s.isCollected == true && s.page == currentPage);        

        bool newScrapsWereSeen = false;

        foreach (AlmanachScrap s in currentScraps)
        {
            // Example: scrap id 5 on page 3 puts attachment almanach/almanach-3-5 into slot-5.
            skel.skeleton.SetAttachment("slot-" + s.id.ToString(), "almanach/almanach-" + currentPage.ToString() + "-" + s.id.ToString());

            // New scraps get the effect, parented to their slot bone, and a fade-in; the flag is
            // cleared here, so each shows as new only once.
            if (s.isNew)
            {
                s.isNew = false;
                Instantiate(scrapEffect, scrapSlotBones[s.id - 1].position, Quaternion.identity, scrapSlotBones[s.id - 1]);
                skel.state.SetAnimation(10 + s.id, "fade-slot-" + s.id.ToString(), false);
                newScrapsWereSeen = true;
            }
            else
            {                
                skel.state.SetAnimation(10 + s.id, "make-visible-slot-" + s.id.ToString(), false);
            }
        }

        // Saves once per load and only when some flag was cleared, so paging through already seen
        // scraps writes nothing.
        if (newScrapsWereSeen)
        {
            SavegameSystem.instance.SaveScrapsSavegame();
            MasterAudio.PlaySound("almanach-blue-dust", 1);
        }

        SetNums();
    }

    /// <summary>
    /// The skeleton is always shown, but the rest runs only on the first call after a deactivation.
    /// forceGlow lights the handle even when no scrap is new.
    /// </summary>
    public void ActivateAlmanach(bool forceGlow)
    {
        skel.gameObject.SetActive(true);

        if (isActivated == false)
        {
            isActivated = true;
            handleIsGlowing = false;
            foreach (Collider2D c in handleColls)
            {
                c.enabled = true;
            }

            skel.state.SetAnimation(0, "activate", false);

            if (scraps.Exists(s => s.isNew == true) || forceGlow)
            {
                handleIsGlowing = true;
                MasterAudio.PlaySound("almanach-activate-new-scraps", 1);
                skel.state.SetAnimation(80, "glow-idle", true);
            }
            else
            {
                MasterAudio.PlaySound("almanach-activate", 1);
                skel.state.SetAnimation(80, "nonglow-idle", true);
            }
        }
    }



    /// <summary>
    /// The close animation plays only if the book was open; deactivate is queued after it on track
    /// 0, and its deactivated event hides the skeleton.
    /// </summary>
    public void DeactivateAlmanach()
    {
        if (isActivated == true)
        {
            isActivated = false;
            foreach (Collider2D c in handleColls)
            {
                c.enabled = false;
            }

            if (isOpen)
            {
                isOpen = false;
                almanachBG.FadeOut(2, 0);
                skel.state.SetAnimation(0, "close", false);
            }

            skel.state.AddAnimation(0, "deactivate", false, 0f);
        }
    }

    /// <summary>
    /// Each strip animates on its own track, 200 + stripNum.
    /// </summary>
    public void PressNewspaperStrip(int stripNum)
    {
        skel.state.SetAnimation(200 + stripNum, "press-newspaper-" + stripNum.ToString(), false);
    }

    /// <summary>
    /// Toggles the book; ignored during an act change, while not activated, or during the lockout.
    /// In the init game state the main menus are hidden while it is open and shown again on close.
    /// </summary>
    public void ClickHandle()
    {
        if (PatientManager.instance.isChangingAct == false && isActivated && isPaused == false)
        {
            if (isOpen == false)
            {
                if (PatientManager.instance.gameState == "init")
                {
                    mainMenus.SetActive(false);
                }
                
                isOpen = true;

                // Opens on the page of the first new scrap in list order, otherwise on the last
                // page viewed.
                if (scraps.Find(s => s.isNew == true) != null)
                {
                    currentPage = scraps.Find(s => s.isNew == true).page;                    
                } 

                MasterAudio.PlaySound("almanach-open", 1);
                almanachBG.FadeIn(2, 0.2f);
                if (handleIsGlowing)
                {
                    skel.state.SetAnimation(80, "glow-off", false);
                }
                else
                {
                    skel.state.ClearTrack(80);
                }
                
                handleIsGlowing = false;
                skel.state.AddAnimation(0, "open", false, 0f);
                skel.state.SetAnimation(70, "bookmark-" + currentPage + "-active", false);

                // One strip per newspaper read: with highestNewspaperRead 3, tracks 200 to 202
                // play set-newspaper-1 to 3 and colliders 0 to 2 are enabled, so newspaperColls
                // must hold at least that many entries.
                for (int i = 0; i < SavegameSystem.instance.highestNewspaperRead; i++)
                {
                    skel.state.SetAnimation(200 + i, "set-newspaper-" + (i + 1).ToString(), false);
                    
                    newspaperColls[i].enabled = true;
                }

                // Rebuilt before any arrow click can happen, since pickups may have added pages
                // since the last opening.
                RefreshActivePages();
                StartCoroutine(LoadPage());
                Pause(0.6f);
            }
            else
            {
                if (PatientManager.instance.gameState == "init")
                {
                    mainMenus.SetActive(true);
                }
                
                isOpen = false;

                foreach (Collider2D c in newspaperColls)
                {
                    c.enabled = false;
                }

                MasterAudio.PlaySound("almanach-close", 1);
                almanachBG.FadeOut(2, 0);
                skel.state.AddAnimation(0, "close", false, 0f);

                // Scraps still flagged new, collected but not yet displayed, relight the glow
                // after closing.
                if (scraps.Exists(s => s.isNew == true))
                {
                    handleIsGlowing = true;
                    skel.state.SetAnimation(80, "glow-idle", true);
                }
                else
                {
                    skel.state.SetAnimation(80, "nonglow-idle", true);
                }
                Pause(0.6f);

                if (PatientManager.instance.currentAct == 1 && PatientManager.instance.currentPosition == 17)
                {
                    BlockManager.instance.StopBreak();
                }                
            }
        }
    }

    /// <summary>
    /// Starts the lockout only if none is running; a call during one neither restarts nor extends
    /// it.
    /// </summary>
    private void Pause(float duration)
    {
        if (isPaused == false)
        {
            isPaused = true;
            StartCoroutine(PauseRoutine(duration));
        }        
    }

    IEnumerator PauseRoutine(float duration)
    {
        yield return new WaitForSeconds(duration);
        isPaused = false;
    }
    
    /// <summary>
    /// Events are matched by their string form: change-page redraws currentPage and deactivated
    /// hides the skeleton.
    /// </summary>
    private void AnimationEventListener(Spine.TrackEntry trackEntry, Spine.Event e)
    {        

        if (e.ToString() == "change-page")
        {
            StartCoroutine(LoadPage());
        }

        if (e.ToString() == "deactivated")
        {
            skel.gameObject.SetActive(false);
        }
    }
}
