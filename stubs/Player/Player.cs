// Stand-in for the Unity player and the game's scenes: boots the kept GlobalControl object with
// its catalogue, builds each scene the scripts load (wiring their public fields as the editor
// would, with blank placeholder art), runs the frame loop and takes typed commands from stdin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SocketIO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GamePlayer
{
    /// <summary>
    /// Every frame here advances by this fixed 1/30 second, while Unity's frame time varies from
    /// frame to frame with the device's speed.
    /// </summary>
    public const float frame_time = 1 / 30f;
    public static string scene;
    static int builds;
    static List<GameObject> panels = new List<GameObject>();

    public static void Main()
    {
        Boot();
        Run(Console.In);
    }

    /// <summary>The boot scene: a kept "GlobalControl" object, its catalogue and sprites; then Menu.</summary>
    public static void Boot()
    {
        Engine.Reset();
        GameServer.Reset();
        GlobalControl.Instance = null;
        AdsManager.instance = null;
        string seed = Environment.GetEnvironmentVariable("GAME_SEED");
        if (seed != null) UnityEngine.Random.InitState(int.Parse(seed));
        Engine.scene_builder = Build;

        var go = new GameObject("GlobalControl") { activeSelf = false };
        var control = go.AddComponent<GlobalControl>();
        go.AddComponent<AdsManager>();
        string json = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalControl.json"));
        // The GlobalControl fields, including the catalogue, come from a GlobalControl.json file
        // beside the executable. Unity fills them from the scene's serialized data.
        JsonUtility.FromJsonOverwrite(json, control);
        // These sprites carry only a name and no texture, so they draw nothing. Unity creates real
        // sprites from textures with Sprite.Create.
        control.skins_sprites = Sprites("skin", control.skins.all_skins.Max(x => x.id) + 1);
        control.bg_skins_sprites = Sprites("bg", 10);
        control.ranks_sprites = Sprites("rank", 18);
        control.slots_sprites = Sprites("slot", 23);
        control.avatars_sprites = Enumerable.Range(1, 41).Select(i => new Sprite { name = "PEOPLE ICON-" + i.ToString("00") }).ToArray();
        GameServer.catalogue_size = control.skins.all_skins.Count;
        go.SetActive(true);
        SceneManager.LoadScene("Menu");
        Frames(3 * frame_time);
    }

    static Sprite[] Sprites(string name, int count)
    {
        return Enumerable.Range(0, count).Select(i => new Sprite { name = name + i }).ToArray();
    }

    public static void Run(TextReader input)
    {
        string line;
        // Frames advance only when a command runs: one frame per command, or more through "wait".
        // Unity runs frames continuously whether or not there is input.
        while (!Application.quit && (line = input.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            Execute(line);
        }
    }

    public static void Frames(float seconds)
    {
        for (float t = 0; t < seconds && !Application.quit; t += frame_time) Engine.Step(frame_time);
    }

    static MonoBehaviour Find(string spec)
    {
        string[] parts = spec.Split(':');
        int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
        var found = Active<MonoBehaviour>().Where(c => c.GetType().Name == parts[0]).ToList();
        if (index >= found.Count) throw new ArgumentException("no active " + spec);
        return (MonoBehaviour)found[index];
    }

    /// <summary>Active components in hierarchy order, as the screen lists them.</summary>
    static IEnumerable<T> Active<T>()
    {
        return Engine.objects.Where(g => g.transform.parent == null && g.activeSelf).SelectMany(g => g.GetComponentsInChildren<T>());
    }

    static object Field(MonoBehaviour script, string name)
    {
        return script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(script);
    }

    static T Part<T>(object field) where T : Component
    {
        return field as T ?? ((GameObject)field).GetComponent<T>();
    }

    /// <summary>Runs one typed command, then one frame.</summary>
    public static void Execute(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        Console.WriteLine("> " + line.Trim());
        try
        {
            switch (words[0])
            {
                case "load": SceneManager.LoadScene(words[1]); break;
                case "press":
                    MonoBehaviour script = Find(words[1]);
                    MethodInfo method = script.GetType().GetMethod(words[2]);
                    string arg = words.Length > 3 ? words[3] : null;
                    object[] args = method.GetParameters().Select(p => p.ParameterType == typeof(int) ? (object)int.Parse(arg) : arg).ToArray();
                    method.Invoke(script, args);
                    break;
                case "type": Part<InputField>(Field(Find(words[1]), words[2])).text = words.Length > 3 ? words[3] : ""; break;
                case "toggle": Part<Toggle>(Field(Find(words[1]), words[2])).isOn = words[3] == "on"; break;
                // The key named after "key" is ignored and Escape is always the key pressed,
                // unlike Unity's Input, which reports whichever key actually went down.
                case "key": Input.keys_down.Add(KeyCode.Escape); break;
                case "touch":
                    // The touch lasts for one frame only, because Execute clears Input.touching
                    // right after stepping. A Unity touch lasts as long as the finger stays down.
                    Input.touching = true;
                    Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0);
                    break;
                case "wait": Frames(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                case "show": Show(); break;
                case "peer":
                    GameServer.Get(words[1]).Receive(json => { Console.WriteLine("peer <- " + json); return true; }, words[2], words.Length > 3 ? words[3] : null);
                    break;
                default: Console.WriteLine("unknown command: " + words[0]); return;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + (e.InnerException ?? e).Message);
        }
        int before = builds;
        Engine.Step(frame_time);
        Input.touching = false;
        // A scene built at the end of that frame starts in the next one.
        if (builds != before) Engine.Step(frame_time);
    }

    public static void Show()
    {
        Console.WriteLine("scene: " + scene);
        foreach (GameObject panel in panels.Where(p => p.activeInHierarchy)) Console.WriteLine("shown: " + panel.name);
        foreach (Text text in Active<Text>().Where(t => t.text != ""))
            Console.WriteLine(text.name + ": " + text.text);
        foreach (InputField field in Active<InputField>().Where(t => t.text != ""))
            Console.WriteLine(field.name + ": " + field.text);
        Inventory inv = GlobalControl.Instance.inventory;
        Console.WriteLine("profile: " + inv.nick + " (avatar " + inv.avatar + ")");
        Console.WriteLine("inventory: " + inv.all_skins.Count + " skins, $" + (inv.all_skins.Sum(x => x.value) / 100.0).ToString("0.00") +
            " | level " + inv.level + " exp " + inv.exp + " | coins " + (inv.flappy_time / 100 / Math.PI).ToString("0.00") +
            " | scratch " + inv.scratch + " | spins " + inv.spins);
        if (inv.all_skins.Count > 0) Console.WriteLine("newest: " + inv.all_skins.Last().name);
    }

    // ---- Scene building: one generic helper fills a script's public fields; each scene adds the rest.

    /// <summary>A script on its own root object, its fields filled; names in `hidden` start inactive.</summary>
    static T Script<T>(string hidden = "", string sizes = "") where T : MonoBehaviour, new()
    {
        var root = new GameObject(typeof(T).Name) { activeSelf = false };
        T script = root.AddComponent<T>();
        Fill(script, root, script, sizes);
        foreach (string name in hidden.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Hide(Obj(script, name));
        return script;
    }

    static void Hide(GameObject go)
    {
        go.activeSelf = false;
        panels.Add(go);
    }

    static GameObject Obj(object script, string field)
    {
        object value = script.GetType().GetField(field).GetValue(script);
        return value as GameObject ?? ((Component)value).gameObject;
    }

    static void Fill(Component target, GameObject parent, MonoBehaviour owner, string sizes)
    {
        var counts = sizes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToDictionary(s => s.Split('=')[0], s => int.Parse(s.Split('=')[1]));
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // Each public field that is still null and is a GameObject, Sprite or Component gets a
            // new object here. In Unity an unassigned reference stays null.
            if (f.DeclaringType.Assembly == typeof(GameObject).Assembly || f.GetValue(target) != null) continue;
            if (f.FieldType.IsInstanceOfType(owner)) f.SetValue(target, owner);
            else if (f.FieldType.IsArray && Makes(f.FieldType.GetElementType()))
            {
                int n;
                // An array that sizes does not name gets 10 elements here, while a Unity array has
                // the length set for it in the inspector.
                Array array = Array.CreateInstance(f.FieldType.GetElementType(), counts.TryGetValue(f.Name, out n) ? n : 10);
                for (int i = 0; i < array.Length; i++) array.SetValue(Make(f.FieldType.GetElementType(), f.Name + i, parent), i);
                f.SetValue(target, array);
            }
            else if (Makes(f.FieldType)) f.SetValue(target, Make(f.FieldType, f.Name, parent));
        }
    }

    static bool Makes(Type type)
    {
        return type == typeof(GameObject) || type == typeof(Sprite) || typeof(Component).IsAssignableFrom(type);
    }

    static object Make(Type type, string name, GameObject parent)
    {
        if (type == typeof(Sprite)) return new Sprite { name = name };
        var go = Child(parent, name);
        if (type == typeof(GameObject))
        {
            go.AddComponent<Image>();
            return go;
        }
        if (type == typeof(Button)) { go.AddComponent<Image>(); Child(go, "Text").AddComponent<Text>(); }
        return go.AddComponent(type);
    }

    static GameObject Child(GameObject parent, string name, params Type[] parts)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (Type part in parts) go.AddComponent(part);
        return go;
    }

    /// <summary>
    /// A template the script clones, at "Panel/Container/Template" (each a field of the script, or a
    /// new object): inactive, child 0 of its container, carrying `button` with its fields filled.
    /// </summary>
    static GameObject Template(MonoBehaviour script, string path, Type button = null)
    {
        GameObject parent = script.gameObject, go = null;
        foreach (string name in path.Split('/'))
        {
            FieldInfo f = script.GetType().GetField(name);
            go = f != null && f.FieldType == typeof(GameObject) ? (GameObject)f.GetValue(script) : Child(parent, name);
            go.transform.SetParent(parent.transform, false);
            parent = go;
        }
        go.activeSelf = false;
        go.transform.SetSiblingIndex(0);
        if (button != null)
        {
            Component c = go.AddComponent(button);
            Fill(c, go, script, "");
            FieldInfo bg = button.GetField("BgImage");
            if (bg != null) ((Image)bg.GetValue(c)).sprite = (Sprite)button.GetField("BgSpriteDark").GetValue(c);
        }
        return go;
    }

    /// <summary>The "Image" template of a win list: background, skin picture and price.</summary>
    static void WinList(MonoBehaviour script, string path)
    {
        GameObject image = Template(script, path);
        Child(image, "Skin", typeof(Image));
        Child(image, "Price", typeof(Text));
    }

    static void Socket(string name, string url)
    {
        new GameObject(name).AddComponent<SocketIOComponent>().url = url;
    }

    static void Off(params Button[] buttons)
    {
        foreach (Button b in buttons) b.interactable = false;
    }

    static void Build(string name)
    {
        scene = name;
        builds++;
        panels.Clear();
        Console.WriteLine("[scene " + name + "]");
        MonoBehaviour script = null;
        switch (name)
        {
            case "Menu":
                var menu = Script<MenuScript>("MessagePanel MessagePanel2", "MuteAudio=2");
                Off(menu.ProfileButton);
                var gdpr = Script<GPDR>("_panel DetailsPanel");
                gdpr.GPDRText.transform.SetParent(gdpr._panel.transform, false);
                gdpr.DetailsPanel.transform.SetParent(gdpr._panel.transform, false);
                gdpr.gameObject.SetActive(true);
                script = menu;
                break;
            case "ProfileScene":
                script = Script<ProfileScript>();
                for (int i = 1; i <= 41; i++) Child(script.gameObject, "avatar-" + i.ToString("00"), typeof(Image));
                break;
            case "InventoryScene":
                script = Script<InventoryScript>("SkinPanel MessagePanel");
                Template(script, "Content/InventoryBtn", typeof(InventoryButton));
                break;
            case "SpecialCasesScene":
                var special = Script<SpecialCasesScript>();
                Off(special.BackBtn);
                script = special;
                break;
            case "CaseScene":
                var cases = Script<CaseScript>("WinCasePanel", "skins_panel=4 win_panel=1 win_image=1 win_text=1 win_value=1");
                Child(cases.skin_prefab, "Skin", typeof(Image));
                cases.four_knifes_button.AddComponent<Button>();
                WinList(cases, "WinCasePanel/ScrollViewWinCasePanel/Image");
                script = cases;
                break;
            case "ShopScene":
                var shop = Script<ShopScript>("", "Buttons=2 Buttons_sprites=4");
                Off(shop.FinishBtn);
                Template(shop, "InventoryScrollview/InventoryBtn", typeof(ShopInventoryButton));
                script = shop;
                break;
            case "UpgradeScene":
                var upgrade = Script<UpgradeScript>("SkinPanel UpgradePanel ExplosionAnimation", "UpgradeButtons=4 audio_sources=3");
                upgrade.ExplosionAnimation.AddComponent<Colorizer>();
                Template(upgrade, "Content/UpgradeBtn", typeof(UpgradeButton));
                script = upgrade;
                break;
            case "MachineScene":
                var machine = Script<MachineScript>("InventoryPanel WinCasePanel WinPanel MessagePanel animation_obj image_obj image_obj2", "skins_panel=3 IconImage=3");
                Off(machine.PlayButton);
                for (int i = 0; i < 3; i++)
                {
                    machine.IconImage[i].transform.SetParent(machine.skins_panel[i].transform, false);
                    machine.IconImage[i].SetActive(false);
                }
                machine.inputfield.onValueChanged.AddListener(text => machine.InputChange());
                Template(machine, "InventoryPanel/InventoryScrollview/InventoryBtn", typeof(MachineInventoryButton));
                WinList(machine, "WinCasePanel/ScrollViewWinCasePanel/Image");
                script = machine;
                break;
            case "MinesScene":
                var mines = Script<MineScript>("WinSprite WinAnimation animation_obj image_obj image_obj2", "ChooseSprites=2 MineBackSprites=3 choose_buttons=4 mine_buttons=25 mine_images=25");
                mines.WinSprite.AddComponent<SpriteRenderer>();
                script = mines;
                break;
            case "TowerScene":
                var tower = Script<TowerScript>("InventoryPanel WinPanel MessagePanel animation_obj image_obj image_obj2", "columns_buttons_3=24 columns_buttons_2=16 logic_buttons=4 ColumnsPanels=2 sprites=8");
                tower.ButtonSelectSkin.AddComponent<Button>();
                tower.previous = null;
                foreach (Button b in tower.columns_buttons_3) b.transform.SetParent(tower.ColumnsPanels[0].transform, false);
                foreach (Button b in tower.columns_buttons_2) b.transform.SetParent(tower.ColumnsPanels[1].transform, false);
                tower.ColumnsPanels[1].SetActive(false);
                Template(tower, "InventoryPanel/InventoryScrollview/InventoryBtn", typeof(TowerInventoryButton));
                WinList(tower, "WinPanel/ScrollViewWinPanel/Image");
                script = tower;
                break;
            case "ScratchChooseScene":
                var choose = Script<ScratchChooseScript>("", "buttons=9");
                Off(choose.BackBtn);
                script = choose;
                break;
            case "ScratchScene":
                var scratch = Script<ScratchScript>("WinSprite WinAnimation TutorialGameObject XButtonGameObject", "renderers=9 ramki=9 ToWinImages=3 Skins=9");
                Off(scratch.PlayAgainButton);
                scratch.WinSprite.AddComponent<SpriteRenderer>();
                for (int i = 0; i < 9; i++)
                {
                    // Tile i covers x 100*(i%3)..+100 and y 100*(i/3)..+100 on the screen.
                    GameObject tile = scratch.renderers[i].gameObject;
                    tile.name = i.ToString();
                    tile.AddComponent<Collider2D>().bounds = new Bounds { min = new Vector3(i % 3 * 100, i / 3 * 100, 0), size = new Vector3(100, 100, 0) };
                    scratch.renderers[i].sprite = new Sprite { name = "cover", texture = new Texture2D(100, 100), rect = new Rect(0, 0, 100, 100) };
                }
                script = scratch;
                break;
            case "CoinflipScene":
                var coinflip = Script<CoinflipScript>("InventoryPanel RoomPanel MessagePanel Conffeti", "coins_texts=2 InfoTexts=3 Creator_skins=5 Opponent_skins=5 Creator_skins_text=5 Opponent_skins_text=5 Room_coins=2 Player=2");
                Socket("SocketIO", "ws://127.0.0.1/coinflip");
                Off(coinflip.CreateButton);
                coinflip.ct_button.AddComponent<Button>();
                coinflip.tt_button.AddComponent<Button>();
                coinflip.OnlineToggle.AddComponent<Toggle>().isOn = true;
                GameObject room = Template(coinflip, "RoomScrollview/CoinflipBtn");
                room.name = "CoinflipPanel";
                foreach (string part in new[] { "View", "Join" })
                {
                    var button = Child(room, part, typeof(Button), typeof(CoinflipButton)).GetComponent<CoinflipButton>();
                    button.button = button.GetComponent<Button>();
                    Fill(button, button.gameObject, coinflip, "CoinSkins=5");
                }
                Child(room, "tick").SetActive(false);
                Template(coinflip, "InventoryPanel/InventoryScrollview/InventoryBtn", typeof(CoinflipInventoryButton));
                script = coinflip;
                break;
            case "JackpotScene":
                var jackpot = Script<JackpotScript>("Jackpotpanel InventoryPanel panelwinner Conffetti MorePanel");
                Socket("SocketIO", "ws://127.0.0.1/jackpot");
                Socket("SocketIO (1)", "ws://127.0.0.1/jackpot-3000");
                Socket("SocketIO (2)", "ws://127.0.0.1/jackpot-500");
                jackpot.panelavatars.transform.SetParent(jackpot.panelwinner.transform, false);
                Template(jackpot, "InventoryPanel/InventoryScrollview/InventoryBtn", typeof(JackpotInventoryButton));
                Template(jackpot, "Jackpotpanel/ScrollView/Image");
                Template(jackpot, "MorePanel/MorePanelInfos/TextMore").AddComponent<Text>();
                script = jackpot;
                break;
            case "TradeScene":
                var trade = Script<TradeScript>("InventoryPanel RoomPanel EndPanel MessagePanel ExitPanel CreateNewTradePanel AcceptPanel TickYou TickOther", "CreatorSkins=10 CreatorSkinsValue=10 OpponentSkins=10 OpponentSkinsValue=10 AcceptButtonSprites=4");
                Socket("SocketIO", "ws://127.0.0.1/trade");
                Off(trade.CreateButton);
                trade.AcceptButton.AddComponent<Button>();
                trade.InputField.AddComponent<InputField>();
                trade.InputFieldName.AddComponent<InputField>();
                foreach (string part in "waiting_image CreatorSkinsButton OpponentSkinsButton AcceptButton CreatorText OpponentText CreatorAllSkinsValue OpponentAllSkinsValue".Split(' '))
                    Obj(trade, part).transform.SetParent(trade.RoomPanel.transform, false);
                Template(trade, "RoomScrollview/TradeBtn", typeof(TradeButton)).name = "TradePanel";
                Template(trade, "InventoryPanel/InventoryScrollview/InventoryBtn", typeof(TradeInventoryButton));
                WinList(trade, "EndPanel/EndPanelScrollview/Image");
                script = trade;
                break;
            case "ChatScene":
                var chat = Script<ChatScript>("ChatPanel");
                Socket("SocketIO", "ws://127.0.0.1/chat");
                GameObject line = Template(chat, "ChatPanel/ScrollView/ChatObject");
                line.transform.parent.gameObject.AddComponent<ScrollRect>();
                Child(line, "Frame", typeof(Image));
                Child(line, "Avatar", typeof(Image));
                Child(line, "Nick", typeof(Text));
                Child(line, "Message", typeof(Text));
                Child(line, "Date", typeof(Text));
                script = chat;
                break;
            case "ToolsScene": case "CasinoScene": case "GamesScene": case "GamesSceneJP":
                return;
            default:
                Console.WriteLine("no scene named " + name);
                return;
        }
        script.gameObject.SetActive(true);
    }
}
