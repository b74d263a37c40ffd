/*
 * Checks the image pipeline and object pools. The Creator's prompt "Icy" with the forest toggle
 * loads the Forest scene, whose first pool asks a local AI server on port 5005 for two textures in
 * set sizes. A standalone ObjectPool reuses inactive objects before making new ones and drops
 * deleted ones. The Tavern's AI talker shows the server's reply.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class PipelineTests
{
    [Fact]
    public void AiPoolsGetTexturesAskedWithTheCreatorsPromptInTheRequestedSizes()
    {
        // Console output goes to a StringWriter and is restored in finally, even when an assertion
        // fails. The logged text is checked only after the real console is back.
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            using var server = AiServer.Start(5005);
            Game.Load("Creator");
            Game.Type("type promptField Icy", "click forestToggle", "click LoadWorld");
            Assert.Equal("Forest", Game.Scene);
            Assert.Equal("Icy", PipelineRequester.getInstance.getPromptText);
            var pool = PipelineRequester.getInstance.pools[0];
            Assert.True(Game.Until(() => pool.textures.Length == 2));
            // The two textures are tree at 64x96 and pine at 48x80. Objects named tree carry
            // either sprite, and the tree texture is the 96-high one.
            Assert.Equal(new[] { "tree 64x96", "pine 48x80" }, pool.textures.Select(t => $"{t.spriteName} {t.texture.width}x{t.texture.height}"));
            Assert.All(pool.getObjectsOfName("tree"), r => Assert.Contains(r.sprite.name, new[] { "tree", "pine" }));
            Assert.Equal(96, pool.getTextureOfName("tree").height);
        }
        finally { Console.SetOut(console); }
        // The request is logged as prompt plus object name, "Icy tree", with its image count of 2.
        Assert.Contains("pipeline: 'Icy tree', 2 images", log.ToString());
    }

    [Fact]
    public void PoolTakesAnInactiveObjectOfTheTypeBeforeMakingOneAndDeletesFromItself()
    {
        Game.Load("Forest");
        var rock = PipelineRequester.getInstance.pools[1].getObjects.First(o => o.obj.name == "rock");
        var pool = new ObjectPool();
        // The pool is seeded with two copies of the scene's rock, with AI images off.
        pool.init(new ObjPoolData { name = "rocks", objectsToPool = new[] { rock }, useAI = false, amountPool = 2 });
        Assert.All(pool.getObjectsOfName("rock"), r => Assert.Equal("rock", r.sprite.name));

        // The first take activates a pooled rock and the second uses the other, so the count stays
        // 2. The third finds none inactive and makes a new rock, bringing the count to 3.
        var first = pool.getObjectOfType("rock");
        Assert.True(first.obj.activeSelf);
        pool.getObjectOfType("rock");
        Assert.Equal(2, pool.getObjectsOfName("rock").Count);
        pool.getObjectOfType("rock");
        Assert.Equal(3, pool.getObjectsOfName("rock").Count);

        // The deleted rock leaves the pool's list. It compares equal to null only after a frame,
        // since Unity destroys objects at the end of the frame.
        pool.DeleteObject(first.obj);
        Game.Frames(1);
        Assert.Equal(2, pool.getObjectsOfName("rock").Count);
        Assert.True(first.obj == null);
    }

    [Fact]
    public void AiTalkerShowsTheServersReply()
    {
        using var server = AiServer.Start(5005);
        // The base URL is set before the Tavern loads, so the talker sends to the local server,
        // whose reply echoes the question.
        Environment.SetEnvironmentVariable("OPENAI_BASE_URL", "http://127.0.0.1:5005/v1");
        Game.Load("Tavern");
        Game.Type("type aiInput What is here?", "key Return");
        Assert.True(Game.Until(() => Game.Get<TMP_Text>("output").text == "You asked: What is here?"));
    }
}
