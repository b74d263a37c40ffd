// Stand-in for the AI text model (OpenAI's completions form) and the AI image pipeline, which
// cannot be reached here: HTTP on 127.0.0.1. POST /v1/completions answers with a reply made from
// the prompt; POST /pipeline answers each requested image with a blank PNG of the requested size.
// Run: dotnet run --project stubs/AiServer -- [PORT] [MINUTES]; it stops by itself after MINUTES (60).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public static class AiServer
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5005;
        using var server = Start(port);
        Console.WriteLine("AI stand-in server on http://127.0.0.1:" + port + "/");
        Thread.Sleep(TimeSpan.FromMinutes(args.Length > 1 ? double.Parse(args[1]) : 60));
    }

    /// <summary>Starts serving on 127.0.0.1:port; dispose the result to stop.</summary>
    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        });
        return listener;
    }

    static void Serve(HttpListenerContext ctx)
    {
        string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
        JObject answer;
        try
        {
            var request = JObject.Parse(body);
            answer = ctx.Request.Url.AbsolutePath switch
            {
                "/v1/completions" => Complete(request),
                "/pipeline" => Pipeline(request),
                _ => null
            };
        }
        catch (Exception) { answer = null; ctx.Response.StatusCode = 400; }
        if (answer == null && ctx.Response.StatusCode == 200) ctx.Response.StatusCode = 404;
        var bytes = Encoding.UTF8.GetBytes((answer ?? new JObject { ["error"] = "bad request" }).ToString());
        ctx.Response.ContentType = "application/json";
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }

    /// <summary>
    /// Unlike OpenAI's completions endpoint, which generates text, needs an API key and also
    /// returns id, object, created and usage fields, this echoes up to max_tokens space-separated
    /// prompt words after "You asked:" and returns only model and choices.
    /// </summary>
    static JObject Complete(JObject request)
    {
        var prompt = ((string)request["prompt"] ?? "").Trim();
        var words = prompt.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take((int?)request["max_tokens"] ?? 16);
        var text = "You asked: " + string.Join(" ", words);
        return new JObject { ["model"] = request["model"], ["choices"] = new JArray(new JObject { ["text"] = text, ["index"] = 0 }) };
    }

    static JObject Pipeline(JObject request)
    {
        Console.WriteLine("pipeline: '" + request["prompt"] + "', " + request["images"].Count() + " images");
        return new JObject
        {
            ["images"] = new JArray(request["images"].Select(i => new JObject
            {
                ["spriteName"] = i["spriteName"],
                ["png"] = Convert.ToBase64String(BlankPng((int)i["width"], (int)i["height"]))
            }))
        };
    }

    /// <summary>A blank (transparent) RGBA PNG of the given size.</summary>
    static byte[] BlankPng(int width, int height)
    {
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var header = new MemoryStream();
        header.Write(BigEndian(width)); header.Write(BigEndian(height)); header.Write(new byte[] { 8, 6, 0, 0, 0 });
        Chunk(png, "IHDR", header.ToArray());
        var pixels = new MemoryStream();
        using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            for (int y = 0; y < height; y++) z.Write(new byte[1 + width * 4]);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

    static void Chunk(Stream s, string type, byte[] data)
    {
        var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (var b in typed)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
        }
        s.Write(BigEndian(data.Length)); s.Write(typed); s.Write(BigEndian((int)~crc));
    }
}
