/*
 * Runs a three-reel slot machine scene paid for with inventory skins. The player picks skins into
 * bet_items and sets a spin count, and DepositButton turns their total value into stored spins and
 * a per-spin cost while removing those skins from the inventory. Play spends one spin, draws a
 * result with GetWinner and refills each reel so that its fifth new icon shows that result. It
 * then sets start_animation, so Update moves the reels each frame through SpinPanel. When reel 0
 * stops, AddWinners pays the result out as random skins, experience, a themed item or a
 * value-matched batch, adding items to GlobalControl's inventory and saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class MachineScript : MonoBehaviour {

	public GameObject InventoryPanel;
	public GameObject InventoryScrollview;
	public GameObject InventoryBtn;

	/// <summary>
	/// Number of inventory entries already shown in the picker; LoadInventory pages forward from it
	/// and RemoveItemsInventory resets it to 0.
	/// </summary>
	private int loaded_skins = 0;
	/// <summary>
	/// Page size for LoadInventory: at most this many buttons are added per call before a plus
	/// button is offered.
	/// </summary>
	private int count_load = 25;

	/// <summary>
	/// Set by Play and cleared by SpinPanel when reel 0 arrives; while it is true, Update moves all
	/// three reels every frame.
	/// </summary>
	private bool start_animation = false;
	public GameObject[] skins_panel;
	public GameObject[] IconImage;

	/// <summary>
	/// Local position every reel moves toward; SpinPanel treats reaching it exactly as the end of
	/// the spin.
	/// </summary>
	private Vector2 win_position = new Vector2(0f, 443f);
	/// <summary>
	/// Shared by all three reels: SpinPanel lowers it as a reel nears win_position, and Play
	/// restores 1600 before the next spin.
	/// </summary>
	private float speed = 1600f;

	/// <summary>
	/// Result of the current spin from GetWinner, an index into slots_sprites and the AddWinners
	/// table, or -1 for no prize; AddSkins reads it to plant the result icon.
	/// </summary>
	private int winner = -1;

	public AudioSource end_animation;
	public Button open_button;

	public Text DepositButtonText;
	public Text InventoryValueText;
	public Text CostSpinInventoryText;
	public InputField inputfield;

	public Button SelectButton;
	public Button DepositButtonQ;
	public Button PlayButton;

	public Text SpinsText;
	public Text CostText;

	/// <summary>
	/// Skins chosen in the inventory picker for the next deposit; emptied on deposit, on reopening
	/// the picker and on closing it.
	/// </summary>
	public List<Item> bet_items = new List<Item>();

	public GameObject WinCasePanel;
	public GameObject ScrollViewWinCasePanel;
	public GameObject Image;

	public GameObject WinPanel;
	public Image WinImage;
	public Text WinText;
	public Text WinValue;
	public Sprite GabenSprite;

	/// <summary>
	/// Spin count typed into inputfield; DepositButton and the cost texts divide the selected value
	/// by it, so they only act while it is above 0.
	/// </summary>
	private int spins = 1;

	public GameObject MessagePanel;
	public AudioSource start_machine;

	public Image rank_image;
	public Image exp_bar;
	public Animator rankAnimator;
	public GameObject animation_obj;
	public GameObject image_obj;
	public GameObject image_obj2;

	// Use this for initialization
	void Start () {
		
		// Mutes only the spin start sound; end_animation keeps its volume.
		if(GlobalControl.Instance.block_audio)
		{
			start_machine.volume = 0f;
		}

		// Drops a level-up flag left over from elsewhere, so this scene does not play the rank
		// animation for it; only level-ups earned here animate.
		if (GlobalControl.Instance.level_up) {	
			GlobalControl.Instance.level_up = false;
		}

		rank_image.sprite = GlobalControl.Instance.ranks_sprites [GlobalControl.Instance.GetLevel ()];
		int exp = GlobalControl.Instance.GetExp ();
		int exp_for_next = GlobalControl.Instance.GetExpForNextLevel ();
		// Bar fill is progress within the current level, for example 300 of 1000 experience gives
		// 0.3.
		float result = (float)exp / (float)exp_for_next;
		exp_bar.fillAmount = result;

		CostText.text = "$" + GlobalControl.Instance.GetBetValue().ToString ("0.00");

		// Fills each reel with 20 random icons; winner is still -1 here, so no icon is forced.
		AddSkins (0, skins_panel[0], 20);
		AddSkins (1, skins_panel[1], 20);
		AddSkins (2, skins_panel[2], 20);

	}
	
	// Update is called once per frame
	void Update () {

		if (Input.GetKeyDown (KeyCode.Escape)) {
			Initiate.Fade ("CasinoScene", Color.black, 1.0f);
		}

		// All three reels move in the same frame using the same speed field; only the arrival of
		// reel 0 ends the spin.
		if (start_animation) {
			SpinPanel (0, skins_panel[0]);
			SpinPanel (1, skins_panel[1]);
			SpinPanel (2, skins_panel[2]);
		}

	}

	/// <summary>
	/// Moves one reel a frame's step toward win_position, and once reel 0 is exactly there, ends
	/// the spin, pays out and counts toward the next interstitial ad.
	/// </summary>
	private void SpinPanel(int id, GameObject panel)
	{

		float position = panel.transform.localPosition.y - win_position.y;
		double distance = Convert.ToDouble(position);
		// Squaring and then taking the square root gives the absolute distance along y.
		distance = Math.Sqrt (Math.Pow (distance, 2));

		// Between 150 and 1600 units away, the speed equals the remaining distance, so the reel
		// eases in: at 800 away it moves 800 units per second. Under 150 away it keeps the last
		// speed set, so it still arrives.
		if (distance < 1600 && distance > 150) {
			speed = Convert.ToSingle (distance);
		}

		// MoveTowards never overshoots, so the reel lands exactly on win_position; distance was
		// measured before this move, so the stop below fires on the frame after arrival.
		panel.transform.localPosition = Vector2.MoveTowards (panel.transform.localPosition, win_position, speed * Time.deltaTime);

		// Only reel 0 ends the spin; reels 1 and 2 start from the same height with the same speed,
		// and start_animation turning false stops all three.
		if (id == 0 && distance == 0) {
			start_animation = false;

			if (winner != -1) {
				end_animation.Play ();
				AddWinners ();
			}

			// Re-enables play only while spins remain; Play disabled the button for the duration
			// of the spin.
			PlayButton.interactable = GlobalControl.Instance.inventory.spins > 0;

			GlobalControl.Instance.counter++;
			// Every finished spin counts. Once the count passes the stored threshold and an
			// interstitial is ready, one is shown and a new threshold of 9 to 13 spins is drawn,
			// since Random.Range with ints excludes its upper bound.
			if (GlobalControl.Instance.counter > GlobalControl.Instance.ad && AdsManager.instance.IsReadyInterstitial())
			{
				AdsManager.instance.ShowInterstitial();
				GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);
				GlobalControl.Instance.counter = 0;
			}

		}

	}

	/// <summary>
	/// Maps the winner index to its prize: 0 to 3 give 5, 25, 50 or 100 random skins; 4 to 6 give
	/// 50, 100 or 250 experience; 7 to 14 and 22 give one item of a kind; 15 to 21 give skins worth
	/// half to ten times the bet.
	/// </summary>
	private void AddWinners()
	{
		
		if (winner == 0) {
			RandomSkinsCase (5);
		} else if (winner == 1) {
			RandomSkinsCase (25);
		} else if (winner == 2) {
			RandomSkinsCase (50);
		} else if (winner == 3) {
			RandomSkinsCase (100);
		} else if (winner == 4) {
			// Experience prizes refresh the bar and play the rank animation when AddExp set
			// level_up. They then clear that flag so the animation fires once, and save.
			GlobalControl.Instance.AddExp (50);
			int exp = GlobalControl.Instance.GetExp ();
			int exp_for_next = GlobalControl.Instance.GetExpForNextLevel ();
			float result = (float)exp / (float)exp_for_next;
			exp_bar.fillAmount = result;

			if (GlobalControl.Instance.level_up) {
				StartCoroutine (StartAnimation (GlobalControl.Instance.GetLevel ()));
				GlobalControl.Instance.level_up = false;
			}

			GlobalControl.Instance.SaveData ();
		} else if (winner == 5) {
			GlobalControl.Instance.AddExp (100);
			int exp = GlobalControl.Instance.GetExp ();
			int exp_for_next = GlobalControl.Instance.GetExpForNextLevel ();
			float result = (float)exp / (float)exp_for_next;
			exp_bar.fillAmount = result;

			if (GlobalControl.Instance.level_up) {
				StartCoroutine (StartAnimation (GlobalControl.Instance.GetLevel ()));
				GlobalControl.Instance.level_up = false;
			}

			GlobalControl.Instance.SaveData ();
		} else if (winner == 6) {
			GlobalControl.Instance.AddExp (250);
			int exp = GlobalControl.Instance.GetExp ();
			int exp_for_next = GlobalControl.Instance.GetExpForNextLevel ();
			float result = (float)exp / (float)exp_for_next;
			exp_bar.fillAmount = result;

			if (GlobalControl.Instance.level_up) {
				StartCoroutine (StartAnimation (GlobalControl.Instance.GetLevel ()));
				GlobalControl.Instance.level_up = false;
			}

			GlobalControl.Instance.SaveData ();
		} else if (winner == 7) {
			RandomItem ("special");
		} else if (winner == 8) {
			RandomItem ("mystic");
		} else if (winner == 9) {
			RandomItem ("ak");
		} else if (winner == 10) {
			RandomItem ("m4");
		} else if (winner == 11) {
			RandomItem ("awp");
		} else if (winner == 12) {
			RandomItem ("pistol");
		} else if (winner == 13) {
			RandomItem ("knife");
		} else if (winner == 14) {
			RandomItem ("glove");
		} else if (winner == 15) {
			DoubleBet (0);
		} else if (winner == 16) {
			DoubleBet (1);
		} else if (winner == 17) {
			DoubleBet (2);
		} else if (winner == 18) {
			DoubleBet (3);
		} else if (winner == 19) {
			DoubleBet (4);
		} else if (winner == 20) {
			DoubleBet (5);
		} else if (winner == 21) {
			DoubleBet (10);
		} else if (winner == 22) {
			RandomItem ("gaben");
		}

	}

	/// <summary>
	/// Picks one item of the given kind and shows it on WinPanel; except for gaben, it also adds a
	/// copy to the inventory and saves.
	/// </summary>
	private void RandomItem(string type)
	{

		double bet = GlobalControl.Instance.GetBetValue ();
		Item win_item = null;
		int random;

		if (type == "special") {
			// Takes the most valuable skin whose value is below the bet; when none is below it, a
			// random skin from the list is taken instead.
			win_item = GlobalControl.Instance.skins.knife_skins.OrderByDescending (n => n.value).FirstOrDefault (n => bet > n.value);

			if (win_item == null) {
				random = UnityEngine.Random.Range(0, GlobalControl.Instance.skins.knife_skins.Count);
				win_item = GlobalControl.Instance.skins.knife_skins[random];
			}
		} else if (type == "mystic") {
			
			win_item = GlobalControl.Instance.skins.mystic_skins.OrderByDescending (n => n.value).FirstOrDefault (n => bet > n.value);

			if (win_item == null) {
				random = UnityEngine.Random.Range(0, GlobalControl.Instance.skins.mystic_skins.Count);
				win_item = GlobalControl.Instance.skins.mystic_skins[random];
			}
		
		} else if (type == "ak") {

			// Rifle kinds are filtered from red_skins by name, lower-cased for AK-47 and M4; the
			// AWP test is case-sensitive.
			List<Item> items = GlobalControl.Instance.skins.red_skins.Where(x => x.name.ToLower().Contains("ak-47")).ToList();

			win_item = items.OrderByDescending (n => n.value).FirstOrDefault (n => bet > n.value);

			if (win_item == null) {
				random = UnityEngine.Random.Range(0, items.Count);
				win_item = items[random];
			}

		} else if (type == "m4") {

			List<Item> items = GlobalControl.Instance.skins.red_skins.Where(x => x.name.ToLower().Contains("m4")).ToList();

			win_item = items.OrderByDescending (n => n.value).FirstOrDefault (n => bet > n.value);

			if (win_item == null) {
				random = UnityEngine.Random.Range(0, items.Count);
				win_item = items[random];
			}

		} else if (type == "awp") {

			List<Item> items = GlobalControl.Instance.skins.red_skins.Where(x => x.name.Contains("AWP")).ToList();

			win_item = items.OrderByDescending (n => n.value).FirstOrDefault (n => bet > n.value);

			if (win_item == null) {
				random = UnityEngine.Random.Range(0, items.Count);
				win_item = items[random];
			}
		} else if (type == "pistol") {

			// Pistols are matched by any of ten lower-cased model names across all skins, then
			// chosen by the same below-the-bet rule.
			List<Item> items = GlobalControl.Instance.skins.all_skins.Where(x => x.name.ToLower().Contains("glock-18") ||
				x.name.ToLower().Contains("p2000") || x.name.ToLower().Contains("usp-s") || x.name.ToLower().Contains("desert eagle") ||
				x.name.ToLower().Contains("r8 revolver") || x.name.ToLower().Contains("five-seven") || x.name.ToLower().Contains("tec-9") ||
				x.name.ToLower().Contains("cz75-auto") || x.name.ToLower().Contains("p250") || x.name.ToLower().Contains("dual berettas")).ToList();

			win_item = items.OrderByDescending (n => n.value).FirstOrDefault (n => bet > n.value);

			if (win_item == null) {
				random = UnityEngine.Random.Range(0, items.Count);
				win_item = items[random];
			}
		} else if (type == "knife") {

			// Knives and gloves share knife_skins and are split by the word gloves in the name;
			// both are drawn uniformly with no bet limit.
			List<Item> items = GlobalControl.Instance.skins.knife_skins.Where(x => !x.name.ToLower().Contains("gloves")).ToList();

			random = UnityEngine.Random.Range(0, items.Count);
			win_item = items[random];

		} else if (type == "glove") {

			List<Item> items = GlobalControl.Instance.skins.knife_skins.Where(x => x.name.ToLower().Contains("gloves")).ToList();

			random = UnityEngine.Random.Range(0, items.Count);
			win_item = items[random];

		} else if (type == "gaben") {

			// A placeholder item that only selects the special display below; it never enters the
			// inventory.
			win_item = new Item ("gaben");

		}

		if (win_item != null) {
			if (win_item.name == "gaben") {
				WinImage.sprite = GabenSprite;
				WinText.text = "( ͡° ͜ʖ ͡°)";
				WinText.color = Color.red;
				WinValue.text = String.Empty;
				WinPanel.SetActive (true);
			} else {
				WinImage.sprite = GlobalControl.Instance.skins_sprites [win_item.id];
				WinText.text = win_item.name;
				// Item values are in hundredths, so 1250 shows as $12.50.
				WinValue.text = "$" + (win_item.value / 100.00).ToString ("0.00");

				Color color;
				// quality_color is stored without the hash, so one is prefixed; an unparsable
				// color leaves WinText with its previous color.
				if (ColorUtility.TryParseHtmlString ("#" + win_item.quality_color, out color)) {
					WinText.color = color;
				}

				WinPanel.SetActive (true);

				// Stores a new Item built from the catalog entry rather than the catalog entry
				// itself.
				GlobalControl.Instance.inventory.all_skins.Add(new Item(win_item));

				GlobalControl.Instance.SaveData ();
			}
		}
	}

	/// <summary>
	/// Gives skins whose combined value reaches the bet scaled by multiple: 0 halves it, 1 keeps
	/// it, and 2, 3, 4, 5 and 10 multiply it.
	/// </summary>
	private void DoubleBet(int multiple)
	{

		double bet = GlobalControl.Instance.GetBetValue ();
		double earnings = 0;

		if (multiple == 0) {
			bet = bet / 2;
		} else if (multiple == 1) {
			bet = bet;
		} else if (multiple == 2) {
			bet = bet * 2;
		} else if (multiple == 3) {
			bet = bet * 3;
		} else if (multiple == 4) {
			bet = bet * 4;
		} else if (multiple == 5) {
			bet = bet * 5;
		} else if (multiple == 10) {
			bet = bet * 10;
		}

		List<Item> all_win_items = new List<Item> ();
		// Greedy fill of at most 100 picks. Each pass takes the most valuable skin under a limit
		// set by the amount still owed and adds its dollar value to earnings. The loop ends when
		// the target is met or nothing fits.
		for (int i = 0; i < 100; i++) {

			if (earnings >= bet) {
				break;
			}

			Item win_item;

			// The limit is 60 times the remainder, or 180 times when 5 or less remains. Example:
			// with a target of 4 and nothing earned, a skin under 720 is taken; one worth 700 adds
			// 7.00 and ends the loop.
			if ((bet - earnings) > 5) {
				win_item = GlobalControl.Instance.skins.all_skins.OrderByDescending (n => n.value).FirstOrDefault (n => (bet - earnings) * 60 > n.value);
			} else {
				win_item = GlobalControl.Instance.skins.all_skins.OrderByDescending (n => n.value).FirstOrDefault (n => (bet - earnings) * 180 > n.value);
			}

			// When nothing is cheap enough, the loop stops and the skins gathered so far, possibly
			// none, are still shown.
			if (win_item == null) {
				break;
			}

			all_win_items.Add (win_item);
			earnings = earnings + win_item.value / 100.0;
		}

		RenderSkins (all_win_items);
		WinCasePanel.SetActive (true);
	
	}

	/// <summary>
	/// Draws count skins uniformly, with repeats allowed, from all skins worth at most 50 times the
	/// bet, then shows and stores them.
	/// </summary>
	private void RandomSkinsCase(int count)
	{

		List<Item> all_win_items = new List<Item> ();

		List<Item> items = GlobalControl.Instance.skins.all_skins.Where(x => x.value <= GlobalControl.Instance.GetBetValue() * 50).ToList();

		for (int i = 0; i < count; i++) {

			int random = UnityEngine.Random.Range (0, items.Count);
			Item win_item = items [random];
			all_win_items.Add (win_item);

		}

		RenderSkins (all_win_items);
		WinCasePanel.SetActive (true);

	}

	/// <summary>
	/// Closes both prize panels; the prizes were already saved when they were shown.
	/// </summary>
	public void ConfirmWin()
	{

		WinPanel.SetActive (false);
		WinCasePanel.SetActive (false);

	}

	/// <summary>
	/// Replaces the prize list with one tile per item, sorted by ItemsComparer in place within the
	/// caller's list. It adds a copy of each item to the inventory and saves once after the loop.
	/// </summary>
	private void RenderSkins(List<Item> items)
	{
		RemoveObjects ();
		items.Sort (new ItemsComparer ());

		foreach (Item item in items) {
			GameObject imageObj = Instantiate(Image);
			imageObj.SetActive (true);

			// GetComponentsInChildren returns the root first, so images[0] is the tile background
			// and images[1] is the skin icon.
			Image[] images = imageObj.GetComponentsInChildren<Image>();

			// The background is chosen by quality color; a red item whose name has a star gets its
			// own background, and a color outside this list keeps the template's background.
			if (item.quality_color.ToLower () == "eb4b4b" && item.name.Contains ("★")) {
				images [0].sprite = GlobalControl.Instance.bg_skins_sprites [0];
			} else if (item.quality_color.ToLower () == "eb4b4b") {
				images [0].sprite = GlobalControl.Instance.bg_skins_sprites [1];
			} else if (item.quality_color.ToLower () == "4b69ff") {
				images [0].sprite = GlobalControl.Instance.bg_skins_sprites [2];
			} else if (item.quality_color.ToLower () == "8847ff") {
				images [0].sprite = GlobalControl.Instance.bg_skins_sprites [3];
			} else if (item.quality_color.ToLower () == "d32ce6") {
				images [0].sprite = GlobalControl.Instance.bg_skins_sprites [4];
			} else if (item.quality_color.ToLower () == "5e98d9") {
				images [0].sprite = GlobalControl.Instance.bg_skins_sprites [5];
			} else if (item.quality_color.ToLower () == "b0c3d9") {
				images [0].sprite = GlobalControl.Instance.bg_skins_sprites [6];
			} else if (item.quality_color.ToLower () == "e4ae39") {
				images [0].sprite = GlobalControl.Instance.bg_skins_sprites [7];
			} else if (item.quality_color.ToLower () == "08d133") {
				images [0].sprite = GlobalControl.Instance.bg_skins_sprites [8];
			}

			images [1].sprite = GlobalControl.Instance.skins_sprites [item.id];

			Text text = imageObj.GetComponentInChildren<Text> ();
			text.text = "$" + (item.value / 100.00).ToString ("0.00");

			// Parents each tile beside the hidden template, which stays at child 0 for
			// RemoveObjects to keep.
			imageObj.transform.SetParent (Image.transform.parent, false);

			GlobalControl.Instance.inventory.all_skins.Add (new Item (item));
		}

		GlobalControl.Instance.SaveData ();
	}

	/// <summary>
	/// Scrolls the prize list back to the top and destroys every child except the first, the
	/// template that RenderSkins clones.
	/// </summary>
	private void RemoveObjects()
	{
		ScrollViewWinCasePanel.transform.localPosition = new Vector2 (0f, 0f);
		// Destroy only takes effect at the end of the frame, so childCount stays steady while this
		// loop runs.
		for (int i = 1; i < ScrollViewWinCasePanel.transform.childCount; i++)
		{
			Destroy(ScrollViewWinCasePanel.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Puts a reel back at its start height and destroys every child from index 21 on, so icons
	/// appended by the last Play are removed and the first 21 stay.
	/// </summary>
	private void RemoveSkins(GameObject panel)
	{

		panel.transform.localPosition = new Vector2 (0f, -1375.3f);
		for (int i = 21; i < panel.transform.childCount; i++)
		{
			Destroy(panel.transform.GetChild(i).gameObject);
		}

	}

	/// <summary>
	/// Appends count icons to a reel, each showing a weighted random slots sprite and cloned from
	/// the reel's hidden IconImage template.
	/// </summary>
	private void AddSkins(int id, GameObject panel, int count)
	{

		for (int i = 0; i < count; i++) {
			// Range with ints gives 0 to 1499, and each band sets an icon's odds. For example,
			// index 0 covers 0 to 100, which is 101 of 1500 values, and index 22 covers 1271 to
			// 1499, which is 229 values.
			int random = UnityEngine.Random.Range(0, 1500);
			int index = 0;

			if (random <= 100) {
				index = 0;
			} else if (random > 100 && random <= 180) {
				index = 1;
			} else if (random > 180 && random <= 230) {
				index = 2;
			} else if (random > 230 && random <= 260) {
				index = 3;
			} else if (random > 260 && random <= 360) {
				index = 4;
			} else if (random > 360 && random <= 430) {
				index = 5;
			} else if (random > 430 && random <= 470) {
				index = 6;
			} else if (random > 470 && random <= 550) {
				index = 7;
			} else if (random > 550 && random <= 580) {
				index = 8;
			} else if (random > 580 && random <= 620) {
				index = 9;
			} else if (random > 620 && random <= 670) {
				index = 10;
			} else if (random > 670 && random <= 720) {
				index = 11;
			} else if (random > 720 && random <= 770) {
				index = 12;
			} else if (random > 770 && random <= 870) {
				index = 13;
			} else if (random > 870 && random <= 970) {
				index = 14;
			} else if (random > 970 && random <= 1010) {
				index = 15;
			} else if (random > 1010 && random <= 1060) {
				index = 16;
			} else if (random > 1060 && random <= 1120) {
				index = 17;
			} else if (random > 1120 && random <= 1180) {
				index = 18;
			} else if (random > 1180 && random <= 1220) {
				index = 19;
			} else if (random > 1220 && random <= 1250) {
				index = 20;
			} else if (random > 1250 && random <= 1270) {
				index = 21;
			} else if (random > 1270) {
				index = 22;
			}

			// The fifth icon of the batch shows the drawn result, the same on all three reels;
			// with winner at -1, every icon stays random.
			if (i == 4 && winner != -1) {
				index = winner;
			}

			GameObject imageObj = Instantiate(IconImage[id]);
			imageObj.SetActive (true);

			Image image = imageObj.GetComponent<Image>();
			image.sprite = GlobalControl.Instance.slots_sprites [index];

			imageObj.transform.SetParent (IconImage[id].transform.parent, false);

		}

	}

	/// <summary>
	/// Spends one spin, but only while PlayButton is interactable, which blocks it during a spin
	/// and when no spins are left.
	/// </summary>
	public void Play()
	{

		if (PlayButton.interactable) {
			// Every spin earns 20 experience.
			GlobalControl.Instance.AddExp (20);
			int exp = GlobalControl.Instance.GetExp ();
			int exp_for_next = GlobalControl.Instance.GetExpForNextLevel ();
			float result = (float)exp / (float)exp_for_next;
			exp_bar.fillAmount = result;

			if (GlobalControl.Instance.level_up) {
				StartCoroutine (StartAnimation (GlobalControl.Instance.GetLevel ()));
				GlobalControl.Instance.level_up = false;
			}

			CostText.text = "$" + GlobalControl.Instance.GetBetValue ().ToString ("0.00");
			start_machine.Play ();
			PlayButton.interactable = false;
			GlobalControl.Instance.inventory.spins--;
			SpinsText.text = GlobalControl.Instance.inventory.spins.ToString ();
			// SpinPanel lowered the shared speed during the last spin, so it is restored before
			// the reels move.
			speed = 1600f;

			// Order matters: old icons are removed first, then winner is drawn, then the new
			// batches are added so AddSkins can plant the result in each reel.
			RemoveSkins (skins_panel[0]);
			RemoveSkins (skins_panel[1]);
			RemoveSkins (skins_panel[2]);

			winner = GetWinner ();

			AddSkins (0, skins_panel[0], 7);
			AddSkins (1, skins_panel[1], 7);
			AddSkins (2, skins_panel[2], 7);

			start_animation = true;
		}

	}

	/// <summary>
	/// Draws from 0 to 1999 and maps bands to prize indexes. Above 1500, which covers 499 of the
	/// 2000 values, it returns -1 for no prize. Index 0 takes 0 to 160 (161 values) and index 22
	/// takes 1271 to 1500 (230 values).
	/// </summary>
	private int GetWinner()
	{

		int random = UnityEngine.Random.Range(0, 2000);
		int index = 0;

		if (random <= 160) {
			index = 0;
		} else if (random > 160 && random <= 260) {
			index = 1;
		} else if (random > 260 && random <= 320) {
			index = 2;
		} else if (random > 320 && random <= 350) {
			index = 3;
		} else if (random > 350 && random <= 410) {
			index = 4;
		} else if (random > 410 && random <= 450) {
			index = 5;
		} else if (random > 450 && random <= 470) {
			index = 6;
		} else if (random > 470 && random <= 550) {
			index = 7;
		} else if (random > 550 && random <= 580) {
			index = 8;
		} else if (random > 580 && random <= 620) {
			index = 9;
		} else if (random > 620 && random <= 670) {
			index = 10;
		} else if (random > 670 && random <= 720) {
			index = 11;
		} else if (random > 720 && random <= 770) {
			index = 12;
		} else if (random > 770 && random <= 870) {
			index = 13;
		} else if (random > 870 && random <= 970) {
			index = 14;
		} else if (random > 970 && random <= 1010) {
			index = 15;
		} else if (random > 1010 && random <= 1060) {
			index = 16;
		} else if (random > 1060 && random <= 1120) {
			index = 17;
		} else if (random > 1120 && random <= 1180) {
			index = 18;
		} else if (random > 1180 && random <= 1220) {
			index = 19;
		} else if (random > 1220 && random <= 1250) {
			index = 20;
		} else if (random > 1250 && random <= 1270) {
			index = 21;
		} else if (random > 1270 && random <= 1500) {
			index = 22;
		} else if (random > 1500) {
			index = -1;
		}

		return index;

	}

	/// <summary>
	/// Turns the selected skins into spins: the stored count becomes spins, replacing any earlier
	/// count, and cost_spins becomes the selected value per spin. For example, skins worth 1250 and
	/// 750 over 4 spins cost 20.00 / 4 = 5.00 each.
	/// </summary>
	public void DepositButton()
	{

		if (DepositButtonQ.interactable && spins > 0 && bet_items.Count > 0) {

			double cost_spins = bet_items.Sum (x => x.value) / 100.00 / spins;

			GlobalControl.Instance.inventory.spins = spins;
			GlobalControl.Instance.inventory.cost_spins = cost_spins;

			if (bet_items.Count == 1) {
				GlobalControl.Instance.RemoveSkin (bet_items [0]);
			} else {
				GlobalControl.Instance.RemoveSkins (bet_items);
			}

			bet_items.Clear ();

			// Selecting and depositing stay locked until ResetSpins unlocks them.
			SelectButton.interactable = false;
			DepositButtonQ.interactable = false;
			PlayButton.interactable = true;

			SpinsText.text = GlobalControl.Instance.inventory.spins.ToString ();
			CostText.text = "$" + GlobalControl.Instance.inventory.cost_spins.ToString ("0.00");
			DepositButtonText.text = "Deposit";
		}

	}

	/// <summary>
	/// Called by inventory buttons. The plus entry loads the next page; any other item is added to
	/// or removed from bet_items, and the totals are redrawn.
	/// </summary>
	public void InventoryClick(Item item, bool add)
	{

		if (item.name == "plus") {
			// Found by name, which LoadInventory gives to the plus button.
			Destroy (GameObject.Find ("plus"));
			LoadInventory ();
		} else {
			
			if (add) {
				bet_items.Add (item);
			} else {
				if (bet_items.Contains (item)) {
					bet_items.Remove (item);
				}
			}
				
			DepositButtonText.text = "Deposit ($" + (bet_items.Sum(x => x.value) / 100.00).ToString("0.00") + ")";
			InventoryValueText.text = "$" + (bet_items.Sum(x => x.value) / 100.00).ToString("0.00");

			// The per-spin cost needs both a positive spin count and a selection, or it shows
			// $0.00.
			if (spins > 0 && bet_items.Count > 0) {
				CostSpinInventoryText.text = "$" + (bet_items.Sum (x => x.value) / 100.00 / spins).ToString ("0.00");
			} else {
				CostSpinInventoryText.text = "$0.00";
			}
		}

	}

	/// <summary>
	/// Hides the picker but keeps bet_items for DepositButton, unlike CloseInventory.
	/// </summary>
	public void SelectInventory()
	{

		InventoryPanel.SetActive (false);

	}

	/// <summary>
	/// Opens a fresh inventory picker only before a deposit, while SelectButton is enabled; it
	/// clears any earlier selection and reloads the first page.
	/// </summary>
	public void AddSkins()
	{

		if (SelectButton.interactable) {
			bet_items.Clear ();
			InventoryValueText.text = String.Empty;
			CostSpinInventoryText.text = "$0.00";
			RemoveItemsInventory ();
			LoadInventory ();
			InventoryPanel.SetActive (true);
		}

	}

	public void InputChange()
	{

		// TryParse leaves spins at 0 on non-numeric text, which zeroes the cost display and makes
		// DepositButton do nothing.
		Int32.TryParse(inputfield.text, out spins);

		if (spins > 0) {
			if (bet_items.Count > 0) {
				CostSpinInventoryText.text = "$" + (bet_items.Sum (x => x.value) / 100.00 / spins).ToString ("0.00");
			} else {
				CostSpinInventoryText.text = "$0.00";
			}
		} else {
			CostSpinInventoryText.text = "$0.00";
		}

	}

	/// <summary>
	/// Resets paging and destroys every button but the first child, which is the template.
	/// </summary>
	private void RemoveItemsInventory()
	{
		loaded_skins = 0;
		for (int i = 1; i < InventoryScrollview.transform.childCount; i++)
		{
			Destroy(InventoryScrollview.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Adds the next page of up to count_load buttons from the inventory, sorted in place, plus a
	/// plus button when more remain. With 60 skins, successive calls show 0 to 24, then 25 to 49,
	/// then 50 to 59 with no plus button.
	/// </summary>
	private void LoadInventory()
	{

		List<Item> all_skins = GlobalControl.Instance.inventory.all_skins;

		// Sorting the inventory list on every call keeps the positions counted by loaded_skins
		// consistent between pages while the list is unchanged.
		all_skins.Sort(new ItemsComparer());

		int end_point = 0;
		if (loaded_skins + count_load > all_skins.Count) {
			end_point = all_skins.Count;
		} else {
			end_point = loaded_skins + count_load;
		}

		for (int i = loaded_skins; i < end_point; i++) {

			GameObject prefab_object = Instantiate (InventoryBtn);
			prefab_object.SetActive (true);
			MachineInventoryButton button_info = prefab_object.GetComponent<MachineInventoryButton>();
			button_info.SetData (all_skins[i]);
			prefab_object.transform.SetParent (InventoryBtn.transform.parent, false);
			loaded_skins++;

		}

		if (loaded_skins < all_skins.Count) {
			
			GameObject prefab_object = Instantiate (InventoryBtn);
			prefab_object.SetActive (true);
			MachineInventoryButton button_info = prefab_object.GetComponent<MachineInventoryButton>();

			// The plus entry is a placeholder Item named plus; InventoryClick recognises it by
			// that name.
			Item plus = new Item ("plus");
			prefab_object.name = "plus";

			button_info.SetData (plus);
			prefab_object.transform.SetParent (InventoryBtn.transform.parent, false);

		}

	}

	/// <summary>
	/// Asks for confirmation; ResetSpins or HideMessage answers it.
	/// </summary>
	public void ResetButton()
	{
		MessagePanel.SetActive (true);
	}

	/// <summary>
	/// Discards all remaining spins without returning the deposited skins, saves, and unlocks
	/// selection and deposit.
	/// </summary>
	public void ResetSpins()
	{

		GlobalControl.Instance.inventory.spins = 0;
		SpinsText.text = GlobalControl.Instance.inventory.spins.ToString ();
		CostText.text = "$0.00";
		GlobalControl.Instance.SaveData ();

		SelectButton.interactable = true;
		DepositButtonQ.interactable = true;
		PlayButton.interactable = false;

		MessagePanel.SetActive (false);

	}

	public void HideMessage()
	{
		MessagePanel.SetActive (false);
	}

	/// <summary>
	/// Cancels the picker and drops the selection.
	/// </summary>
	public void CloseInventory()
	{
		bet_items.Clear ();
		DepositButtonText.text = "Deposit";
		InventoryPanel.SetActive (false);
	}

	public void BackButton()
	{
		Initiate.Fade ("CasinoScene", Color.black, 1.0f);
	}

	/// <summary>
	/// Level-up display: shows the new rank sprite with animation_obj for 2 seconds, then with
	/// image_obj for 2 more. It then waits frame by frame until rankAnimator's base layer is in the
	/// state named end, before setting rank_image and hiding image_obj.
	/// </summary>
	private IEnumerator StartAnimation(int level)
	{

		image_obj2.SetActive(true);
		animation_obj.SetActive(true);
		image_obj2.GetComponent<Image>().sprite = GlobalControl.Instance.ranks_sprites[level];
		image_obj.GetComponent<Image>().sprite = GlobalControl.Instance.ranks_sprites[level];

		yield return new WaitForSeconds (2f);

		animation_obj.SetActive(false);
		image_obj2.SetActive(false);
		image_obj.SetActive(true);

		yield return new WaitForSeconds (2f);

		while (!rankAnimator.GetCurrentAnimatorStateInfo(0).IsName("end")) {
			yield return null;
		}

		// rank_image changes only after the animation, so the old rank stays visible until then.
		rank_image.sprite = GlobalControl.Instance.ranks_sprites [level];
		image_obj.SetActive(false);

	}

}
