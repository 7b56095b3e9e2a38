/*
 * Runs a scratch-card scene. Start gives each of nine tiles a random index into a three-item prize
 * list chosen by GlobalControl.Instance.type_scratch, then draws the prize row and the tile
 * images. While the mouse is held, Update raycasts at the cursor and charges one card on the first
 * hit. It records up to three distinct picked tiles, colours their frames by whether they match
 * the first pick's prize, and erases a circle from the tile's cover sprite. When good reaches 3,
 * the prize is granted once, saved through GlobalControl and shown; the tutorial flag set by
 * InfoButton and cleared by XButton pauses scratching.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScratchScript : MonoBehaviour
{
    /// <summary>
    /// Update writes this and CopyTexture2D reads its point and collider bounds, so a texture copy
    /// is only right in the same frame as the raycast that produced it.
    /// </summary>
    private RaycastHit2D hitInfo;    //Object that we are hitting
    /// <summary>
    /// Indexed by the tile number parsed from the hit collider's name, so it needs an entry for
    /// every tile 0 to 8, as do ramki and Skins.
    /// </summary>
    public SpriteRenderer[] renderers;
    public Image[] ramki;
    /// <summary>
    /// Needs at least as many slots as ToWinItems has entries (three), since RenderToWin fills them
    /// in list order.
    /// </summary>
    public Image[] ToWinImages;
    public Image[] Skins;
    /// <summary>
    /// Set once the prize has been granted, so the win block in Update runs a single time per
    /// scene.
    /// </summary>
    bool show = false;
    public GameObject WinSprite;
    public GameObject WinAnimation;
    public GameObject ToWinPanel;
    /// <summary>
    /// Set on the first successful hit, so the card is charged only once however many frames are
    /// scratched.
    /// </summary>
    bool remove_card = false;
    public Button PlayAgainButton;
    public GameObject TutorialGameObject;
    public GameObject XButtonGameObject;
    bool tutorial = false;

    /// <summary>
    /// Measured in texture pixels, because CopyTexture2D compares it with pixel offsets from the
    /// hit point.
    /// </summary>
    float radius = 50f;     //Radius of hole
    Color InitialColor = Color.clear;   //Color that destroys picture
    /// <summary>
    /// Tile indices in the order they were picked; element 0 is the reference every later pick is
    /// compared with and decides the prize.
    /// </summary>
    List<int> wybrane_obrazki = new List<int>(); //sa wybrane obrazki przez uzytkownika
    List<Item> ToWinItems = new List<Item>();
    /// <summary>
    /// The scratched copies now on the tiles, each replaced and destroyed on the next scratch.
    /// </summary>
    List<Sprite> scratched = new List<Sprite>();
    /// <summary>
    /// Each entry is 0, 1 or 2 (Random.Range with int bounds excludes the maximum) and selects a
    /// prize in ToWinItems for that tile.
    /// </summary>
    int[] map = new int[9];
    /// <summary>
    /// Starts at 1 because the first pick matches itself; each later pick with the same prize adds
    /// one. Picks on tiles mapped 1, 1, 1 take it 1 to 2 to 3, which triggers the win.
    /// </summary>
    int good = 1;

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < map.Length; i++)
        {
            // Tiles are drawn independently, but nine tiles over three values means at least one
            // prize always appears on three or more tiles, so a win is always possible.
            map[i] = Random.Range(0, 3);
        }
        // The order of the three Add calls in each branch fixes indices 0, 1 and 2, which map
        // values refer to.
        if (GlobalControl.Instance.type_scratch == 0)
        {
            Item item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic M4A1-S | Hyper Beast (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic AWP | Hyper Beast (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic Five-SeveN | Hyper Beast (Factory New)"));
            ToWinItems.Add(item);
        }
        else if (GlobalControl.Instance.type_scratch == 1)
        {
            Item item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic AWP | Asiimov (Field-Tested)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic AWP | Dragon Lore (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic AWP | Medusa (Factory New)"));
            ToWinItems.Add(item);
        }
        else if (GlobalControl.Instance.type_scratch == 2)
        {
            Item item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Karambit | Crimson Web (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ M9 Bayonet | Crimson Web (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Huntsman Knife | Crimson Web (Factory New)"));
            ToWinItems.Add(item);
        }
        else if (GlobalControl.Instance.type_scratch == 3)
        {
            Item item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Karambit | Marble Fade (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ M9 Bayonet | Marble Fade (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Huntsman Knife | Marble Fade (Factory New)"));
            ToWinItems.Add(item);
        }
        else if (GlobalControl.Instance.type_scratch == 4)
        {
            Item item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Butterfly Knife | Doppler Ruby (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Butterfly Knife | Doppler Sapphire (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Butterfly Knife | Doppler Black Pearl (Factory New)"));
            ToWinItems.Add(item);
        }
        else if (GlobalControl.Instance.type_scratch == 5)
        {
            Item item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic M4A4 | Howl (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic M4A4 | Poseidon (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic M4A4 | Asiimov (Field-Tested)"));
            ToWinItems.Add(item);
        }
        else if (GlobalControl.Instance.type_scratch == 6)
        {
            Item item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Karambit | Tiger Tooth (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ M9 Bayonet | Tiger Tooth (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Huntsman Knife | Tiger Tooth (Factory New)"));
            ToWinItems.Add(item);
        }
        else if (GlobalControl.Instance.type_scratch == 7)
        {
            Item item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Driver Gloves | Lunar Weave (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Driver Gloves | Crimson Weave (Factory New)"));
            ToWinItems.Add(item);
            item = GlobalControl.Instance.skins.mystic_skins.Find(x => x.name.Equals("★ Mystic ★ Driver Gloves | Diamondback (Factory New)"));
            ToWinItems.Add(item);
        }
        else if (GlobalControl.Instance.type_scratch == 8)
        {
            // These names carry the "freeas" marker that Update, RenderSkins and PlayAgain test,
            // and their 2x/5x/10x parts decide how many cards a win adds.
            Item item = new Item("freeas2x");
            ToWinItems.Add(item);
            item = new Item("freeas5x");
            ToWinItems.Add(item);
            item = new Item("freeas10x");
            ToWinItems.Add(item);
        }
        // Both renders read ToWinItems and map, so they must run after the list is filled.
        RenderToWin();
        RenderSkins();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Initiate.Fade("ScratchChooseScene", Color.black, 1.0f);
        }
        // Checked before input handling, so the win is granted on the frame after the third
        // matching pick.
        if (good == 3 && !show)
        {
            ToWinPanel.SetActive(false);
            WinAnimation.SetActive(true);
            // Only element 0 is tested because every branch in Start fills the list with items of
            // a single kind.
            if (ToWinItems[0].name.Contains("freeas"))
            {
                // The prize is the item on the first picked tile, which all three picks share once
                // good is 3.
                if (ToWinItems[map[wybrane_obrazki[0]]].name.Contains("2x"))
                {
                    GlobalControl.Instance.inventory.scratch += 2;
                }
                else if (ToWinItems[map[wybrane_obrazki[0]]].name.Contains("5x"))
                {
                    GlobalControl.Instance.inventory.scratch += 5;
                }
                else if (ToWinItems[map[wybrane_obrazki[0]]].name.Contains("10x"))
                {
                    GlobalControl.Instance.inventory.scratch += 10;
                }
                GlobalControl.Instance.SaveData();
                // Card prizes have no id sprite, so their image is loaded from Resources under
                // Scratch/ by item name.
                WinSprite.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Scratch/" + ToWinItems[map[wybrane_obrazki[0]]].name);
            }
            else
            {
                // Skin prizes are added to the inventory as a new Item built from the prize and
                // saved at once.
                GlobalControl.Instance.inventory.all_skins.Add(new Item(ToWinItems[map[wybrane_obrazki[0]]]));
                GlobalControl.Instance.SaveData();
                WinSprite.GetComponent<SpriteRenderer>().sprite = GlobalControl.Instance.skins_sprites[ToWinItems[map[wybrane_obrazki[0]]].id];
            }
            WinSprite.SetActive(true);
            show = true;
        }
        if (Input.GetMouseButton(0))
        {
            // While the tutorial is open, held clicks do nothing, so no card is charged and
            // nothing is scratched.
            if (tutorial)
            {
                return;
            }
            // A zero direction makes this a point test at the cursor's world position, hitting
            // only a collider under it.
            hitInfo = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hitInfo)
            {
                // The first hit charges the card: 10 experience, the counter, and one scratch card
                // unless this is the free card-prize type.
                if (!remove_card)
                {
                    remove_card = true;
                    GlobalControl.Instance.AddExp(10);
                    GlobalControl.Instance.counter++;
                    if (!ToWinItems[0].name.Contains("freeas"))
                    {
                        GlobalControl.Instance.inventory.scratch--;
                        GlobalControl.Instance.SaveData();
                    }
                }
                // Tile colliders must be named with their index; int.Parse throws on any other
                // name.
                int x = int.Parse(hitInfo.collider.name);
                // Only a new tile adds a pick; holding over an already picked tile keeps erasing
                // but changes no score.
                if (wybrane_obrazki.Count < 3 && !wybrane_obrazki.Contains(x))
                {
                    if (wybrane_obrazki.Count > 0)
                    {
                        // Each pick is compared with the first one, not the previous: map values
                        // 2, 2, 1 give green, green, red and leave good at 2, so there is no win.
                        if (map[x] == map[wybrane_obrazki[0]])
                        {
                            ramki[x].color = Color.green;
                            good++;
                        }
                        else
                        {
                            ramki[x].color = Color.red;
                        }
                    }
                    else
                    {
                        ramki[x].color = Color.green;
                    }
                    wybrane_obrazki.Add(x);
                }
                else if (wybrane_obrazki.Count == 3)
                {
                    // Reached only on a later frame with a hit after the third pick, not on the
                    // pick itself.
                    PlayAgainButton.interactable = true;
                }
                // Runs on every held frame over a tile, so the hole follows the cursor across
                // picked and unpicked tiles alike.
                UpdateTexture(renderers[x]);
            }
        }
    }

    private void RenderSkins()
    {
        // Loops over all nine tiles, so Skins must have nine entries.
        for(int i=0;i<map.Length;i++)
        {
            if (ToWinItems[0].name.Contains("freeas"))
            {
                Skins[i].sprite = Resources.Load<Sprite>("Scratch/" + ToWinItems[map[i]].name);
            }
            else
            {
                Skins[i].sprite = GlobalControl.Instance.skins_sprites[ToWinItems[map[i]].id];
            }
        }
    }

    private void RenderToWin()
    {
        int i = 0;
        foreach(Item item in ToWinItems)
        {
            if (item.name.Contains("freeas"))
            {
                ToWinImages[i].sprite = Resources.Load<Sprite>("Scratch/" + item.name);
            }
            else
            {
                ToWinImages[i].sprite = GlobalControl.Instance.skins_sprites[item.id];
            }
            i++;
        }
    }

    /// <summary>
    /// Copies the texture, making pixels within the radius around the hit point transparent
    /// </summary>
    Texture2D CopyTexture2D(Texture2D copiedTexture2D)
    {
        float x, y; //Positions for checking
        // GetPixel on the source needs a texture with read/write enabled; the new texture is
        // writable by SetPixel.
        Texture2D readableTexture2D = new Texture2D(copiedTexture2D.width, copiedTexture2D.height);     //For new texture

        readableTexture2D.filterMode = FilterMode.Bilinear;
        readableTexture2D.wrapMode = TextureWrapMode.Clamp;

        // Maps the hit point into pixel space: offset from the collider's lower edge times pixels
        // per world unit. With bounds min 0, size 2, width 200 and hit x 0.5, mX is 0.5 × 100 =
        // 50.
        int mX = (int)((hitInfo.point.x - hitInfo.collider.bounds.min.x) * (copiedTexture2D.width / hitInfo.collider.bounds.size.x));
        int mY = (int)((hitInfo.point.y - hitInfo.collider.bounds.min.y) * (copiedTexture2D.height / hitInfo.collider.bounds.size.y));

        for (int i = 0; i < readableTexture2D.width; i++)
        {
            for (int j = 0; j < readableTexture2D.height; j++)
            {
                x = i - mX;
                y = j - mY;

                // Squared distances avoid a square root; with radius 50, a pixel at offset (30,
                // 40) sits exactly on the edge and is cleared.
                if (x * x + y * y <= radius * radius)  //If we should remove pixel, give it transparent color
                {
                    readableTexture2D.SetPixel(i, j, InitialColor);
                }
                else  //Else leave it the same
                {
                    // The source is the previous copy after the first scratch, so earlier holes
                    // are carried over and they accumulate.
                    readableTexture2D.SetPixel(i, j, copiedTexture2D.GetPixel(i, j));
                }
            }
        }
        // SetPixel changes are not shown until Apply uploads them.
        readableTexture2D.Apply();
        return readableTexture2D;
    }

    //Update texture of sprite renderer, because we can remove pixels only on texture
    void UpdateTexture(SpriteRenderer spriteRenderer)
    {
        // Reads the sprite currently on the tile, which is the copy from the last call once
        // scratching has begun.
        Texture2D newTexture = CopyTexture2D(spriteRenderer.sprite.texture);
        string newName = spriteRenderer.sprite.name;
        Sprite oldSprite = spriteRenderer.sprite;
        // Keeps the old sprite's rect with a centred pivot so the tile does not shift.
        spriteRenderer.sprite = Sprite.Create(newTexture, spriteRenderer.sprite.rect, new Vector2(0.5f, 0.5f));
        spriteRenderer.sprite.name = newName;
        // A copy made by an earlier frame is freed; the card's own sprite is left alone.
        if (scratched.Remove(oldSprite))
        {
            Destroy(oldSprite.texture);
            Destroy(oldSprite);
        }
        // Recorded so the next scratch on this tile frees it.
        scratched.Add(spriteRenderer.sprite);
    }

    public void PlayAgain()
    {
        // The button does nothing until three picks exist and Update has enabled it.
        if (PlayAgainButton.interactable)
        {
            // The free card-prize type replays without a card check; other types replay only if a
            // card is left, otherwise they go back to the chooser.
            if (GlobalControl.Instance.type_scratch == 8)
            {
                Initiate.Fade("ScratchScene", Color.black, 1.0f);
            }
            else if (GlobalControl.Instance.inventory.scratch > 0)
            {
                Initiate.Fade("ScratchScene", Color.black, 1.0f);
            }
            else
            {
                Initiate.Fade("ScratchChooseScene", Color.black, 1.0f);
            }
        }
    }
    public void XButton()
    {
        // Clearing the flag lets held clicks scratch again.
        tutorial = false;
        TutorialGameObject.SetActive(false);
        XButtonGameObject.SetActive(false);
    }
    public void InfoButton()
    {
        // Setting the flag makes Update ignore held clicks while the tutorial is shown.
        tutorial = true;
        XButtonGameObject.SetActive(true);
        TutorialGameObject.SetActive(true);
    }
    public void BackButton()
    {
        // Leaves without refunding a card that was already charged.
        Initiate.Fade("ScratchChooseScene", Color.black, 1.0f);
    }
}
