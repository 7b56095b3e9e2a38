/*
 * Runs the case-opening screen: it fills up to four reel panels with randomly drawn skins, slides
 * them toward a fixed stop position, and then shows and stores the winning items. Start picks the
 * skin pool from GlobalControl's case type and builds the initial reels. Open rebuilds every
 * unlocked reel and sets start_animation, and Update then drives SpinPanel each frame. When reel 0
 * stops, RenderSkins lists the collected win_items, adds them to the inventory and unlocks the
 * controls. The ad flags four_knifes and is_ready, together with block_back, gate the
 * rewarded-video button and the back navigation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Linq;

public class CaseScript : MonoBehaviour {

	/// <summary>
	/// Set by Open and cleared by SpinPanel when reel 0 arrives; while true, Update moves every
	/// unlocked reel.
	/// </summary>
	bool start_animation;
	/// <summary>
	/// Local x at which a reel counts as stopped; SpinPanel measures each reel's distance from
	/// here.
	/// </summary>
	private Vector2 case_position = new Vector2 (-853.0f, 0f);
	public GameObject[] skins_panel;
	/// <summary>
	/// One speed value shared by all reels. Open resets it to 1600 and SpinPanel lowers it as reel
	/// 0 nears the stop.
	/// </summary>
	float speed = 1600.0f;
	public GameObject skin_prefab;
	public Button open_button;
	/// <summary>
	/// Tiered pools the draws come from, chosen in Start by case type.
	/// </summary>
	Skins skins;

	public GameObject[] win_panel;
	public Image[] win_image;
	public Text[] win_text;
	public Text[] win_value;
	/// <summary>
	/// True from Open until results are rendered, so Escape and BackButton cannot leave mid-spin.
	/// </summary>
	bool block_back;

	public AudioSource case_end;
	public AudioSource case_open;

	public GameObject four_knifes_button;
	/// <summary>
	/// Set once a rewarded video succeeds; the next draw then forces a knife into the winning slot
	/// of each reel.
	/// </summary>
	bool four_knifes;
	/// <summary>
	/// Latches true once a rewarded video is reported ready, so Update stops polling until a result
	/// resets it.
	/// </summary>
	bool is_ready;

	public GameObject WinCasePanel;
	public GameObject ScrollViewWinCasePanel;
	public GameObject Image;

	/// <summary>
	/// Collects the item at index 4 of each reel built by AddSkins; these become the prizes.
	/// </summary>
	List<Item> win_items = new List<Item>();

	void Start () {
		if (GlobalControl.Instance.block_audio) {
			case_end.volume = 0f;
			case_open.volume = 0f;
		}

		// Only "normal" gets a Clone() result; the other case types use the GlobalControl Skins
		// object directly. An unknown type keeps this empty instance.
		skins = new Skins();
		if (GlobalControl.Instance.case_type == "pistols") {
			skins = GlobalControl.Instance.skins_pistols;
		} else if (GlobalControl.Instance.case_type == "smg") {
			skins = GlobalControl.Instance.skins_smg;
		} else if (GlobalControl.Instance.case_type == "heavy") {
			skins = GlobalControl.Instance.skins_heavy;
		} else if (GlobalControl.Instance.case_type == "awp") {
			skins = GlobalControl.Instance.skins_awp;
		} else if (GlobalControl.Instance.case_type == "rifles") {
			skins = GlobalControl.Instance.skins_rifles;
		} else if (GlobalControl.Instance.case_type == "hydra") {
			skins = GlobalControl.Instance.skins_hydra;
		} else if (GlobalControl.Instance.case_type == "stickers") {
			skins = GlobalControl.Instance.skins_stickers;
		} else if (GlobalControl.Instance.case_type == "grafiti") {
			skins = GlobalControl.Instance.skins_graffiti;
		} else if (GlobalControl.Instance.case_type == "spectrum2") {
			skins = GlobalControl.Instance.skins_spectrum2;
		} else if (GlobalControl.Instance.case_type == "normal") {
			skins = (Skins)GlobalControl.Instance.skins.Clone();
		}

		// Builds 20 decorative entries per reel so the panels look filled before the first spin.
		AddSkins (0, skins_panel [0], 20);
		AddSkins (1, skins_panel [1], 20);
		AddSkins (2, skins_panel [2], 20);
		AddSkins (3, skins_panel [3], 20);

		if (!AdsManager.instance.IsReadyRewardedVideo()) {
			four_knifes_button.GetComponent<Button> ().interactable = false;
		}
		four_knifes_button.SetActive (true);

		// The initial AddSkins calls also pushed their index-4 items, so those are discarded here
		// and are never awarded.
		win_items.Clear ();
	}

	void Update () {
		// Reel 0 always spins; reels 1 to 3 spin only when unlocked, matching the reels Open
		// rebuilt.
		if (start_animation) {
			SpinPanel (0, skins_panel [0]);
			if (GlobalControl.Instance.inventory.unlock1) {
				SpinPanel (1, skins_panel [1]);
			}

			if (GlobalControl.Instance.inventory.unlock2) {
				SpinPanel (2, skins_panel [2]);
			}

			if (GlobalControl.Instance.inventory.unlock3) {
				SpinPanel (3, skins_panel [3]);
			}
		}

		// The ad success flag is consumed once and turned into four_knifes, so one reward affects
		// exactly one spin.
		if (AdsManager.instance.success) {
			AdsManager.instance.success = false;
			four_knifes = true;
		}

		// The button stays disabled during a reward, and otherwise it is re-enabled only after a
		// readiness check succeeds.
		if (four_knifes) {
			four_knifes_button.GetComponent<Button> ().interactable = false;
		} else if (!is_ready) {
			if (!AdsManager.instance.IsReadyRewardedVideo ()) {
				four_knifes_button.GetComponent<Button> ().interactable = false;
			} else {
				is_ready = true;
				four_knifes_button.GetComponent<Button> ().interactable = true;
			}
		}

		if (Input.GetKeyDown (KeyCode.Escape) && !block_back) {
			if (GlobalControl.Instance.case_type == "normal") {
				Initiate.Fade ("ToolsScene", Color.black, 1.0f, false);
			} else {
				Initiate.Fade ("SpecialCasesScene", Color.black, 1.0f, false);
			}
		}
	}

	/// <summary>
	/// Moves one reel toward case_position with deceleration, and ends the spin when reel 0 has
	/// arrived.
	/// </summary>
	void SpinPanel (int id, GameObject panel) {
		float offset = panel.transform.localPosition.x - case_position.x;
		double distance = System.Convert.ToDouble (offset);
		// Squaring and then taking the square root is simply the absolute distance, for example an
		// offset of -300 gives 300.
		distance = System.Math.Sqrt (System.Math.Pow(distance, 2));

		// At 1600 or more the speed stays 1600; between 150 and 1600 it equals the distance, for
		// example 800 units per second at 800 away. Below 150 it keeps the last value, so the
		// final stretch does not crawl.
		if (distance < 1600 && distance > 150) {
			speed = System.Convert.ToSingle (distance);
		}

		panel.transform.localPosition = Vector2.MoveTowards (panel.transform.localPosition, case_position, speed * Time.deltaTime);

		// distance is measured before this frame's move, so the end fires on the frame after reel
		// 0 reaches exactly zero. Only reel 0 is checked, because the other reels start at the
		// same x and share speed.
		if (id == 0 && distance == 0) {
			case_end.Play ();
			start_animation = false;
			RenderSkins (win_items);
			WinCasePanel.SetActive (true);
		}
	}

	/// <summary>
	/// Appends count random skins to the panel; for each one a roll qc is mapped to a rarity tier
	/// and then to a random item of that tier.
	/// </summary>
	void AddSkins (int id, GameObject panel, int count) {
		for (int i = 0; i < count; i++) {
			// Default roll is 0 to 1009, since the integer Random.Range excludes its maximum.
			int qc = UnityEngine.Random.Range (0, 1010);
			if (GlobalControl.Instance.case_type == "pistols" ||
				GlobalControl.Instance.case_type == "smg" ||
				GlobalControl.Instance.case_type == "heavy" ||
				GlobalControl.Instance.case_type == "awp") {

				// Gives 0 to 984, and 976 to 984 jump to 1005 (mystic), so tiers 6 and 7 can never
				// come out of these cases.
				qc = UnityEngine.Random.Range (0, 985);
				if (qc > 975 && qc <= 985) {
					qc = 1005;
				}
			} else if (GlobalControl.Instance.case_type == "rifles") {
				// Gives 0 to 989; 976 to 980 stay gold, and 981 to 989 become mystic.
				qc = UnityEngine.Random.Range (0, 990);
				if (qc > 980 && qc <= 990) {
					qc = 1005;
				}
			} else if (GlobalControl.Instance.case_type == "hydra" ||
					   GlobalControl.Instance.case_type == "spectrum2") {
				// Starting at 181 skips tiers 0 and 1; the top of the range becomes mystic, as
				// with pistols.
				qc = UnityEngine.Random.Range (181, 985);
				if (qc > 975 && qc <= 985) {
					qc = 1005;
				}
			} else if (GlobalControl.Instance.case_type == "stickers") {
				// Gives 181 to 979; the tier-5 band 931 to 975 is moved to 880 (tier 4), and 976
				// to 979 remain tier 6.
				qc = UnityEngine.Random.Range (181, 980);
				if (qc > 930 && qc <= 975) {
					qc = 880;
				}
			} else if (GlobalControl.Instance.case_type == "grafiti") {
				// Gives 0 to 929; the tier-1 band 81 to 180 is moved to 250, so grafiti rolls land
				// in tiers 0, 2, 3 or 4.
				qc = UnityEngine.Random.Range (0, 930);
				if (qc > 80 && qc <= 180) {
					qc = 250;
				}
			}
				
			// Each band is inclusive at its top, for example qc 180 gives tier 1 and qc 181 gives
			// tier 2.
			int skin = 0;
			if (qc <= 80) {
				skin = 0;
			} else if (qc > 80 && qc <= 180) {
				skin = 1;
			} else if (qc > 180 && qc <= 800) {
				skin = 2;
			} else if (qc > 800 && qc <= 870) {
				skin = 3; 
			} else if (qc > 870 && qc <= 930) {
				skin = 4;
			} else if (qc > 930 && qc <= 975) {
				skin = 5;
			} else if (qc > 975 && qc <= 980) {
				skin = 6;
			} else if (qc > 980 && qc <= 1000) {
				skin = 7;
			} else if (qc > 1000 && qc <= 1010) {
				skin = 8;
			}

			int key = 0;
			Item item = null;
			GameObject clone = null;
			// Each entry is a new prefab child placed at the origin; the panel's layout handles
			// positioning.
			clone = Instantiate (skin_prefab, new Vector2 (0, 0), Quaternion.identity);
			clone.transform.SetParent (panel.transform, false);
			clone.transform.localScale = new Vector2 (1, 1);
			clone.transform.localPosition = new Vector2 (0, 0);

			if (skin == 0 /* grey */)  {
				key = UnityEngine.Random.Range (0, skins.grey_skins.Count);
				item = skins.grey_skins [key];
			} else if (skin == 1 /* blue claro */) {
				key = UnityEngine.Random.Range (0, skins.lightblue_skins.Count);
				item = skins.lightblue_skins [key];
			} else if (skin == 2 /* blue */) {
				key = UnityEngine.Random.Range (0, skins.blue_skins.Count);
				item = skins.blue_skins [key];
			} else if (skin == 3 /* pink */) {
				key = UnityEngine.Random.Range (0, skins.pink_skins.Count);
				item = skins.pink_skins [key];
			} else if (skin == 4 /* purple */) {
				key = UnityEngine.Random.Range (0, skins.purple_skins.Count);
				item = skins.purple_skins [key];
			} else if (skin == 5 /* red */) {
				key = UnityEngine.Random.Range (0, skins.red_skins.Count);
				item = skins.red_skins [key];
			} else if (skin == 6 /* gold */) {
				key = UnityEngine.Random.Range (0, skins.gold_skins.Count);
				item = skins.gold_skins [key];
			} else if (skin == 7 /* knife */) {
				key = UnityEngine.Random.Range (0, skins.knife_skins.Count);
				item = skins.knife_skins [key];
			} else if (skin == 8 /* mystic */) {
				key = UnityEngine.Random.Range (0, skins.mystic_skins.Count);
				item = skins.mystic_skins [key];
			}

			// Only the fifth entry of each call is a prize. With four_knifes set it is overwritten
			// by a random knife before it is recorded.
			if (i == 4) {
				if (four_knifes) {
					key = UnityEngine.Random.Range (0, skins.knife_skins.Count);
					item = skins.knife_skins [key];
				}
				win_items.Add (item);
			}

			// item is null only when qc matched no tier; the clone then keeps the prefab's default
			// sprites.
			if (item != null) {
				if (item.quality_color.ToLower () == "eb4b4b" && item.name.Contains ("★")) {
					clone.transform.gameObject.GetComponent<Image>().sprite = GlobalControl.Instance.bg_skins_sprites [0];
				} else if (item.quality_color.ToLower () == "eb4b4b") {
					clone.transform.gameObject.GetComponent<Image>().sprite = GlobalControl.Instance.bg_skins_sprites [1];
				} else if (item.quality_color.ToLower () == "4b69ff") {
					clone.transform.gameObject.GetComponent<Image>().sprite = GlobalControl.Instance.bg_skins_sprites [2];
				} else if (item.quality_color.ToLower () == "8847ff") {
					clone.transform.gameObject.GetComponent<Image>().sprite = GlobalControl.Instance.bg_skins_sprites [3];
				} else if (item.quality_color.ToLower () == "d32ce6") {
					clone.transform.gameObject.GetComponent<Image>().sprite = GlobalControl.Instance.bg_skins_sprites [4];
				} else if (item.quality_color.ToLower () == "5e98d9") {
					clone.transform.gameObject.GetComponent<Image>().sprite = GlobalControl.Instance.bg_skins_sprites [5];
				} else if (item.quality_color.ToLower () == "b0c3d9") {
					clone.transform.gameObject.GetComponent<Image>().sprite = GlobalControl.Instance.bg_skins_sprites [6];
				} else if (item.quality_color.ToLower () == "e4ae39") {
					clone.transform.gameObject.GetComponent<Image>().sprite = GlobalControl.Instance.bg_skins_sprites [7];
				} else if (item.quality_color.ToLower () == "08d133") {
					clone.transform.gameObject.GetComponent<Image>().sprite = GlobalControl.Instance.bg_skins_sprites [8];
				}

				// The skin picture goes on the first child and is looked up by item.id, which must
				// index skins_sprites.
				clone.transform.GetChild (0).GetComponent<Image> ().sprite = GlobalControl.Instance.skins_sprites[item.id];
			}
		}
	}

	/// <summary>
	/// Moves the reel back to its start x and destroys the children beyond the first 21, so only
	/// the freshly appended entries follow them.
	/// </summary>
	void RemoveSkins (GameObject panel) {
		panel.transform.localPosition = new Vector2 (1327.7f, 0f);
		for (int i = 21; i < panel.transform.childCount; i++) {
			GameObject.DestroyObject (panel.transform.GetChild (i).gameObject);
		}
	}

	/// <summary>
	/// Runs only while open_button is enabled, which blocks a second spin until the results have
	/// reset it.
	/// </summary>
	public void Open () {
		if (open_button.interactable) {
			GlobalControl.Instance.AddExp (2);
			case_open.Play ();
			GlobalControl.Instance.counter++;
			// The counter counts spins since the last interstitial. When no ad is ready it keeps
			// growing and the check repeats on the next spin. After an ad is shown, the next
			// threshold is 9 to 13.
			if (GlobalControl.Instance.counter > GlobalControl.Instance.ad) {
				if (AdsManager.instance.IsReadyInterstitial()) {
					AdsManager.instance.ShowInterstitial ();
					GlobalControl.Instance.ad = UnityEngine.Random.Range (9, 14);
					GlobalControl.Instance.counter = 0;
				}
			}
			block_back = true;
			open_button.interactable = false;
			speed = 1600f;
			// Seven new entries per reel, with the prize at index 4 of these. A reel starting at
			// 1327.7 travels 2180.7 units to the stop.
			RemoveSkins (skins_panel [0]);
			AddSkins (0, skins_panel [0], 7);
			if (GlobalControl.Instance.inventory.unlock1) {
				RemoveSkins (skins_panel [1]);
				AddSkins (1, skins_panel [1], 7);
			}

			if (GlobalControl.Instance.inventory.unlock2) {
				RemoveSkins (skins_panel [2]);
				AddSkins (2, skins_panel [2], 7);
			}

			if (GlobalControl.Instance.inventory.unlock3) {
				RemoveSkins (skins_panel [3]);
				AddSkins (3, skins_panel [3], 7);
			}
			start_animation = true;
		}
	}

	/// <summary>
	/// Hides the given result panel; only panel 0 also restores the spin controls and saves.
	/// </summary>
	public void Confirm (int id) {
		win_panel [id].SetActive (false);

		if (id == 0) {
			is_ready = false;
			four_knifes = false;
			block_back = false;
			open_button.interactable = true;
			GlobalControl.Instance.SaveData ();
		}
	}

	/// <summary>
	/// Asks for a rewarded video only when the button is enabled and one is ready; Update later
	/// sees success and grants four_knifes.
	/// </summary>
	public void FourKnifes () {
		if (four_knifes_button.GetComponent<Button> ().interactable && AdsManager.instance.IsReadyRewardedVideo()) {
			AdsManager.instance.ShowRewardedVideo ("knifes");
		}
	}

	public void BackButton () {
		if (!block_back) {
			if (GlobalControl.Instance.case_type == "normal") {
				Initiate.Fade ("ToolsScene", Color.black, 1.0f, false);
			} else {
				Initiate.Fade ("SpecialCasesScene", Color.black, 1.0f, false);
			}
		}
	}

	/// <summary>
	/// Clears the previous results, sorts the prizes with ItemsComparer, builds one tile per prize,
	/// and stores a new Item copy of each in the inventory.
	/// </summary>
	private void RenderSkins (List<Item> items) {
		RemoveObjects ();
		items.Sort (new ItemsComparer ());

		foreach (Item item in items) {
			GameObject clone = UnityEngine.Object.Instantiate (Image);
			clone.SetActive (true);
			Image[] imgs = clone.GetComponentsInChildren<Image> ();

			if (item.quality_color.ToLower () == "eb4b4b" && item.name.Contains ("★")) {
				imgs [0].sprite = GlobalControl.Instance.bg_skins_sprites [0];
			} else if (item.quality_color.ToLower () == "eb4b4b") {
				imgs [0].sprite = GlobalControl.Instance.bg_skins_sprites [1];
			} else if (item.quality_color.ToLower () == "4b69ff") {
				imgs [0].sprite = GlobalControl.Instance.bg_skins_sprites [2];
			} else if (item.quality_color.ToLower () == "8847ff") {
				imgs [0].sprite = GlobalControl.Instance.bg_skins_sprites [3];
			} else if (item.quality_color.ToLower () == "d32ce6") {
				imgs [0].sprite = GlobalControl.Instance.bg_skins_sprites [4];
			} else if (item.quality_color.ToLower () == "5e98d9") {
				imgs [0].sprite = GlobalControl.Instance.bg_skins_sprites [5];
			} else if (item.quality_color.ToLower () == "b0c3d9") {
				imgs [0].sprite = GlobalControl.Instance.bg_skins_sprites [6];
			} else if (item.quality_color.ToLower () == "e4ae39") {
				imgs [0].sprite = GlobalControl.Instance.bg_skins_sprites [7];
			} else if (item.quality_color.ToLower () == "08d133") {
				imgs [0].sprite = GlobalControl.Instance.bg_skins_sprites [8];
			}

			imgs [1].sprite = GlobalControl.Instance.skins_sprites[item.id];

			Text txt = clone.GetComponentInChildren<Text> ();
			// item.value is in hundredths, for example 1234 gives "$12.34".
			txt.text = "$" + (item.value/100d).ToString("0.00");
			clone.transform.SetParent(Image.transform.parent, false);
			GlobalControl.Instance.inventory.all_skins.Add (new Item (item));
		}

		// The same resets as Confirm(0), applied as soon as results are shown, followed by a save.
		is_ready = false;
		four_knifes = false;
		block_back = false;
		open_button.interactable = true;
		GlobalControl.Instance.SaveData ();
	}

	/// <summary>
	/// Scrolls the results list back to the top and destroys every child except the first, which is
	/// kept as the tile template.
	/// </summary>
	private void RemoveObjects () {
		ScrollViewWinCasePanel.transform.localPosition = new Vector2 (0f, 0f);
		for (int i = 1; i < ScrollViewWinCasePanel.transform.childCount; i++) {
			GameObject.DestroyObject (ScrollViewWinCasePanel.transform.GetChild (i).gameObject);
		}
	}

	/// <summary>
	/// Empties win_items so the next spin's prizes do not accumulate with these.
	/// </summary>
	public void ConfirmWin () {
		win_items.Clear ();
		WinCasePanel.SetActive (false);
	}
}
