/*
 * Rebuilds the main menu tale list. It destroys the old pages and paging bullets, then creates one
 * page and one bullet per page. Each page is filled with its slice of tales_data, and a Kidoz
 * button is added to the current page when Kidoz is active. talesLoaded is reset so buttons can
 * count themselves again. Finally the container is shifted by the page width per page before the
 * 1-based taleListPage, and the list is flagged as initialised. Start and Update are empty; the
 * static generateTalesButtons does all the work.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJSON;

public class MainMenu : MonoBehaviour {

    void Start() {
        
    }

    void Update() { 

    }



    public static void generateTalesButtons() {
        // When coming from the single-tale landing, the tale list is reordered before pages are
        // cut from it.
        if (AppMaster.Config.comes_from_single && AppMaster.Config.UseNewSingleTaleLanding) { // We need to swap tales in Main Menu.
            AppMaster.Config.MakeTheTaleList2by2();
        }
        AppMaster.TaleButtonLoading = false;
        int pagesCount = AppMaster.Config.tales_pages_count;

        GameObject talesBulletList = GameObject.FindGameObjectWithTag("TalesListPaging");
        // Bullets and the gaps between them are 40 wide. For example, 3 pages give (3*2-1)*40 =
        // 200.
        float newCalculatedWidth = ((pagesCount*2)-1) * 40; 
        talesBulletList.GetComponent<RectTransform>().sizeDelta = new Vector2(newCalculatedWidth , 40);
        foreach (Transform child in talesBulletList.transform) {
            Destroy(child.gameObject);
        }

        GameObject talesContainer = GameObject.FindGameObjectWithTag("TalesList");
        // Pages sit side by side, each tales_page_width wide. The same value is used for the
        // height.
        float talesContainerWidth = AppMaster.Config.tales_page_width*pagesCount;
        talesContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(talesContainerWidth ,AppMaster.Config.tales_page_width);
		foreach (Transform child in talesContainer.transform) {
            Destroy(child.gameObject);
        }

       
	
        // Reset before buttons are created, since the buttons increment it as they initialize.
        AppMaster.talesLoaded = 0;
        for (int pg = 0; pg < pagesCount; pg++) {
            GameObject talesPage = Instantiate(AppMaster.TalesPg, Vector3.zero, Quaternion.identity) as GameObject;
            talesPage.transform.SetParent(talesContainer.transform);
            talesPage.transform.localScale = new Vector3(1, 1, 1);

            int taleIndex = 0;
            int fromId = 0;
            int toId = 0;

            // Page pg takes tales_data indices from fromId up to, but not including, toId. With 6
            // per page, page 1 gets 6 to 11.
            fromId = pg * AppMaster.Config.tales_per_page;
            toId = (pg + 1) * AppMaster.Config.tales_per_page;
            // The Kidoz button takes one slot on the current page. That page therefore gets one
            // tale fewer, and later pages shift back by one. For example, with 6 per page and
            // taleListPage 1, page 0 gets 0 to 4 and page 1 gets 5 to 10.
            if (AppMaster.Config.KidozActive) {
                if (pg == AppMaster.Config.taleListPage - 1) {
                    toId = toId - 1;
                } else if (pg > AppMaster.Config.taleListPage - 1) {
                    fromId = fromId - 1;
                    toId = toId - 1;
                }
            }

            int displayPostion = 0;
            foreach (JSONNode row in AppMaster.Config.tales_data.Childs) {
                if (fromId <= taleIndex && taleIndex < toId) {

                    // A 1-based position within this page, counted only for tales that fall in
                    // range.
                    displayPostion++;

                    GameObject taleButton = Instantiate(AppMaster.TaleBtn, Vector3.zero, Quaternion.identity) as GameObject;

                    taleButton.GetComponent<TaleButtonBehaviour>().bundleVersion = row["bundle_created"].AsInt;
                    taleButton.GetComponent<TaleButtonBehaviour>().taleId = row["id"].AsInt;
			        taleButton.GetComponent<TaleButtonBehaviour>().taleName = (string) row["title"];

                    // On page 0, positions 1, 2, 3, 5 and 6 are marked as first-page tales.
                    // Position 4 is marked only when single_tale_id is -1.
                    bool isFirstPageTale = false;
                    if (pg == 0) {
                        List<int> firstPageMandatoryTales = new List<int> { 1 , 2, 3, 5, 6};
                        if (AppMaster.Config.single_tale_id == -1) {
                            firstPageMandatoryTales.Add(4);
                        }
                        isFirstPageTale = firstPageMandatoryTales.Contains(displayPostion);
                    }
                    taleButton.GetComponent<TaleButtonBehaviour>().IsFirstPageTale = isFirstPageTale;
                  


                    taleButton.transform.SetParent(talesPage.transform);
                    taleButton.transform.localScale = new Vector3(1, 1, 1);

                    AppMaster.continue_loading_tales = true;

                    // Buttons on the current page always start loading. Buttons on other pages
                    // load only when LoadAllTaleButtons is set; otherwise they are created
                    // inactive.
                    if (pg == AppMaster.Config.taleListPage-1) {
                        taleButton.GetComponent<TaleButtonBehaviour>().PrepareToLoadStuff();
                    } else if (AppMaster.Config.LoadAllTaleButtons) {
                        taleButton.GetComponent<TaleButtonBehaviour>().PrepareToLoadStuff();
                    } else {
                        taleButton.SetActive(false);
                    }
                }
                else if (toId < taleIndex) {
                    // Ends the scan once the index passes this page's range. Tales before fromId
                    // are simply counted past.
                    break;
                }
                taleIndex++;
            }

            if (pg == AppMaster.Config.taleListPage - 1 && AppMaster.Config.KidozActive) {
                GameObject kidozButton = Instantiate(AppMaster.TaleBtnKidoz, Vector3.zero, Quaternion.identity) as GameObject;

                kidozButton.transform.SetParent(talesPage.transform);
                kidozButton.transform.localScale = new Vector3(1, 1, 1);

                // Hands the Kidoz button to the main menu controller, if one is found under the
                // ScriptController tag.
                if (GameObject.FindGameObjectWithTag("ScriptController") != null &&
                    GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_mainMenu>() != null) {
                    GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_mainMenu>().KidozButtonRel = kidozButton;
                }
            }

            GameObject pageBullet = Instantiate(AppMaster.TalesBlt, Vector3.zero, Quaternion.identity) as GameObject;

            pageBullet.transform.SetParent(talesBulletList.transform);
            pageBullet.transform.localScale = new Vector3(1, 1, 1);

            TalePageBulletControls TPBC = pageBullet.GetComponent<TalePageBulletControls>();
            TPBC.pageId = pg; 
            // Only the bullet of the current page starts active.
            TPBC.isActive = (AppMaster.Config.taleListPage - 1 == pg);

        }

        // TLSX is the offset that centres page 0, and each later page moves it one width left. For
        // example, 3 pages 1000 wide give 1500 - 500 = 1000, and taleListPage 2 gives 0.
        float TLSX = talesContainerWidth/2 - AppMaster.Config.tales_page_width/2;
        float toMoveBy = TLSX - ((AppMaster.Config.taleListPage - 1) * AppMaster.Config.tales_page_width);

		talesContainer.transform.localPosition = new Vector3(toMoveBy, talesContainer.transform.localPosition.y, talesContainer.transform.localPosition.z);

        // Set last, after every page, button and bullet exists and the container is positioned.
        AppMaster.TaleListInitialised = true;
    }



}
