/*
 * Runs the example program on scripted input lines, then checks the status lines it printed and
 * the scene it leaves. Play destroys the active objects left by the last run, resets the mouse,
 * sends console output to a StringWriter and input to the given lines, and runs Main as host or
 * client. Click presses and releases the left button over two frames, outside Main's loop.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class GameTests
{
    static StringWriter output;

    static string[] Play(bool client, params string[] lines)
    {
        foreach (var gameObject in Object.FindObjectsOfType<GameObject>())
            Object.Destroy(gameObject);
        Input.mousePosition = default;
        Console.SetOut(output = new StringWriter());
        Console.SetIn(new StringReader(string.Join("\n", lines)));
        Program.Main(client ? ["client"] : []);
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    static void Click()
    {
        Input.Press(0);
        GameObject.Frame();
        Input.Release(0);
        GameObject.Frame();
    }

    [Fact]
    public void MasterPlacesTheHeldRoomOnlyBesideAnEntranceWithNoRoomUnderIt()
    {
        // The held room follows the mouse to (3, 0) and then to (1.5, 0). The clicks over the
        // first room and at (3, 0) place nothing; R turns the room to -90, and the click at (1.5,
        // 0) places it, closes the builder and uses up card 2.
        var lines = Play(false, "card 2", "create", "mouse 0.1 -0.1", "click 0", "mouse 3.1 0", "click 0",
            "mouse 1.6 0.1", "key R", "click 0", "mouse 3 0");
        Assert.EndsWith("builder open True | room (0, 0) turn 0 | room (3, 0) turn 0", lines[4]);
        Assert.EndsWith("builder open True | room (0, 0) turn 0 | room (1.5, 0) turn 0", lines[6]);
        Assert.EndsWith("builder open False | room (0, 0) turn 0 | room (1.5, 0) turn -90", lines[9]);
        Assert.True(GameObject.Find("Card 2") == null);
        // Index 1 is the placed room, since rooms are listed in creation order; its Trap comes
        // from card 2's slot 4.
        Assert.True(Object.FindObjectsOfType<Rigidbody2D>()[1].transform.Find("Effects").Find("Trap") != null);
    }

    [Fact]
    public void NoEntranceOfThePlacedRoomMeetsAWallNorAWallAnEntrance()
    {
        Play(false, "card 2", "create", "mouse 1.6 0.1");
        var first = Object.FindObjectsOfType<Rigidbody2D>()[0].transform;
        var held = Object.FindObjectsOfType<Room>().Single();
        // With the held room at (1.5, 0), its east entrance lies at (2.25, 0) and its north-east
        // wall at (2.25, 0.75); moving the first room's piece onto either spot must make the click
        // fail.
        foreach (var (part, place) in new[] { ("wall", new Vector2(2.25f, 0)), ("entrance", new Vector2(2.25f, 0.75f)) })
        {
            var moved = first.Find(part);
            var before = moved.localPosition;
            moved.position = place;
            Click();
            Assert.True(held != null);
            moved.localPosition = before;
        }

        Click();
        Assert.True(held == null);
    }

    [Fact]
    public void RightClickDropsTheHeldRoomAndKeepsItsCardOrCancelsTheSelection()
    {
        // A right-click while a room is held drops it and keeps card 2; with only a card selected,
        // it closes the builder.
        var lines = Play(false, "card 2", "create", "click 1", "card 1", "click 1");
        Assert.EndsWith("builder open False | room (0, 0) turn 0", lines[2]);
        Assert.Contains("builder open True", lines[3]);
        Assert.Contains("builder open False", lines[4]);
        Assert.True(GameObject.Find("Card 2") != null);
    }

    [Fact]
    public void RoomSentByTheMasterIsBuiltOnTheOtherMachine()
    {
        Play(true);
        var master = GameObject.Find("MasterGameManager").GetComponent<MasterGameManager>();
        var effects = Enumerable.Repeat(-1, 9).ToArray();
        effects[5] = 1;
        bool[] exits = [false, true, false, true];
        // Only the last request, beside the first room, is expected to build. The others, all at
        // (0, 3), use 1 as the first argument, name the absent effect type 2, or pass 1 as the
        // last argument.
        master.BuildRoomServerRpc(1, exits, effects, new Vector2(0, 3), 1, 0);
        master.BuildRoomServerRpc(0, exits, [2], new Vector2(0, 3), 1, 0);
        master.BuildRoomServerRpc(0, exits, effects, new Vector2(0, 3), 1, 1);
        master.BuildRoomServerRpc(0, exits, effects, new Vector2(1.5f, 0), 1, 0);
        GameObject.Frame();

        var room = Object.FindObjectsOfType<Rigidbody2D>().Last();
        Assert.Equal(2, Object.FindObjectsOfType<Rigidbody2D>().Length);
        Assert.Equal(new Vector2(1.5f, 0), (Vector2)room.transform.position);
        Assert.Equal(-90, room.rotation);
        Assert.Equal(exits, room.transform.children.Where(part => part.gameObject.name == "entrance")
            .Select(entrance => entrance.gameObject != null && entrance.gameObject.activeSelf));
        Assert.Equal(new Vector3(0.5f, 0, 0), room.transform.Find("Effects").Find("Treasure").localPosition);
        Assert.True(room.GetComponent<Room>() == null);
    }

    [Fact]
    public void HeroStepsOnItsTurnOnItsOwnersMachineUntilAWallOrThreeSteps()
    {
        // On the host the hero does not move. On the client, D before the turn does nothing; D
        // then W makes one 0.5 step for 5 energy; after A, A a third A changes nothing.
        Assert.StartsWith("hero (0, 0)", Play(false, "turn", "key D")[1]);
        var lines = Play(true, "key D", "turn", "key D", "key W", "key A", "key A", "key A");
        Assert.StartsWith("hero (0, 0) | energy 100 / 100", lines[0]);
        Assert.StartsWith("hero (0.5, 0) | energy 95 / 100", lines[3]);
        Assert.StartsWith("hero (-0.5, 0) | energy 85 / 100", lines[5]);
        Assert.Equal(lines[5], lines[6]);
        Assert.Equal(3, GameObject.Find("P2").GetComponent<Animator>().integers["direction"]);
    }

    [Fact]
    public void ReduceEnergyLowersEnergyAndItsCeilingAndLosesUnderOne()
    {
        Play(true);
        var hero = GameObject.Find("P2").GetComponent<P2>();
        var energy = GameObject.Find("Champion UI").GetComponent<HeroUI>().energyText;
        // The first argument comes off energy and the second off the maximum, and energy is capped
        // at the maximum: 70 / 90 then 60 / 60. One point left does not lose; zero does.
        hero.ReduceEnergy(30, 10);
        Assert.Equal("70 / 90", energy.text);
        hero.ReduceEnergy(0, 30);
        Assert.Equal("60 / 60", energy.text);
        hero.ReduceEnergy(59, 0);
        Assert.DoesNotContain("You Lose !!!", output.ToString());
        hero.ReduceEnergy(1, 0);
        Assert.Contains("You Lose !!!", output.ToString());
    }

    [Fact]
    public void HeroWinsOnceItHasLeftEveryRoomAndEntrance()
    {
        // "WIN" is printed once, just before the third step's status line.
        var lines = Play(true, "turn", "key D", "key D", "key D");
        Assert.Equal("WIN", lines[3]);
        Assert.Single(lines, "WIN");
    }
}
