/*
 * Runs a 25-cell mines game. ChooseClick sets the bomb count, PlayButton clears the board and
 * places mines at random, and each MineClick opens one cell. A mine ends the round, while a
 * mine-free cell gives experience and a skin whose value grows with clicks and bombs. A round also
 * ends once every mine-free cell is open. SaveData then shows any due ad and adds the round's
 * skins to the inventory, and leaving mid-round by Escape or BackButton saves the same way.
 * Level-ups and high-value wins start timed coroutine animations.
 */
using UnityEngine;
using System;
using System.Timers;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class MineScript : MonoBehaviour
{


    #region Variables

    public Sprite[] ChooseSprites;
    public Sprite[] MineBackSprites;
    public Button[] choose_buttons;

    /// <summary>
    /// MineClick ignores every click unless this is 3, 6, 12 or 24.
    /// </summary>
    private int bombs = 3;
    /// <summary>
    /// 30 lies outside the cell range 0 to 24 and marks that no cell has been opened yet this
    /// round.
    /// </summary>
    private int last_click = 30;
    /// <summary>
    /// Per-cell flags for cells 0 to 24: click_map marks opened cells and mines_map marks mines.
    /// ResetMap zeroes both.
    /// </summary>
    private int[] click_map = new int[25];
    private int[] mines_map = new int[25];
    private bool start;
    /// <summary>
    /// Cells opened this round, including the current one. It feeds both the payout formula and the
    /// end-of-board check.
    /// </summary>
    private int clicks;
    /// <summary>
    /// Skins won this round. PlayButton clears it, and MineClick excludes these items, so a skin
    /// already won this round is not picked again.
    /// </summary>
    private List<Item> win_items = new List<Item>();

    public Sprite mine_image;

    public Button[] mine_buttons;
    public Image[] mine_images;

    public GameObject WinSprite;
    public GameObject WinAnimation;
    /// <summary>
    /// Set while the win animation plays, so a second high-value win does not start another one.
    /// </summary>
    private bool running;
    public Button playbtn;
    public Image rank_image;
    public Image exp_bar;

    public Animator rankAnimator;
    public GameObject animation_obj;
    public GameObject image_obj;
    public GameObject image_obj2;

    public AudioSource win;
    public AudioSource loose;

    #endregion

    #region MonoFunction

    void Start()
    {
        // Set audio
        if (GlobalControl.Instance.block_audio)
        {
            win.volume = 0;
            loose.volume = 0;
        }

        // A level-up flagged before this scene opened is cleared, so the rank animation only
        // follows experience gained here.
        if (GlobalControl.Instance.level_up)
        {
            GlobalControl.Instance.level_up = false;
        }

        rank_image.sprite = GlobalControl.Instance.ranks_sprites[GlobalControl.Instance.GetLevel()];

        // Exp bar
        int exp = GlobalControl.Instance.GetExp();
        int next_exp = GlobalControl.Instance.GetExpForNextLevel();

        // Fill fraction of the bar. For example, 45 exp toward 100 gives 0.45.
        float a = (float)exp / (float)next_exp;

        exp_bar.fillAmount = a;
    }


    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Saving only while a round runs keeps items from an ended round out of the inventory
            // a second time, because that round already saved when it ended.
            if (start)
                SaveData();

            Initiate.Fade("GamesScene", Color.black, 1.0f, false);
        }
    }
    #endregion


    #region PublicFunctions



    public void ChooseClick(int index)
    {
        if (start)
            return;

        // An index outside 0 to 3 leaves bombs unchanged but still highlights
        // choose_buttons[index].
        switch (index)
        {
            case 0: bombs = 3; break;
            case 1: bombs = 6; break;
            case 2: bombs = 12; break;
            case 3: bombs = 24; break;
        }

        for (int i = 0; i < choose_buttons.Length; i++)
            choose_buttons[i].GetComponent<Image>().sprite = ChooseSprites[0];

        choose_buttons[index].GetComponent<Image>().sprite = ChooseSprites[1];

    }


    public void MineClick(int index)
    {
        if (bombs != 3 && bombs != 6 && bombs != 12 && bombs != 24)
            return;

        if (click_map[index] == 1 || !start)
            return;

        // The cell opened before this one gets MineBackSprites[1], so only the newest cell keeps
        // the [2] sprite set at the end of this method.
        if (last_click != 30)
            mine_buttons[last_click].GetComponent<Image>().sprite = MineBackSprites[1];

        clicks++;

        // A mine ends the round, reveals all mines and saves the skins won before the hit.
        if (mines_map[index] == 1)
        {
            // Perder
            loose.Play();

            mine_images[index].sprite = mine_image;
            mine_images[index].rectTransform.sizeDelta = new Vector2(20, 25);
            mine_images[index].enabled = true;
            start = false;
            ShowMines();
            playbtn.interactable = true;

            SaveData();
        }
        else
        {
            // Add EXP
            win.Play();
            GlobalControl.Instance.AddExp(3);

            int exp = GlobalControl.Instance.GetExp();
            int next_exp = GlobalControl.Instance.GetExpForNextLevel();

            float a = (float)exp / (float)next_exp;

            exp_bar.fillAmount = a;

            if (GlobalControl.Instance.level_up)
            {
                StartCoroutine(StartAnimationLevel(GlobalControl.Instance.GetLevel()));
                GlobalControl.Instance.level_up = false;
            }

            // Target value is clicks × bombs × bet value × 100, divided by 3 at 24 bombs and by 45
            // otherwise. Example: a second click with 3 bombs and bet value 10 gives
            // 2×3×10×100/45, about 133. A first click with 24 bombs gives 24×10×100/3 = 8000.
            double value = 0;

            // Multiplicador
            if (bombs == 24)
                value = clicks *
                    bombs * GlobalControl.Instance.GetBetValue() * 100 / 3;

            else
                value = clicks *
                bombs * GlobalControl.Instance.GetBetValue() * 100 / 45;

            // Coger skin
            List<Item> skins = GlobalControl.Instance.skins.all_skins;

            skins = skins.Except(win_items).ToList();

            // Sorting by value descending and taking the first item strictly below the target
            // gives the most valuable remaining skin the target exceeds.
            Item new_item = skins.OrderByDescending(n => n.value).FirstOrDefault(n => value > n.value);

            win_items.Add(new_item);

            mine_images[index].sprite = GlobalControl.Instance.skins_sprites[new_item.id];
            mine_images[index].rectTransform.sizeDelta = new Vector2(45, 35);
            mine_images[index].enabled = true;

            // Only wins of 100000 or more show the large win animation.
            if (new_item.value >= 100000 && !running)
            {
                running = true;
                StartCoroutine(StartAnimation(new_item.id));
            }

        }

        // The board is cleared after 25 minus bombs mine-free clicks, such as 22 with 3 bombs. The
        // start check stops a round that a mine hit already ended from saving twice.
        if (start && clicks + bombs == 25)
        {
            playbtn.interactable = true;
            start = false;
            ShowMines();

            SaveData();
        }

        mine_buttons[index].GetComponent<Image>().sprite = MineBackSprites[2];
        // Once marked, later clicks on this cell return early.
        click_map[index] = 1;
        last_click = index;
    }

    public void PlayButton()
    {
        // Add Counter
        GlobalControl.Instance.counter++;

        // Cambiar Color y disable
        playbtn.interactable = false;

        // Reset
        win_items.Clear();
        // ResetMap has to run first, because GenerateMap only sets mine flags and never clears old
        // ones.
        ResetMap();
        GenerateMap();
        start = true;
        clicks = 0;

        // Add EXP
        GlobalControl.Instance.AddExp(10);

        int exp = GlobalControl.Instance.GetExp();
        int next_exp = GlobalControl.Instance.GetExpForNextLevel();

        float a = (float)exp / (float)next_exp;

        exp_bar.fillAmount = a;

        if (GlobalControl.Instance.level_up)
        {
            StartCoroutine(StartAnimationLevel(GlobalControl.Instance.GetLevel()));
            GlobalControl.Instance.level_up = false;
        }


    }

    #endregion

    #region PrivateFunctions

    private void ShowMines()
    {
        for (int i = 0; i < mines_map.Length; i++)
            if (mines_map[i] == 1)
            {
                // Only mine cells change; they get the [1] background and the mine icon at the
                // smaller 20 by 25 size.
                mine_buttons[i].GetComponent<Image>().sprite = MineBackSprites[1];

                mine_images[i].sprite = mine_image;
                mine_images[i].rectTransform.sizeDelta = new Vector2(20, 25);
                mine_images[i].enabled = true;
            }
    }

    private void ResetMap()
    {
        last_click = 30;

        for (int i = 0; i < click_map.Length; i++)
        {
            click_map[i] = 0;
            mines_map[i] = 0;
        }

        for (int i = 0; i < mine_buttons.Length; i++)
        {
            mine_buttons[i].GetComponent<Image>().sprite = MineBackSprites[0];
            mine_images[i].enabled = false;
        }
    }

    private void GenerateMap()
    {
        System.Random rand = new System.Random();

        // Ordering 0 to 24 by random keys shuffles the cells, and the first bombs of them become
        // mines, so exactly bombs distinct cells are mined.
        List<int> indexes = Enumerable.Range(0, 25).OrderBy(i => rand.Next()).Take(bombs).ToList();

        indexes.Sort();

        foreach (int x in indexes)
            mines_map[x] = 1;
    }

    private void SaveData()
    {
        // Adding ads to mines
        if (GlobalControl.Instance.counter > GlobalControl.Instance.ad
            && AdsManager.instance.IsReadyInterstitial())
        {
            AdsManager.instance.ShowInterstitial();

            // Generate next ad
            GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);

            GlobalControl.Instance.counter = 0;
        }

        // Each won item goes in as new Item(it), and data is saved only when the round won
        // something.
        if (win_items.Count > 0)
        {
            foreach (Item it in win_items)
            {
                GlobalControl.Instance.inventory.all_skins.Add(new Item(it));
            }

            GlobalControl.Instance.SaveData();
        }
    }

    public void BackButton()
    {
        if (start)
            SaveData();

        Initiate.Fade("GamesScene", Color.black, 1.0f, false);
    }

    private IEnumerator StartAnimation(int index)
    {
        WinSprite.GetComponent<SpriteRenderer>().sprite = GlobalControl.Instance.skins_sprites[index];
        WinSprite.SetActive(true);
        WinAnimation.SetActive(true);

        yield return new WaitForSeconds(2.0f);

        WinSprite.SetActive(false);
        WinAnimation.SetActive(false);

        running = false;
    }

    /// <summary>
    /// Shows the new rank with the effect object for 2 seconds, then the rank image alone for 2
    /// more. It then waits frame by frame until rankAnimator's layer 0 reaches its "end" state
    /// before updating rank_image.
    /// </summary>
    private IEnumerator StartAnimationLevel(int level)
    {
        image_obj2.SetActive(true);
        animation_obj.SetActive(true);
        image_obj2.GetComponent<Image>().sprite = GlobalControl.Instance.ranks_sprites[level];
        image_obj.GetComponent<Image>().sprite = GlobalControl.Instance.ranks_sprites[level];

        yield return new WaitForSeconds(2.0f);

        animation_obj.SetActive(false);
        image_obj2.SetActive(false);
        image_obj.SetActive(true);

        yield return new WaitForSeconds(2.0f);

        while (!rankAnimator.GetCurrentAnimatorStateInfo(0).IsName("end"))
        {
            // Esperar a que la animacion finalice
            yield return null;
        }

        rank_image.sprite = GlobalControl.Instance.ranks_sprites[level];
        image_obj.SetActive(false);
    }

    #endregion


}
