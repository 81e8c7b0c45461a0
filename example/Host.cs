/*
 * Does the game's part for the example and the tests: starts the plugin as BepInEx would, builds
 * a scene of creature prefabs, a spawn system, a local player and the skills dialog, and offers
 * the player's actions (kill, die, click) that the jobs run through.
 */
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SkillSouls.Example;

public static class Host
{
    public const long PlayerId = 4711;

    /// <summary>Prefabs live under an inactive root, so scene searches skip them.</summary>
    public static readonly GameObject Prefabs = Inactive(new GameObject("_Prefabs"));

    public static SkillSouls Plugin { get; private set; }
    public static Player LocalPlayer { get; private set; }
    public static SkillsDialog Dialog { get; private set; }

    /// <summary>Starts the plugin and builds the world once per process; a second PatchAll would
    /// apply every patch twice.</summary>
    public static void Start()
    {
        if (Plugin) return;
        Plugin = new GameObject("BepInEx_Manager").AddComponent<SkillSouls>();

        var greydwarf = Creature("Greydwarf", 40f, Weapon(slash: 14f), Weapon(slash: 5f));
        var troll = Creature("Troll", 600f, Weapon(blunt: 50f));
        troll.GetComponent<Humanoid>().m_randomWeapon = [Weapon(blunt: 60f)];
        troll.GetComponent<Humanoid>().m_randomSets = [new Humanoid.ItemSet { m_items = [Weapon(pierce: 70f, fire: 5.4f)] }];
        var seeker = Creature("Seeker", 100f, Weapon(slash: 10f));
        var boar = new GameObject("Boar", typeof(Character));
        boar.GetComponent<Character>().m_health = 30f;
        boar.transform.SetParent(Prefabs.transform, false);

        StartInactive<ZNetScene>("_NetScene", scene => scene.m_prefabs.AddRange([greydwarf, troll, seeker, boar]));
        StartSpawnSystem((greydwarf, Heightmap.Biome.BlackForest), (troll, Heightmap.Biome.BlackForest),
            (troll, Heightmap.Biome.Mountain), (seeker, Heightmap.Biome.Mistlands));

        WorldGenerator.instance = new WorldGenerator();
        MessageHud.instance = new MessageHud();
        Localization.instance = new Localization { m_translations = { ["KEY_Use"] = "E" } };
        Game.instance = new Game { m_playerProfile = new PlayerProfile("Astrid", PlayerId) };
        new GameObject("Player_tombstone", typeof(ZNetView), typeof(TombStone)).transform.SetParent(Prefabs.transform, false);

        Dialog = BuildSkillsDialog();
        NewPlayer();
    }

    /// <summary>A new spawn system whose one list spawns each prefab in its biome.</summary>
    public static void StartSpawnSystem(params (GameObject prefab, Heightmap.Biome biome)[] spawns) =>
        StartInactive<SpawnSystem>("_SpawnSystem", system =>
        {
            var list = new GameObject("_SpawnList", typeof(SpawnSystemList)).GetComponent<SpawnSystemList>();
            list.m_spawners.AddRange(spawns.Select(s => new SpawnSystem.SpawnData { m_prefab = s.prefab, m_biome = s.biome }));
            system.m_spawnLists.Add(list);
        });

    /// <summary>A new local player with these skills, no souls and no status effects; the dialog
    /// is closed and the message log cleared.</summary>
    public static void NewPlayer(params (Skills.SkillType skill, float level)[] skills)
    {
        LocalPlayer = new GameObject("Player", typeof(Player)).GetComponent<Player>();
        LocalPlayer.m_faction = Character.Faction.Players;
        LocalPlayer.m_playerID = PlayerId;
        Traverse.Create(LocalPlayer).Field("m_tombstone").SetValue(Prefabs.transform.Find("Player_tombstone").gameObject);
        foreach (var (skill, level) in skills) LocalPlayer.GetSkills().GetSkill(skill).m_level = level;
        Player.m_localPlayer = LocalPlayer;
        MessageHud.instance.m_messages.Clear();
        Dialog.OnClose();
    }

    public static int Souls => LocalPlayer.m_customData.TryGetValue(SkillSouls.PlayerXPKey, out var souls) ? int.Parse(souls) : 0;

    public static void SetSouls(int souls) => LocalPlayer.m_customData[SkillSouls.PlayerXPKey] = souls.ToString();

    public static void Rest()
    {
        LocalPlayer.GetSEMan().m_statusEffects.Add(SEMan.s_statusEffectResting);
        LocalPlayer.GetSEMan().m_statusEffects.Add(SEMan.s_statusEffectCampFire);
    }

    /// <summary>Kills a copy of the prefab at the position and returns the souls it gave.</summary>
    public static int Kill(string prefab, Vector3 at, System.Action<Character> setup = null)
    {
        var before = Souls;
        var character = Object.Instantiate(Prefabs.transform.Find(prefab).gameObject, at, Quaternion.identity).GetComponent<Character>();
        setup?.Invoke(character);
        character.OnDeath();
        return Souls - before;
    }

