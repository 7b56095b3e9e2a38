/*
 * Runs a Socket.IO chat room that also awards "idle" skins: Start registers handlers and connects,
 * the server's login reply reveals the chat panel and starts a 30-second countdown, and that
 * countdown's expiry emits an idle request. OnMessage dispatches server messages by type: it shows
 * chat lines, grants idle or admin-sent skins to the local inventory, and saves. AddText renders
 * each line into a clone of ChatObject, alternating light and dark backgrounds.
 */
using SocketIO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChatScript : MonoBehaviour {

	public GameObject ChatObject, loading_image;
	public UnityEngine.UI.Image avatar;
	public UnityEngine.UI.Text nick;
	public UnityEngine.UI.InputField inputfieldchat;
	public GameObject ChatPanel;
	SocketIOComponent socket;
	/// <summary>
	/// loading holds until the first login reply. dark flips on every added line to alternate the
	/// backgrounds.
	/// </summary>
	bool loading = true, dark = true;
	string current_avatar = "01";
	string nickname = string.Empty;

	public Sprite UimaskDark, UimaskLight;

	public Toggle toggle, toggle_idle;
	public Button SendBtn;

	bool start_timer;
	public Text timer_text;
	float timer = 30f;

	public InputField inputadmin;
	public InputField countadmin;

	void Start () {
		GameObject go = GameObject.Find ("SocketIO");
		socket = go.GetComponent<SocketIOComponent>();
		socket.On("open", OnOpen);
		socket.On("message", OnMessage);

		nickname = GlobalControl.Instance.inventory.nick;
		current_avatar = GlobalControl.Instance.inventory.avatar;
		nick.text = nickname;
		// First throws if no avatar sprite is named for the saved avatar code.
		avatar.sprite = GlobalControl.Instance.avatars_sprites.First (x => x.name == "PEOPLE ICON-" + current_avatar);

		socket.Connect ();
	}

	void Update () {
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Initiate.Fade ("Menu", Color.black, 1.0f, false);
		}

		if (loading) {
			loading_image.transform.Rotate (Vector3.back, 200 * Time.deltaTime);
		}
		
		// With the toggle on, the view is pinned to the bottom every frame after loading.
		if (!loading && toggle.isOn) {
			GameObject.Find ("ScrollView").GetComponent<ScrollRect> ().verticalNormalizedPosition = 0f;
		}

		// The countdown fires once when the timer drops below zero. It restarts only when this
		// device's idle reply arrives in OnMessage.
		if (start_timer && timer > 0) {
			timer -= Time.deltaTime;
			timer_text.text = timer.ToString ("0.00") + "s";
			if (timer < 0f) {
				timer_text.text = "0.00s";
				start_timer = false;
				SendIdle ();
			}
		}
	}

	void SendIdle () {
		Player player = new Player (nickname, SystemInfo.deviceUniqueIdentifier, current_avatar);
		string data = JsonUtility.ToJson(player);

		socket.Emit ("idle", new JSONObject(data));
	}

  	void OnOpen(SocketIOEvent e) {
		if (socket != null && socket.sid != null) {
			socket.Emit ("login");
		}
	}

	private void OnMessage(SocketIOEvent e) {
		Message message = JsonUtility.FromJson<Message>(e.data.ToString());
		// Only the first login reply opens the panel and starts the idle timer; later ones are
		// ignored.
		if (message.type == "login") {
			if (loading) {
				ChatPanel.SetActive (true);
				loading_image.SetActive (false);
				loading = false;

				ChatMessage cm = new ChatMessage ("[IDLE]", "41", "Welcome to the idle room (every 30s = random skin!) :)", "information");
				cm.type = "mod";
				cm.date = string.Empty;
				AddText (cm);
				start_timer = true;
			}
		} else if (message.type == "new_msg") {
			AddText (message.chatmessage);
		} else if (message.type == "idle") {
			ChatMessage cm = message.chatmessage;
			cm.avatar = "41";
			cm.message += GlobalControl.Instance.skins.all_skins[cm.random].name;

			if (!toggle_idle.isOn)
				AddText (message.chatmessage);

			if (message.chatmessage.device_id == SystemInfo.deviceUniqueIdentifier) {
				if (toggle_idle.isOn)
					AddText (message.chatmessage);
				
				// Only this device's result grants the skin, increments the shared counter, saves,
				// and restarts the 30-second timer.
				GlobalControl.Instance.counter++;
				GlobalControl.Instance.inventory.all_skins.Add (new Item (GlobalControl.Instance.skins.all_skins [cm.random]));
				GlobalControl.Instance.SaveData ();
				timer = 30f;
				start_timer = true; 
			}
		} else if (message.type == "skins") {
			// Admin gifts are matched by nickname held in msg, not by device id.
			if (nickname == message.msg) {
				foreach (Item item in message.items) {
					GlobalControl.Instance.inventory.all_skins.Add (new Item (item));
				}

				GlobalControl.Instance.SaveData ();

				ChatMessage cm = new ChatMessage ("Admin", "41", "Sent you " + message.items.Count + " skins :)", "admin");
				cm.type = "admin";
				cm.date = string.Empty;
				AddText (cm);
			}
		}
	}

	/// <summary>
	/// The button is disabled for 5 seconds on every press. A message is emitted only if the socket
	/// is connected and the input is not empty.
	/// </summary>
	public void SendButton () {
		if (SendBtn.interactable) {
			StartCoroutine (DisableBtn ());

			if (socket.IsConnected && inputfieldchat.text.Count () > 0) {
				ChatMessage cm = new ChatMessage (nickname + " [" + GlobalControl.Instance.GetRankName().ToUpper() + "]", current_avatar, inputfieldchat.text, SystemInfo.deviceUniqueIdentifier);
				string data = JsonUtility.ToJson(cm);

				socket.Emit ("message", new JSONObject(data));
			}
		}
	}

	/// <summary>
	/// A count that fails to parse is 0, and an empty item list is still emitted. Items are drawn
	/// at random, and repeats are possible.
	/// </summary>
	public void AdminButton () {
		int count = 0;
		int.TryParse (countadmin.text, out count);
		List<Item> items = new List<Item> ();
		for (int i = 0; i < count; i++) {
			items.Add (GlobalControl.Instance.skins.all_skins [UnityEngine.Random.Range (0, GlobalControl.Instance.skins.all_skins.Count)]);
		}
		string data = JsonUtility.ToJson (new SkinsMessage (inputadmin.text, items));

		socket.Emit ("skins", new JSONObject (data));
	}

	void AddText (ChatMessage msg) {
		GameObject clone = Object.Instantiate (ChatObject);
		clone.SetActive (true);
		UnityEngine.UI.Image[] imgs = clone.GetComponentsInChildren<UnityEngine.UI.Image> ();

		if (dark) {
			imgs[0].sprite = UimaskDark;
		} else {
			imgs[0].sprite = UimaskLight;
		}
		dark = !dark;
		// The avatar must be the third Image in the clone's hierarchy order; the first one is the
		// background.
		imgs[2].sprite = GlobalControl.Instance.avatars_sprites.First (x => x.name == "PEOPLE ICON-" + msg.avatar);

		Text[] txts = clone.GetComponentsInChildren<Text> ();
		if (msg.type == "normal") {
			txts [0].color = Color.white;
		} else if (msg.type == "mod") {
			txts[0].color = Color.green;
		} else if (msg.type == "admin") {
			txts[0].color = Color.red;
		}

		txts[0].text = msg.nickname;
		// message.
		txts[1].text = msg.message;  
		// The date is treated as "hours:minutes" with the minutes padded, for example "14:5" shows
		// "14:05".
		if (msg.date != string.Empty) {
			string[] arr = msg.date.Split(':');
			if (arr[1].Length == 1) {
				txts [2].text = arr [0] + ":0" + arr [1];
			} else {
				txts [2].text = msg.date;
			}
		} else {
			txts [2].text = string.Empty;
		}

		clone.transform.SetParent (ChatObject.transform.parent, false);
	}

	public void BackButton () {
		Initiate.Fade ("Menu", Color.black, 1.0f, false);
	}
		
	IEnumerator DisableBtn () {
		SendBtn.interactable = false;
		yield return new WaitForSeconds (5f);
		SendBtn.interactable = true;
	}	
}
