/*
 * Runs a tower game on a grid of eight rows: three cells wide for the easy and hard levels and two
 * wide for medium. The player climbs one row at a time, and the stake grows by a per-level
 * multiplier on each safe pick. PlayButton both starts a round (reset grid, random map, exp award,
 * value preview) and cashes it out through ClaimBet, which turns the amount into catalogue skins
 * that RenderSkins shows, adds to the inventory and saves. ClickTowerButton reads and updates the
 * shared map, level_tower, value and game_over fields, and ShowGabens reveals the whole map when a
 * round ends. Level choice is locked while a round runs, and a paged inventory list and a rank-up
 * animation live on the same component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using System.Collections;


public class TowerScript : MonoBehaviour
{
    /// <summary>
    /// Buttons of the three-wide grid. Cell index c counts from the first cell of the bottom row,
    /// and its button sits at [23 - c], so the bottom row is at the end of the array.
    /// </summary>
    public Button[] columns_buttons_3;
    /// <summary>
    /// Buttons of the two-wide grid, reached as [15 - c] for cell index c, again with the bottom
    /// row at the end of the array.
    /// </summary>
    public Button[] columns_buttons_2;
    public GameObject ButtonSelectSkin;
    /// <summary>
    /// Indices 0 to 2 are the easy, medium and hard selectors, and index 3 is the Play/Earn button,
    /// whose interactable flag gates both starting and cashing out.
    /// </summary>
    public Button[] logic_buttons;
    /// <summary>
    /// Index 0 is the three-wide grid used by easy and hard, index 1 the two-wide grid used by
    /// medium.
    /// </summary>
    public GameObject[] ColumnsPanels;
    /// <summary>
    /// Used by index: 0 and 1 for unselected and selected level buttons, 5 for a hidden cell, 6 for
    /// a picked safe cell and 7 for a revealed losing cell.
    /// </summary>
    public Sprite[] sprites;
    public Text CoinText;
    public GameObject InventoryPanel;
    public GameObject InventoryBtn;
    public GameObject InventoryScrollview;
    /// <summary>
    /// Row the player must click next, from 0 at the bottom, which is also the number of rows
    /// cleared in the current round.
    /// </summary>
    int level_tower = 0;
    /// <summary>
    /// Only "easy", "medium" and "hard" are acted on anywhere; any other string leaves the grid,
    /// map and multiplier unchanged.
    /// </summary>
    string level = "easy";
    /// <summary>
    /// Running amount of the round: the bet when a round starts, multiplied once per cleared row,
    /// and the amount PlayButton hands to ClaimBet.
    /// </summary>
    double value;
    public Image previous;
    /// <summary>
    /// Count of inventory entries already created, so each LoadInventory call continues where the
    /// previous page ended.
    /// </summary>
    int loaded_skins = 0;
    public GameObject Image;
    public GameObject WinPanel;
    public GameObject ScrollViewWinPanel;
    /// <summary>
    /// True between rounds. It starts true so that choosing a level and leaving the scene work
    /// before the first round.
    /// </summary>
    private bool game_over = true;
    /// <summary>
    /// One entry per row, filled by GenerateMap. In easy and medium it marks the losing cell (1 =
    /// first cell of the row); in hard it marks the single safe cell.
    /// </summary>
    private int[] map = new int[8];
    /// <summary>
    /// Start overwrites this through SetMultipler, so the initial value only holds until then.
    /// </summary>
    private double multipler = 1.45;
    public GameObject MessagePanel;
    public Text MessageText;
    public AudioSource win;
    public AudioSource loose;
    /// <summary>
    /// Page size for the inventory list.
    /// </summary>
    private int count_load = 25;
    public Image rank_image;
    public Image exp_bar;
    public Text BetValue;
    public Animator rankAnimator;
    public GameObject animation_obj;
    public GameObject image_obj;
    public GameObject image_obj2;


    void Start()
    {
        // Muting sets volume to zero rather than disabling the sources, so the Play calls
        // elsewhere still run, silently.
        if (GlobalControl.Instance.block_audio)
        {
            win.volume = 0;
            loose.volume = 0;
        }

        // Clears a pending level-up flag without animating it, so only a level-up earned by
        // starting a round here triggers StartAnimation.
        if (GlobalControl.Instance.level_up)
        {
            GlobalControl.Instance.level_up = false;
        }
        // GetLevel indexes ranks_sprites directly, so the array needs an entry for every level it
        // can return.
        rank_image.sprite = GlobalControl.Instance.ranks_sprites[GlobalControl.Instance.GetLevel()];
        int currentExp = GlobalControl.Instance.GetExp();
        int expForNextLevel = GlobalControl.Instance.GetExpForNextLevel();
        // Fill is the share of this level's exp, e.g. 50 of 200 gives 0.25; the float casts keep
        // integer division from rounding it to 0.
        float factor = ((float)currentExp / (float)expForNextLevel);
        exp_bar.fillAmount = factor;
        BetValue.text = "$" + GlobalControl.Instance.GetBetValue().ToString("0.00");
        value = GlobalControl.Instance.GetBetValue();
        // The multiplier must be set before CalculateValues, which compounds it into the row
        // previews for the default easy level.
        SetMultipler(level);
        CalculateValues(level);
    }
    private void Update()
    {
        // Escape behaves like BackButton: it leaves the scene only between rounds.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (game_over)
            {
                Initiate.Fade("GamesScene", Color.black, 1.0f, false);
            }
            else
            {
                MessageText.text = "Please end game!";
                MessagePanel.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Serves as both Play and Earn, depending on game_over. Starting resets level_tower, clears
    /// the grid, draws a new map, awards 20 exp and refreshes the previews from the current bet.
    /// Cashing out needs at least one cleared row. After a start the button is made
    /// non-interactable, and ClickTowerButton re-enables it on the first click of the round, so
    /// neither branch can run again until a row has been tried.
    /// </summary>
    public void PlayButton()
    {
        if (logic_buttons[3].interactable && game_over)
        {
            level_tower = 0;
            game_over = false;
            // ResetValues writes zeros into every cell; CalculateValues below then overwrites them
            // with the compounded previews once the multiplier is set.
            ResetValues(level);
            GenerateMap(level);
            GlobalControl.Instance.AddExp(20);
            int currentExp = GlobalControl.Instance.GetExp();
            int expForNextLevel = GlobalControl.Instance.GetExpForNextLevel();
            float factor = ((float)currentExp / (float)expForNextLevel);
            exp_bar.fillAmount = factor;
            // level_up is read after AddExp, so it reflects a level gained from these 20 points.
            // Clearing it keeps the animation from repeating.
            if (GlobalControl.Instance.level_up)
            {
                StartCoroutine(StartAnimation(GlobalControl.Instance.GetLevel()));
                GlobalControl.Instance.level_up = false;
            }
            BetValue.text = "$" + GlobalControl.Instance.GetBetValue().ToString("0.00");
            value = GlobalControl.Instance.GetBetValue();
            SetMultipler(level);
            CalculateValues(level);
            // Shown in thousands, e.g. a value of 1440 reads "$1.44k".
            CoinText.text = "$" + (value / 1000).ToString("0.00") + "k";
            logic_buttons[3].interactable = false;
            logic_buttons[3].GetComponentInChildren<Text>().text = "Earn";
        }
        else if (logic_buttons[3].interactable && !game_over && level_tower > 0)
        {
            // Reached only mid-round with at least one row cleared, so value already includes at
            // least one multiplication.
            GlobalControl.Instance.counter++;
            // ClaimBet runs on the field value before the round is marked over. ShowGabens then
            // reveals every row of the map, including rows not reached.
            ClaimBet(value);
            game_over = true;
            ShowGabens(level);
            logic_buttons[3].GetComponentInChildren<Text>().text = "Play";
            // Counts cash-outs. Once the count passes the stored threshold and an interstitial is
            // ready, one is shown, the threshold is redrawn from 9 to 13 (the integer Range
            // excludes 14) and the count restarts.
            if (GlobalControl.Instance.counter > GlobalControl.Instance.ad && AdsManager.instance.IsReadyInterstitial())
            {
                AdsManager.instance.ShowInterstitial();
                GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);
                GlobalControl.Instance.counter = 0;
            }
        }
    }

    /// <summary>
    /// Handles a click on grid cell index click, counted from the first cell of the bottom row.
    /// Only cells of row level_tower are accepted: 3*row to 3*row+2 on the three-wide grid, 2*row
    /// and 2*row+1 on the two-wide grid. A safe pick multiplies value and moves one row up; a
    /// losing pick ends the round and reveals the map.
    /// </summary>
    public void ClickTowerButton(int click)
    {
        if (!game_over)
        {
            if (level_tower == 0)
            {
                // The first click of a round, whether it wins or loses, re-enables the Play/Earn
                // button that PlayButton disabled.
                logic_buttons[3].interactable = true;
            }
            if (level == "easy")
            {
                // With level_tower 2, button1 is 7, so the accepted clicks are 6, 7 and 8, shown
                // at buttons 17, 16 and 15. After all eight rows the expected indices start at 24,
                // past the grid, so every click falls to the message branch and only cashing out
                // remains.
                int button1 = 1 + level_tower * 3;
                int button2 = button1 - 1;
                int button3 = button1;
                int button4 = button1 + 1;
                if (click == button2 || click == button3 || click == button4)
                {
                    // In easy the map value names the losing cell: 1 for the row's first cell, 2
                    // for the second, 3 for the third.
                    if (click == button2 && map[level_tower] == 1 || click == button3 && map[level_tower] == 2 || click == button4 && map[level_tower] == 3)
                    {
                        columns_buttons_3[23 - click].GetComponent<Image>().sprite = sprites[7];
                        columns_buttons_3[23 - click].GetComponentInChildren<Text>().text = string.Empty;
                        game_over = true;
                        logic_buttons[3].GetComponentInChildren<Text>().text = "Play";
                        loose.Play();
                        // Reveals every row's losing cell, not only this one.
                        ShowGabens(level);
                    }
                    else
                    {
                        // On a safe pick, the row's losing cell is revealed before the chosen cell
                        // is marked.
                        if (map[level_tower] == 1)
                        {
                            columns_buttons_3[23 - button2].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_3[23 - button2].GetComponentInChildren<Text>().text = string.Empty;
                        }
                        if (map[level_tower] == 2)
                        {
                            columns_buttons_3[23 - button3].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_3[23 - button3].GetComponentInChildren<Text>().text = string.Empty;
                        }
                        if (map[level_tower] == 3)
                        {
                            columns_buttons_3[23 - button4].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_3[23 - button4].GetComponentInChildren<Text>().text = string.Empty;
                        }
                        win.Play();
                        columns_buttons_3[23 - click].GetComponent<Image>().sprite = sprites[6];
                        columns_buttons_3[23 - click].GetComponentInChildren<Text>().color = Color.yellow;
                        // Compounds once per row, matching the preview on the clicked cell: a bet
                        // of 1000 at 1.20 becomes 1200 after the first row and 1440 after the
                        // second.
                        value = value * multipler;
                        CoinText.text = "$" + (value / 1000).ToString("0.00") + "k";
                        // Advances only after this row's map entry is used. map is indexed only
                        // with level_tower below 8, because clicks outside the current row never
                        // reach it.
                        level_tower++;
                    }
                }
                else
                {
                    // Any click outside the current row lands here, including clicks on rows
                    // already cleared.
                    MessageText.text = "The Tower starts from below!";
                    MessagePanel.SetActive(true);
                }
            }
            else if (level == "medium")
            {
                // Medium rows are two wide: with level_tower 3, button1 is 7, so clicks 6 and 7
                // are accepted, shown at buttons 9 and 8 of the two-wide grid.
                int button1 = 1 + level_tower * 2;
                int button2 = button1 - 1;
                int button3 = button1;
                if (click == button2 || click == button3)
                {
                    // As in easy, map values 1 and 2 name the losing cell of the row.
                    if (click == button2 && map[level_tower] == 1 || click == button3 && map[level_tower] == 2)
                    {
                        columns_buttons_2[15 - click].GetComponent<Image>().sprite = sprites[7];
                        columns_buttons_2[15 - click].GetComponentInChildren<Text>().text = string.Empty;
                        game_over = true;
                        logic_buttons[3].GetComponentInChildren<Text>().text = "Play";
                        loose.Play();
                        ShowGabens(level);
                    }
                    else
                    {
                        if (map[level_tower] == 1)
                        {
                            columns_buttons_2[15 - button2].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_2[15 - button2].GetComponentInChildren<Text>().text = string.Empty;
                        }
                        if (map[level_tower] == 2)
                        {
                            columns_buttons_2[15 - button3].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_2[15 - button3].GetComponentInChildren<Text>().text = string.Empty;
                        }
                        win.Play();
                        columns_buttons_2[15 - click].GetComponent<Image>().sprite = sprites[6];
                        columns_buttons_2[15 - click].GetComponentInChildren<Text>().color = Color.yellow;
                        value = value * multipler;
                        CoinText.text = "$" + (value / 1000).ToString("0.00") + "k";
                        level_tower++;
                    }
                }
                else
                {
                    MessageText.text = "The Tower starts from below!";
                    MessagePanel.SetActive(true);
                }
            }
            else if (level == "hard")
            {
                int button1 = 1 + level_tower * 3;
                int button2 = button1 - 1;
                int button3 = button1;
                int button4 = button1 + 1;
                if (click == button2 || click == button3 || click == button4)
                {
                    // Hard reverses the map's meaning: a click on the mapped cell is the safe
                    // pick, and the row's other two cells are revealed as losing.
                    if (click == button2 && map[level_tower] == 1 || click == button3 && map[level_tower] == 2 || click == button4 && map[level_tower] == 3)
                    {
                        if (map[level_tower] == 1)
                        {
                            columns_buttons_3[23 - button3].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_3[23 - button3].GetComponentInChildren<Text>().text = string.Empty;
                            columns_buttons_3[23 - button4].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_3[23 - button4].GetComponentInChildren<Text>().text = string.Empty;
                        }
                        if (map[level_tower] == 2)
                        {
                            columns_buttons_3[23 - button2].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_3[23 - button2].GetComponentInChildren<Text>().text = string.Empty;
                            columns_buttons_3[23 - button4].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_3[23 - button4].GetComponentInChildren<Text>().text = string.Empty;
                        }
                        if (map[level_tower] == 3)
                        {
                            columns_buttons_3[23 - button2].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_3[23 - button2].GetComponentInChildren<Text>().text = string.Empty;
                            columns_buttons_3[23 - button3].GetComponent<Image>().sprite = sprites[7];
                            columns_buttons_3[23 - button3].GetComponentInChildren<Text>().text = string.Empty;
                        }
                        win.Play();
                        columns_buttons_3[23 - click].GetComponent<Image>().sprite = sprites[6];
                        columns_buttons_3[23 - click].GetComponentInChildren<Text>().color = Color.yellow;
                        value = value * multipler;
                        CoinText.text = "$" + (value / 1000).ToString("0.00") + "k";
                        level_tower++;
                    }
                    else
                    {
                        // Any other cell of the row loses the round.
                        columns_buttons_3[23 - click].GetComponent<Image>().sprite = sprites[7];
                        columns_buttons_3[23 - click].GetComponentInChildren<Text>().text = string.Empty;
                        game_over = true;
                        logic_buttons[3].GetComponentInChildren<Text>().text = "Play";
                        loose.Play();
                        ShowGabens(level);
                    }
                }
                else
                {
                    MessageText.text = "The Tower starts from below!";
                    MessagePanel.SetActive(true);
                }
            }
        }
        else
        {
            // Clicks between rounds only show a message.
            MessageText.text = "You need to start game!";
            MessagePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Acts only between rounds, so a running round's map and multiplier cannot change. The
    /// parameter shadows the level field and is stored through this.level. Easy and hard share the
    /// three-wide panel and medium uses the two-wide one. The chosen selector gets sprites[1] and
    /// black text, the others sprites[0] and white text, and the previews are rebuilt from the
    /// current bet.
    /// </summary>
    public void ChooseLevel(string level)
    {
        if (game_over)
        {
            // Stored even when the string matches no branch, in which case nothing else changes.
            this.level = level;
            if (level == "easy")
            {
                ColumnsPanels[0].SetActive(true);
                ColumnsPanels[1].SetActive(false);
                logic_buttons[0].GetComponentInChildren<Text>().color = Color.black;
                logic_buttons[1].GetComponentInChildren<Text>().color = Color.white;
                logic_buttons[2].GetComponentInChildren<Text>().color = Color.white;
                logic_buttons[0].GetComponent<Image>().sprite = sprites[1];
                logic_buttons[1].GetComponent<Image>().sprite = sprites[0];
                logic_buttons[2].GetComponent<Image>().sprite = sprites[0];
                BetValue.text = "$" + GlobalControl.Instance.GetBetValue().ToString("0.00");
                value = GlobalControl.Instance.GetBetValue();
                SetMultipler(level);
                CalculateValues(level);
            }
            else if (level == "medium")
            {
                ColumnsPanels[0].SetActive(false);
                ColumnsPanels[1].SetActive(true);
                logic_buttons[0].GetComponentInChildren<Text>().color = Color.white;
                logic_buttons[1].GetComponentInChildren<Text>().color = Color.black;
                logic_buttons[2].GetComponentInChildren<Text>().color = Color.white;
                logic_buttons[0].GetComponent<Image>().sprite = sprites[0];
                logic_buttons[1].GetComponent<Image>().sprite = sprites[1];
                logic_buttons[2].GetComponent<Image>().sprite = sprites[0];
                BetValue.text = "$" + GlobalControl.Instance.GetBetValue().ToString("0.00");
                value = GlobalControl.Instance.GetBetValue();
                SetMultipler(level);
                CalculateValues(level);
            }
            else if (level == "hard")
            {
                ColumnsPanels[0].SetActive(true);
                ColumnsPanels[1].SetActive(false);
                logic_buttons[0].GetComponentInChildren<Text>().color = Color.white;
                logic_buttons[1].GetComponentInChildren<Text>().color = Color.white;
                logic_buttons[2].GetComponentInChildren<Text>().color = Color.black;
                logic_buttons[0].GetComponent<Image>().sprite = sprites[0];
                logic_buttons[1].GetComponent<Image>().sprite = sprites[0];
                logic_buttons[2].GetComponent<Image>().sprite = sprites[1];
                BetValue.text = "$" + GlobalControl.Instance.GetBetValue().ToString("0.00");
                value = GlobalControl.Instance.GetBetValue();
                SetMultipler(level);
                CalculateValues(level);
            }
        }
    }
    /// <summary>
    /// Applies the same panel and selector layout as ChooseLevel for the given level, locks the
    /// skin button and enables Play/Earn, but leaves value, map, multiplier and the level field as
    /// they are.
    /// </summary>
    private void LoadLastGame(string level)
    {
        ButtonSelectSkin.GetComponent<Button>().interactable = false;
        logic_buttons[3].interactable = true;
        if (level == "easy")
        {
            ColumnsPanels[0].SetActive(true);
            ColumnsPanels[1].SetActive(false);
            logic_buttons[0].GetComponentInChildren<Text>().color = Color.black;
            logic_buttons[1].GetComponentInChildren<Text>().color = Color.white;
            logic_buttons[2].GetComponentInChildren<Text>().color = Color.white;
            logic_buttons[0].GetComponent<Image>().sprite = sprites[1];
            logic_buttons[1].GetComponent<Image>().sprite = sprites[0];
            logic_buttons[2].GetComponent<Image>().sprite = sprites[0];
        }
        else if (level == "medium")
        {
            ColumnsPanels[0].SetActive(false);
            ColumnsPanels[1].SetActive(true);
            logic_buttons[0].GetComponentInChildren<Text>().color = Color.white;
            logic_buttons[1].GetComponentInChildren<Text>().color = Color.black;
            logic_buttons[2].GetComponentInChildren<Text>().color = Color.white;
            logic_buttons[0].GetComponent<Image>().sprite = sprites[0];
            logic_buttons[1].GetComponent<Image>().sprite = sprites[1];
            logic_buttons[2].GetComponent<Image>().sprite = sprites[0];
        }
        else if (level == "hard")
        {
            ColumnsPanels[0].SetActive(true);
            ColumnsPanels[1].SetActive(false);
            logic_buttons[0].GetComponentInChildren<Text>().color = Color.white;
            logic_buttons[1].GetComponentInChildren<Text>().color = Color.white;
            logic_buttons[2].GetComponentInChildren<Text>().color = Color.black;
            logic_buttons[0].GetComponent<Image>().sprite = sprites[0];
            logic_buttons[1].GetComponent<Image>().sprite = sprites[0];
            logic_buttons[2].GetComponent<Image>().sprite = sprites[1];
        }
    }
    /// <summary>
    /// Writes each row's payout preview onto all its cells. It starts from value and multiplies
    /// before each row, so row r shows value times multipler to the power r+1. With a bet of 1000
    /// on easy (1.20), rows 0, 1 and 2 read "1.20k", "1.44k" and "1.73k". It reads the value and
    /// multipler fields, so both must be refreshed first.
    /// </summary>
    private void CalculateValues(string level)
    {
        // Easy and hard share the three-wide grid and the same layout and differ only in
        // multipler.
        if (level == "easy" || level == "hard")
        {
            double val = value;
            for (int i = 0; i < 8; i++)
            {
                int button1 = 1 + i * 3;
                int button2 = button1 - 1;
                int button3 = button1;
                int button4 = button1 + 1;
                val = val * multipler;
                columns_buttons_3[23 - button2].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_3[23 - button2].GetComponentInChildren<Text>().text = (val / 1000).ToString("0.00") + "k";
                columns_buttons_3[23 - button2].GetComponentInChildren<Text>().color = Color.white;
                columns_buttons_3[23 - button3].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_3[23 - button3].GetComponentInChildren<Text>().text = (val / 1000).ToString("0.00") + "k";
                columns_buttons_3[23 - button3].GetComponentInChildren<Text>().color = Color.white;
                columns_buttons_3[23 - button4].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_3[23 - button4].GetComponentInChildren<Text>().text = (val / 1000).ToString("0.00") + "k";
                columns_buttons_3[23 - button4].GetComponentInChildren<Text>().color = Color.white;
            }
        }
        else if (level == "medium")
        {
            double val = value;
            for (int i = 0; i < 8; i++)
            {
                int button1 = 1 + i * 2;
                int button2 = button1 - 1;
                int button3 = button1;
                val = val * multipler;
                columns_buttons_2[15 - button2].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_2[15 - button2].GetComponentInChildren<Text>().text = (val / 1000).ToString("0.00") + "k";
                columns_buttons_2[15 - button2].GetComponentInChildren<Text>().color = Color.white;
                columns_buttons_2[15 - button3].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_2[15 - button3].GetComponentInChildren<Text>().text = (val / 1000).ToString("0.00") + "k";
                columns_buttons_2[15 - button3].GetComponentInChildren<Text>().color = Color.white;
            }
        }
    }
    /// <summary>
    /// Returns every cell of the level's grid to the hidden sprite, a "0" label and white text, and
    /// zeroes CoinText. This undoes the yellow text and revealed sprites left by the previous
    /// round.
    /// </summary>
    private void ResetValues(string level)
    {
        CoinText.text = "0";
        if (level == "easy" || level == "hard")
        {
            for (int i = 0; i < 8; i++)
            {
                int button1 = 1 + i * 3;
                int button2 = button1 - 1;
                int button3 = button1;
                int button4 = button1 + 1;
                columns_buttons_3[23 - button2].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_3[23 - button2].GetComponentInChildren<Text>().text = "0";
                columns_buttons_3[23 - button2].GetComponentInChildren<Text>().color = Color.white;
                columns_buttons_3[23 - button3].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_3[23 - button3].GetComponentInChildren<Text>().text = "0";
                columns_buttons_3[23 - button3].GetComponentInChildren<Text>().color = Color.white;
                columns_buttons_3[23 - button4].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_3[23 - button4].GetComponentInChildren<Text>().text = "0";
                columns_buttons_3[23 - button4].GetComponentInChildren<Text>().color = Color.white;
            }
        }
        else if (level == "medium")
        {
            for (int i = 0; i < 8; i++)
            {
                int button1 = 1 + i * 2;
                int button2 = button1 - 1;
                int button3 = button1;
                columns_buttons_2[15 - button2].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_2[15 - button2].GetComponentInChildren<Text>().text = "0";
                columns_buttons_2[15 - button2].GetComponentInChildren<Text>().color = Color.white;
                columns_buttons_2[15 - button3].GetComponent<Image>().sprite = sprites[5];
                columns_buttons_2[15 - button3].GetComponentInChildren<Text>().text = "0";
                columns_buttons_2[15 - button3].GetComponentInChildren<Text>().color = Color.white;
            }
        }
    }
    /// <summary>
    /// Per-row growth factor for each level; an unknown level keeps whatever factor was set before.
    /// </summary>
    private void SetMultipler(string level)
    {
        if (level == "easy")
        {
            multipler = 1.20;
        }
        else if (level == "medium")
        {
            multipler = 1.55;
        }
        else if (level == "hard")
        {
            multipler = 2.15;
        }
    }
    /// <summary>
    /// Draws one entry per row with the integer UnityEngine.Random.Range, whose upper bound is
    /// excluded: 1 to 3 for the three-wide levels, 1 to 2 for medium. The draws are independent, so
    /// the same column can come up on several rows.
    /// </summary>
    private void GenerateMap(string level)
    {
        if (level == "easy")
        {
            for (int i = 0; i < 8; i++)
            {
                map[i] = UnityEngine.Random.Range(1, 4);
            }
        }
        else if (level == "medium")
        {
            for (int i = 0; i < 8; i++)
            {
                map[i] = UnityEngine.Random.Range(1, 3);
            }
        }
        else if (level == "hard")
        {
            for (int i = 0; i < 8; i++)
            {
                map[i] = UnityEngine.Random.Range(1, 4);
            }
        }
    }
    /// <summary>
    /// Reveals the losing cells of all eight rows for the given level, including rows above the one
    /// reached. Easy and medium reveal the single mapped cell per row; hard reveals the two cells
    /// other than the mapped safe one. Safe cells already marked by ClickTowerButton are not
    /// touched, so they keep their sprite.
    /// </summary>
    private void ShowGabens(string level)
    {
        if (level == "easy")
        {
            for (int i = 0; i < 8; i++)
            {
                int button1 = 1 + i * 3;
                int button2 = button1 - 1;
                int button3 = button1;
                int button4 = button1 + 1;
                if (map[i] == 1)
                {
                    columns_buttons_3[23 - button2].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_3[23 - button2].GetComponentInChildren<Text>().text = string.Empty;
                }
                if (map[i] == 2)
                {
                    columns_buttons_3[23 - button3].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_3[23 - button3].GetComponentInChildren<Text>().text = string.Empty;
                }
                if (map[i] == 3)
                {
                    columns_buttons_3[23 - button4].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_3[23 - button4].GetComponentInChildren<Text>().text = string.Empty;
                }
            }
        }
        else if (level == "medium")
        {
            for (int i = 0; i < 8; i++)
            {
                int button1 = 1 + i * 2;
                int button2 = button1 - 1;
                int button3 = button1;
                if (map[i] == 1)
                {
                    columns_buttons_2[15 - button2].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_2[15 - button2].GetComponentInChildren<Text>().text = string.Empty;
                }
                if (map[i] == 2)
                {
                    columns_buttons_2[15 - button3].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_2[15 - button3].GetComponentInChildren<Text>().text = string.Empty;
                }
            }
        }
        else if (level == "hard")
        {
            for (int i = 0; i < 8; i++)
            {
                int button1 = 1 + i * 3;
                int button2 = button1 - 1;
                int button3 = button1;
                int button4 = button1 + 1;
                if (map[i] == 1)
                {
                    columns_buttons_3[23 - button3].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_3[23 - button3].GetComponentInChildren<Text>().text = string.Empty;
                    columns_buttons_3[23 - button4].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_3[23 - button4].GetComponentInChildren<Text>().text = string.Empty;
                }
                if (map[i] == 2)
                {
                    columns_buttons_3[23 - button2].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_3[23 - button2].GetComponentInChildren<Text>().text = string.Empty;
                    columns_buttons_3[23 - button4].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_3[23 - button4].GetComponentInChildren<Text>().text = string.Empty;
                }
                if (map[i] == 3)
                {
                    columns_buttons_3[23 - button2].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_3[23 - button2].GetComponentInChildren<Text>().text = string.Empty;
                    columns_buttons_3[23 - button3].GetComponent<Image>().sprite = sprites[7];
                    columns_buttons_3[23 - button3].GetComponentInChildren<Text>().text = string.Empty;
                }
            }
        }
    }

    /////////////////////////   SKIN SELECTION ////////////////////////////////
    public void SelectInventoryButton()
    {
        // This and ExitInventory both only hide the panel; whatever InventoryClick stored in
        // previous stays as it is.
        InventoryPanel.SetActive(false);
    }
    public void ExitInventory()
    {
        InventoryPanel.SetActive(false);
    }
    /// <summary>
    /// Rebuilds the list from its first page each time the panel opens. Clearing resets
    /// loaded_skins to 0 before LoadInventory adds the first 25 entries.
    /// </summary>
    public void SelectSkinButton()
    {
        RemoveItemsInventory();
        LoadInventory();
        InventoryPanel.SetActive(true);
    }

    /// <summary>
    /// An entry named "plus" is the load-more button: it is destroyed and the next page is
    /// appended, and LoadInventory adds a fresh "plus" if items remain. Any other entry only
    /// records the image passed in.
    /// </summary>
    public void InventoryClick(Item item, Image previous)
    {
        if (item.name == "plus")
        {
            Destroy(GameObject.Find("plus"));
            LoadInventory();
        }
        else
        {
            this.previous = previous;
        }
    }

    /// <summary>
    /// Keeps child 0 and destroys the rest. Unity defers destruction to the end of the frame, so
    /// childCount and the child indices stay put while this loop runs.
    /// </summary>
    private void RemoveItemsInventory()
    {
        loaded_skins = 0;
        for (int j = 1; j < InventoryScrollview.transform.childCount; j++)
        {
            DestroyObject(InventoryScrollview.transform.GetChild(j).gameObject);
        }
    }
    private void LoadInventory()
    {
        // Lists only skins with value under 210000 hundredths. The list is rebuilt and re-sorted
        // on each call, so paging by loaded_skins relies on the same order coming back every time.
        List<Item> items = GlobalControl.Instance.inventory.all_skins.Where(x => x.value < 210000).ToList();
        items.Sort(new ItemsComparer());
        int limit = 0;
        // Caps the page at the end of the list: with 60 items and 25 per page, successive calls
        // show items 0 to 24, 25 to 49, then 50 to 59.
        if (loaded_skins + count_load > items.Count)
        {
            limit = items.Count;
        }
        else
        {
            limit = loaded_skins + count_load;
        }
        for (int i = loaded_skins; i < limit; i++)
        {
            // Clones the template button and places the copy under the template's own parent;
            // SetParent with false keeps the clone's local transform values.
            GameObject button = (GameObject)Instantiate(InventoryBtn);
            button.SetActive(true);
            TowerInventoryButton towerButton = button.GetComponent<TowerInventoryButton>();
            towerButton.SetData(items[i]);

            button.transform.SetParent(InventoryBtn.transform.parent, false);
            loaded_skins++;
        }

        // A load-more entry is added only while items remain. Its name "plus" is what
        // InventoryClick and GameObject.Find look for.
        if (loaded_skins < items.Count)
        {
            GameObject button = (GameObject)Instantiate(InventoryBtn);
            button.SetActive(true);
            TowerInventoryButton towerButton = button.GetComponent<TowerInventoryButton>();
            Item newItem = new Item("plus");
            button.name = "plus";
            towerButton.SetData(newItem);
            button.transform.SetParent(InventoryBtn.transform.parent, false);
        }
    }
    ///////////////////////////////////// END SKIN SELECTION //////////////////////////////
    private void ClaimBet(double value)
    {
        // Turns the cash-out amount into items whose total worth reaches it. item.value is in
        // hundredths (RenderSkins shows value / 100.0), so earnings adds value / 100.0 to stay in
        // the same unit as bet.
        double bet = value;
        double earnings = 0;
        List<Item> items = new List<Item>();
        // At most 60 items are drawn. The loop stops early once earnings reach the bet, or when no
        // item is cheaper than the cap.
        for (int i = 0; i < 60; i++)
        {
            // A bet of zero or less ends the loop at once, leaving an empty list.
            if (earnings >= bet)
            {
                break;
            }
            Item won_item;
            // The cap depends on what remains. Above 5, an item must be worth under remaining × 60
            // hundredths, so at most 0.6 of it; at 5 or less the factor is 180, up to 1.8 of it,
            // so the last pick can overshoot. With a bet of 10, if 590 is the costliest item under
            // the cap of 600, it is picked, leaving 4.10 and a cap of 738.
            if ((bet - earnings) > 5)
            {
                // Sorting in descending order and taking the first match picks the costliest skin
                // under the cap. The same skin can be picked again on later passes.
                won_item = GlobalControl.Instance.skins.all_skins.OrderByDescending(n => n.value).FirstOrDefault(n => ((bet - earnings) * 60) > n.value);
            }
            else
            {
                won_item = GlobalControl.Instance.skins.all_skins.OrderByDescending(n => n.value).FirstOrDefault(n => ((bet - earnings) * 180) > n.value);
            }
            if (won_item == null)
            {
                break;
            }
            items.Add(won_item);
            earnings += (won_item.value / 100.0);
        }
        // The panel is shown even when the list is empty.
        RenderSkins(items);
        WinPanel.SetActive(true);
    }
    /// <summary>
    /// Clears the win panel, sorts the won items with ItemsComparer and adds one card per item.
    /// images[0] gets a background chosen by quality_color (compared in lower case), images[1] gets
    /// the sprite from skins_sprites by id, and the label gets the price converted from hundredths,
    /// e.g. 1234 shows "$12.34". Each item is also added to the inventory as a new Item, and
    /// SaveData runs once after the loop.
    /// </summary>
    private void RenderSkins(List<Item> items)
    {
        RemoveObjects();
        items.Sort(new ItemsComparer());
        foreach (var item in items)
        {

            GameObject clone = (GameObject)Instantiate(Image);
            clone.SetActive(true);
            Image[] images = clone.GetComponentsInChildren<Image>();
            // A starred name with this color takes background 0 instead of 1, so this test must
            // stay ahead of the plain color test.
            if (item.quality_color.ToLower() == "eb4b4b" && item.name.Contains("★"))
            {
                images[0].sprite = GlobalControl.Instance.bg_skins_sprites[0];
            }
            else if (item.quality_color.ToLower() == "eb4b4b")
            {
                images[0].sprite = GlobalControl.Instance.bg_skins_sprites[1];
            }
            else if (item.quality_color.ToLower() == "4b69ff")
            {
                images[0].sprite = GlobalControl.Instance.bg_skins_sprites[2];
            }
            else if (item.quality_color.ToLower() == "8847ff")
            {
                images[0].sprite = GlobalControl.Instance.bg_skins_sprites[3];
            }
            else if (item.quality_color.ToLower() == "d32ce6")
            {
                images[0].sprite = GlobalControl.Instance.bg_skins_sprites[4];
            }
            else if (item.quality_color.ToLower() == "5e98d9")
            {
                images[0].sprite = GlobalControl.Instance.bg_skins_sprites[5];
            }
            else if (item.quality_color.ToLower() == "b0c3d9")
            {
                images[0].sprite = GlobalControl.Instance.bg_skins_sprites[6];
            }
            else if (item.quality_color.ToLower() == "e4ae39")
            {
                images[0].sprite = GlobalControl.Instance.bg_skins_sprites[7];
            }
            else if (item.quality_color.ToLower() == "08d133")
            {
                images[0].sprite = GlobalControl.Instance.bg_skins_sprites[8];
            }
            // A color matching no branch keeps the template's background. images[0] and images[1]
            // follow the order GetComponentsInChildren returns, which is hierarchy order.
            images[1].sprite = GlobalControl.Instance.skins_sprites[item.id];
            Text text = clone.GetComponentInChildren<Text>();
            text.text = "$" + (item.value / 100.0).ToString("0.00");
            clone.transform.SetParent(Image.transform.parent, false);
            GlobalControl.Instance.inventory.all_skins.Add(new Item(item));
        }
        GlobalControl.Instance.SaveData();
    }
    /// <summary>
    /// Scrolls the win list back to its origin and destroys every child except the first, the same
    /// way RemoveItemsInventory clears the inventory list.
    /// </summary>
    private void RemoveObjects()
    {
        ScrollViewWinPanel.transform.localPosition = new Vector2(0, 0);
        for (int j = 1; j < ScrollViewWinPanel.transform.childCount; j++)
        {
            DestroyObject(ScrollViewWinPanel.transform.GetChild(j).gameObject);
        }
    }

    /// <summary>
    /// Leaves for GamesScene with a one-second black fade, but only between rounds; mid-round it
    /// asks the player to finish first.
    /// </summary>
    public void BackButton()
    {
        if (game_over)
        {
            Initiate.Fade("GamesScene", Color.black, 1.0f, false);
        }
        else
        {
            MessageText.text = "Please end game!";
            MessagePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Only hides the panel; RenderSkins has already saved the won items.
    /// </summary>
    public void ConfirmWin()
    {
        WinPanel.SetActive(false);
    }
    public void CloseMessagePanel()
    {
        MessagePanel.SetActive(false);
    }
    /// <summary>
    /// Plays the rank-up sequence for the new level. image_obj2 and animation_obj show the rank
    /// sprite for two seconds, then image_obj shows it. After two more seconds the coroutine waits
    /// for rankAnimator to reach the "end" state. Only then does rank_image switch, so the old rank
    /// stays visible throughout the animation.
    /// </summary>
    IEnumerator StartAnimation(int level)
    {
        image_obj2.SetActive(true);
        animation_obj.SetActive(true);
        image_obj2.GetComponent<Image>().sprite = GlobalControl.Instance.ranks_sprites[level];
        image_obj.GetComponent<Image>().sprite = GlobalControl.Instance.ranks_sprites[level];
        yield return new WaitForSeconds(2f);
        animation_obj.SetActive(false);
        image_obj2.SetActive(false);
        image_obj.SetActive(true);
        yield return new WaitForSeconds(2f);
        // Checks layer 0 once per frame; the rank image below updates only after this state is
        // reached.
        while (!rankAnimator.GetCurrentAnimatorStateInfo(0).IsName("end"))
        {
            yield return null;
        }
        rank_image.sprite = GlobalControl.Instance.ranks_sprites[level];
        image_obj.SetActive(false);
    }
}