    /// <summary>The local player dies, and the host runs frames for the second the mod waits;
    /// returns the tombstone of this death.</summary>
    public static TombStone DieAndWait()
    {
        LocalPlayer.OnDeath();
        MonoBehaviour.StepCoroutines(1f);
        return GraveTombstone();
    }

    /// <summary>The tombstone tagged with the player's latest grave id, or null.</summary>
    public static TombStone GraveTombstone()
    {
        var graveId = long.Parse(LocalPlayer.m_customData[SkillSouls.PlayerGraveIDKey]);
        return Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None)
            .FirstOrDefault(t => t.GetComponent<ZNetView>().GetZDO().GetLong("SkillSouls_TombId".GetStableHashCode()) == graveId);
    }

    public static int TombSouls(TombStone tombstone) => tombstone.GetComponent<ZNetView>().GetZDO().GetInt("SkillSouls_XP".GetStableHashCode());

    public static GameObject Row(int index) => Dialog.m_listRoot.GetChild(index).gameObject;

    public static Button Control(int row, string name) => Row(row).transform.Find("Mod_ControlsGroup/" + name).GetComponent<Button>();

    public static string CostText(int row) => Row(row).transform.Find("Mod_ControlsGroup/Mod_CostText").GetComponent<TMP_Text>().text;

    public static string BalanceText => Dialog.transform.Find("SkillsFrame/Mod_SkillsFrameExpLabel").GetComponent<TMP_Text>().text;

    /// <summary>A pointer click, which a button takes only while interactable.</summary>
    public static void Click(Button button) => button.OnPointerClick(new PointerEventData());

    public static void ClickApply() => Click(Dialog.transform.Find("SkillsFrame/Mod_ApplyButton").GetComponent<Button>());

    private static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>Adds the component to an inactive object, fills it, then activates it, which runs
    /// its Awake as the engine does for a loaded scene.</summary>
    private static void StartInactive<T>(string name, System.Action<T> fill) where T : Component
    {
        var go = Inactive(new GameObject(name));
        fill(go.AddComponent<T>());
        go.SetActive(true);
    }

    private static GameObject Creature(string name, float health, params GameObject[] defaultItems)
    {
        var go = new GameObject(name, typeof(Humanoid));
        go.GetComponent<Humanoid>().m_health = health;
        go.GetComponent<Humanoid>().m_defaultItems = defaultItems;
        go.transform.SetParent(Prefabs.transform, false);
        return go;
    }

    private static GameObject Weapon(float slash = 0f, float blunt = 0f, float pierce = 0f, float fire = 0f)
    {
        var go = new GameObject("weapon", typeof(ItemDrop));
        go.GetComponent<ItemDrop>().m_itemData.m_shared.m_damages = new ItemDrop.DamageTypes { m_slash = slash, m_blunt = blunt, m_pierce = pierce, m_fire = fire };
        go.transform.SetParent(Prefabs.transform, false);
        return go;
    }

    /// <summary>The dialog as the game lays it out: a frame with a close button, a scrolling list
    /// and a row prefab with background, name, level texts and two level bars.</summary>
    private static SkillsDialog BuildSkillsDialog()
    {
        var dialog = Inactive(new GameObject("SkillsDialog", typeof(RectTransform), typeof(SkillsDialog))).GetComponent<SkillsDialog>();
        var frame = Child(dialog.gameObject, "SkillsFrame", typeof(RectTransform));
        ((RectTransform)frame.transform).sizeDelta = new Vector2(600f, 700f);
        var close = Child(frame, "Closebutton", typeof(RectTransform), typeof(Image), typeof(Button));
        Child(close, "Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>().text = "Close";
        close.GetComponent<Button>().onClick.AddListener(dialog.OnClose);

        var view = Child(frame, "SkillList", typeof(RectTransform), typeof(ScrollRect));
        ((RectTransform)view.transform).sizeDelta = new Vector2(500f, 400f);
        dialog.skillListScrollRect = view.GetComponent<ScrollRect>();
        dialog.m_listRoot = (RectTransform)Child(view, "ListRoot", typeof(RectTransform)).transform;
        dialog.scrollbar = Child(frame, "Scrollbar", typeof(Scrollbar)).GetComponent<Scrollbar>();
        dialog.m_baseListSize = 400f;

        var row = new GameObject("SkillElement", typeof(RectTransform));
        row.transform.SetParent(Prefabs.transform, false);
        ((RectTransform)row.transform).sizeDelta = new Vector2(500f, 40f);
        Child(row, "bkg", typeof(RectTransform), typeof(Image));
        foreach (var text in new[] { "name", "leveltext", "currentlevel" }) Child(row, text, typeof(RectTransform), typeof(TextMeshProUGUI));
        foreach (var bar in new[] { "levelbar", "levelbar_total" }) Child(row, bar, typeof(RectTransform), typeof(GuiBar));
        dialog.m_elementPrefab = row;
        return dialog;
    }

    private static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
