// The start: lays out the scene that the Unity editor would hold, starts the network and plays the
// engine's part, one typed act of the player at a time (see README.md).
using System;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Each input line runs one command, then five frames and one status line; any failure prints
    /// the usage line instead and runs no frame. The end of input, such as a test's StringReader
    /// running out, ends the loop.
    /// </summary>
    public static void Main(string[] args)
    {
        // Start must come first, because the lookups below find objects by name.
        Start(args.Contains("client"));
        var hero = GameObject.Find("P2").GetComponent<P2>();
        var builder = GameObject.Find("Room Builder").GetComponent<RoomBuilderController>();
        var energy = GameObject.Find("Champion UI").GetComponent<HeroUI>().energyText;
        for (string line; (line = Console.ReadLine()) != null;)
        {
            var words = line.Split(' ');
            // Holds a KeyCode or an int mouse button, the same objects Input's getters look up, or
            // stays null.
            object pressed = null;
            try
            {
                switch (words[0])
                {
                    case "mouse": Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0); break;
                    case "key": pressed = Enum.Parse<KeyCode>(words[1]); break;
                    case "click": pressed = int.Parse(words[1]); break;
                    // A missing or inactive card gives null from Find, and the throw turns that
                    // into the usage line.
                    case "card": builder.ShowUI(GameObject.Find("Card " + words[1]) ?? throw new ArgumentException()); break;
                    case "create": builder.CreateRoom(); break;
                    case "turn": hero.EndTurn(!hero.IsPlayerTurn()); break;
                    default: throw new ArgumentException();
                }
            }
            catch (Exception)
            {
                // Any exception lands here: an unknown word, a bad number or a missing argument,
                // so "mouse 3" prints usage.
                Console.WriteLine("mouse X Y | key W|A|S|D|R | click 0|1 | card N | create | turn");
                continue;
            }

            // The press lasts one frame and the release shows in the next, because Frame clears
            // the down and up sets at its end: GetKeyDown is true only in the first frame and
            // GetMouseButtonUp only in the second.
            if (pressed != null)
                Input.Press(pressed);
            GameObject.Frame();
            if (pressed != null)
                Input.Release(pressed);
            // The first of these frames carries the release; each command runs five frames, 0.625
            // seconds at 0.125 per frame.
            for (var frame = 0; frame < 4; frame++)
                GameObject.Frame();

            // Rooms are the objects with a Rigidbody2D, in creation order; the casts drop z, so
            // positions print as (x, y).
            Console.WriteLine($"hero {(Vector2)hero.transform.position} | energy {energy.text} | hero's turn " +
                $"{hero.IsPlayerTurn()} | builder open {builder.background.activeSelf}" + string.Concat(Object
                    .FindObjectsOfType<Rigidbody2D>().Select(room => $" | room {(Vector2)room.transform.position} turn {room.rotation}")));
        }
    }

    /// <summary>
    /// Every object must exist before the network starts, because starting calls OnNetworkSpawn on
    /// the network behaviours that exist at that moment. The first room is then requested, and one
    /// frame runs each behaviour's Start.
    /// </summary>
    public static void Start(bool client)
    {
        var master = new GameObject("MasterGameManager").AddComponent<MasterGameManager>();
        master.gameObject.AddComponent<NetworkObject>();
        master.DM = new GameObject("DM");
        master.DM.AddComponent<NetworkObject>();
        master.P2 = Part("P2", null, default, 0.3f, null, 1);
        master.P2.AddComponent<NetworkObject>();
        master.P2.AddComponent<Animator>();
        // Mask 1 << 1 selects layer 1, the layer of the hero, the rooms and the entrances; walls
        // are on layer 0.
        master.P2.AddComponent<P2>().excludeMask = new LayerMask { value = 1 << 1 };
        // Prefab keeps NewRoom as the layout, so each Instantiate builds a fresh room.
        master.roomPrefabs = new[] { Prefab(NewRoom) };
        // The index in this array is the effect type that card slots name: 0 for Trap, 1 for
        // Treasure.
        master.effectsUIPrefabs = new[] { Effect("Trap", 0), Effect("Treasure", 1) };

        var championUI = new GameObject("Champion UI");
        championUI.AddComponent<HeroUI>().energyText = championUI.AddComponent<TMP_Text>();
        new GameObject("Deck Controller").AddComponent<CardDeckController>();
        var builder = new GameObject("Room Builder").AddComponent<RoomBuilderController>();
        builder.background = Child("Background", builder.transform, default, false);
        builder.button = Child("Button", builder.transform, default, false);
        MakeCard("Card 1", true, true, true, true);
        // Card 2 opens exits 1 and 3 and puts a Trap in slot 4; Card 1 opens all four exits and
        // has no effects.
        MakeCard("Card 2", false, true, false, true).effects[4] = 0;

        if (client)
            NetworkManager.Singleton.StartClient();
        else
            NetworkManager.Singleton.StartHost();
        // Requests the starting room at the origin with all four exits open and every effect slot
        // empty.
        master.BuildRoomServerRpc(0, new[] { true, true, true, true }, Enumerable.Repeat(-1, 9).ToArray(),
            default, 0, ulong.MaxValue);
        GameObject.Frame();
    }

    /// <summary>
    /// Lays out one room: a 1.4-wide body tagged room, entrance pieces at the middles of the sides,
    /// wall pieces at the corners, one door per side and an Effects holder. Entrances and doors
    /// start inactive; walls start active.
    /// </summary>
    static GameObject NewRoom()
    {
        var room = Part("Room", null, default, 1.4f, "room", 1);
        room.AddComponent<Rigidbody2D>();
        room.AddComponent<SpriteRenderer>();
        var script = room.AddComponent<Room>();
        GameObject Side(string tag, Vector2 position, float size, int layer, bool active)
        {
            var side = Part(tag, room.transform, position, size, tag, layer, active);
            side.AddComponent<EntranceMaker>();
            return side;
        }

        // north, east, south, west; each corner lies between a side and the next
        var sides = new[] { new Vector2(0, 0.75f), new Vector2(0.75f, 0), new Vector2(0, -0.75f), new Vector2(-0.75f, 0) };
        script.Entrance = sides.Select(side => Side("entrance", side, 0.4f, 1, false)).ToArray();
        // Wall i sits at side i plus the next side: i = 1 gives (0.75, -0.75), and i = 3 wraps to
        // north, giving (-0.75, 0.75).
        script.Walls = sides.Select((side, i) => Side("wall", side + sides[(i + 1) % 4], 0.6f, 0, true)).ToArray();
        script.Doors = sides.Select(side => Child("Door", room.transform, side, false)).ToArray();
        Child("Effects", room.transform, default, true);
        return room;
    }

    /// <summary>
    /// Returns the card's CardEffects so that the caller can fill a slot.
    /// </summary>
    static CardEffects MakeCard(string name, params bool[] exits)
    {
        var card = new GameObject(name).AddComponent<Card>();
        card.exits = exits;
        return Child("Effects", card.transform, default, true).AddComponent<CardEffects>();
    }

    static GameObject Effect(string name, int type)
    {
        var effect = Child(name + " UI", null, default, false).AddComponent<EffectUI>();
        effect.effectType = type;
        effect.effectPrefab = Prefab(() => new GameObject(name));
        return effect.gameObject;
    }

    static GameObject Prefab(Func<GameObject> layout)
    {
        var prefab = layout();
        // The layout is stored because Instantiate reruns it; the original is then made inactive
        // so that Find, Update and the overlap checks skip it.
        prefab.layout = layout;
        prefab.SetActive(false);
        return prefab;
    }

    static GameObject Part(string name, Transform parent, Vector2 position, float size, string tag, int layer,
        bool active = true)
    {
        var part = Child(name, parent, position, active);
        // size is the side of a square box: 0.3 for the hero, 0.4 for an entrance, 0.6 for a wall,
        // 1.4 for a room.
        part.AddComponent<Collider2D>().size = size;
        part.tag = tag;
        part.layer = layer;
        return part;
    }

    static GameObject Child(string name, Transform parent, Vector2 position, bool active)
    {
        var child = new GameObject(name);
        child.transform.parent = parent;
        // The parent is set first, so localPosition is the offset from the parent.
        child.transform.localPosition = position;
        child.SetActive(active);
        return child;
    }
}
