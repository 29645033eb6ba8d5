// Stand-in for the game's server: a plain in-memory server that lets every client flow run.
// Each player's state is kept in memory by token (an unknown token gets a fresh player); answers are
// computed from that state. Protocol as src/Script/Mgr/HttpHandler.cs speaks it: POST, JSON body of string
// fields, each endpoint field AES-encrypted (doublePointSecret plain), answer = AES text of {"code":..,"data":..}.
// Settings (ASP.NET configuration: command line or environment): urls, advertising, AESKey.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var cfg = builder.Configuration;
string urls = cfg["urls"] ?? "http://127.0.0.1:5080";
builder.WebHost.UseUrls(urls);
int advertising = int.TryParse(cfg["advertising"], out var adv) ? adv : 1;
byte[] key = Encoding.UTF8.GetBytes((cfg["AESKey"] ?? "YOUR_AES_KEY").PadLeft(16, '0'));

// ---- data ----
var questions = new Dictionary<int, JsonElement>();
var qPath = Path.Combine(AppContext.BaseDirectory, "MusicTables.json");
foreach (var q in JsonDocument.Parse(File.ReadAllText(qPath)).RootElement.EnumerateArray())
    questions[q.GetProperty("question_id").GetInt32()] = q;

long[] pointArray = { 0, 100000, 300000, 600000, 900000 };
float[] timesArray = { 1f, 0.8f, 0.5f, 0.25f, 0.1f };
const double newGiftMoney = 0.3;
int[] signPoints = { 1000, 1500, 2000, 2500, 3000, 4000, 6000 };
var withdrawTiers = new (string code, string money, string desc)[]
{
    ("w0.3", "0.3", "新人专享，累计答对5道题即可提现，每人限1次"),
    ("w5", "5", "余额满5元即可提现，每人限1次"),
    ("w10", "10", "余额满10元即可提现，每人限1次"),
    ("w20", "20", "余额满20元即可提现，每人限1次"),
    ("w50", "50", "余额满50元即可提现，每人限1次"),
    ("w100", "100", "余额满100元即可提现，每人限1次"),
};
int TierCoins(string money) => (int)Math.Round(decimal.Parse(money, System.Globalization.CultureInfo.InvariantCulture) * 10000);
var turntable = new (int type, int value, string title)[]
{
    (1, 300, "金币"), (2, 0, "提现机会"), (1, 800, "金币"), (1, 0, "现金礼包"),
    (2, 5, "提现机会"), (1, 1500, "金币"), (2, 1, "提现机会"), (1, 3000, "金币"),
};
var fixedTasks = new (int total, int reward)[] { (10, 5000), (20, 3000), (30, 3000) };
const int carveTotal = 1000, carveShown = 1000000, carveShare = 10000; // a share of the million: 1/100
const int packetInterval = 5; // seconds between two opens of a red packet

// Players live only in this dictionary, so all of them, with their points and records, are gone
// when the process stops.
var players = new Dictionary<string, Player>();
var reports = new List<Dictionary<string, string>>();
var gate = new object();
int nextId = 10000;
var rnd = Random.Shared;
var jsonOpts = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

// ---- helpers ----
string Enc(string s)
{
    if (string.IsNullOrEmpty(s)) return "";
    using var aes = Aes.Create();
    aes.Key = key;
    return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(s), key, PaddingMode.PKCS7));
}
string Dec(string s)
{
    if (string.IsNullOrEmpty(s)) return "";
    try
    {
        using var aes = Aes.Create();
        aes.Key = key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(s), key, PaddingMode.PKCS7));
    }
    catch (Exception) { return null; }
}
DateOnly Today() => DateOnly.FromDateTime(DateTime.Now);
int Scale(int balance, int reward)
{
    int i = -1;
    for (int k = 0; k < pointArray.Length; k++) if (balance >= pointArray[k]) i = k;
    return i < 0 ? reward : (int)MathF.Ceiling(reward * timesArray[i]);
}
void Add(Player p, int coins)
{
    if (p.TodayDate != Today()) { p.TodayDate = Today(); p.TodayPoint = 0; }
    p.Point += coins;
    p.TodayPoint += coins;
}
string NewSecret(Player p, int reward)
{
    var s = Guid.NewGuid().ToString("N");
    p.Secrets[s] = reward;
    return s;
}
Player NewPlayer(string token, HttpRequest r)
{
    var p = new Player { Id = ++nextId, Token = token ?? Guid.NewGuid().ToString("N"), Point = 1000 };
    p.InviteCode = "I" + p.Id;
    p.HeadImgUrl = $"{BaseUrl(r)}/answer/head_{p.Id}.png";
    players[p.Token] = p;
    return p;
}
string BaseUrl(HttpRequest r) => $"{r.Scheme}://{r.Host}";
object PlayerView(Player p) => new
{
    id = p.Id, token = p.Token, point = p.Point, level = p.Level, correctAnswer = p.Correct,
    continuousCorrectAnswer = p.Continuous, nickName = p.NickName, headImgUrl = p.HeadImgUrl,
    inviteCode = p.InviteCode, todayPoint = (p.TodayDate == Today() ? p.TodayPoint : 0).ToString(),
    bindWechat = p.BindWechat, bindMobile = false, isValid = true,
};
object Earned(Player p, int coins) { Add(p, coins); return new { receivePoint = coins, point = p.Point }; }
object EarnedWithSecret(Player p, int coins)
{
    Add(p, coins);
    return new { receivePoint = coins, point = p.Point, doublePointSecret = NewSecret(p, coins) };
}
int ContinuityDays(Player p)
{
    var today = Today();
    if (p.LastSign == today) return p.Streak;
    return p.LastSign == today.AddDays(-1) && p.Streak < signPoints.Length ? p.Streak : 0;
}
int PacketStatus(Packet k) => k.Left <= 0 ? -1 : k.OpenAt > DateTimeOffset.UtcNow ? 2 : 1;
// fixed tasks by table; tasks the client appends by its size rule
int TaskReward(int total)
{
    int reward = fixedTasks.Where(t => t.total == total).Select(t => t.reward).FirstOrDefault();
    return reward > 0 ? reward : total < 100 ? 5000 : total < 200 ? 3000 : total < 500 ? 1500 : 500;
}
int IntField(Dictionary<string, string> f, string name) =>
    int.TryParse(f.GetValueOrDefault(name), out var v) ? v : throw new Refusal($"bad {name}");

async Task<Dictionary<string, string>> ReadBody(HttpRequest r)
{
    var d = new Dictionary<string, string>();
    try
    {
        using var doc = await JsonDocument.ParseAsync(r.Body);
        foreach (var e in doc.RootElement.EnumerateObject())
            d[e.Name] = e.Value.ValueKind == JsonValueKind.String ? e.Value.GetString() : e.Value.GetRawText();
    }
    catch (JsonException) { }
    return d;
}
string Json(object o) => JsonSerializer.Serialize(o, jsonOpts);
Task Answer(HttpContext c, string json)
{
    c.Response.ContentType = "text/plain; charset=utf-8";
    return c.Response.WriteAsync(Enc(json));
}

var app = builder.Build();
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"stand-in server listening on {urls}"));

// One game endpoint: decrypts its fields, prints the request line, finds the player, answers data or a refusal.
void Api(string path, string[] fields, Func<Player, Dictionary<string, string>, HttpRequest, object> handler)
{
    app.MapPost(path, async (HttpContext c) =>
    {
        var body = await ReadBody(c.Request);
        var f = new Dictionary<string, string>();
        foreach (var name in fields)
            f[name] = name == "doublePointSecret" ? body.GetValueOrDefault(name, "") : Dec(body.GetValueOrDefault(name, ""));
        Console.WriteLine($"POST {path}" + string.Concat(fields.Select(n => $" {n}={f[n]}")));
        string reply;
        lock (gate)
        {
            var token = body.GetValueOrDefault("token");
            var p = string.IsNullOrEmpty(token) ? null : players.GetValueOrDefault(token);
            try
            {
                if (f.Values.Any(v => v == null)) throw new Refusal("undecryptable field");
                // An unknown token becomes the new player's token, so later calls with it reach
                // that same player; a missing or empty token gives a fresh player on every call.
                reply = Json(new { code = 200, data = handler(p ?? NewPlayer(token, c.Request), f, c.Request) });
            }
            catch (Refusal e) { reply = Json(new { code = 400, msg = e.Message }); }
        }
        await Answer(c, reply);
    });
}

// ---- endpoints ----
Api("/common/initialize/info", [], (p, f, r) => new
{
    advertising, appid = "wx-standin-app", newGiftMoney,
    pointReduceParams = new { pointArray, timesArray },
    withdrawParams = withdrawTiers.Select(t => new
    {
        uniqueCode = t.code, money = t.money, access = p.Point >= TierCoins(t.money) ? 1 : 0, desc = t.desc,
    }),
});

app.MapPost("/login/doRegisterTourist", async (HttpContext c) =>
{
    // Registration: the player of a known token, else a new player with a new token.
    var body = await ReadBody(c.Request);
    string[] fields = ["deviceId", "model", "realChannel"];
    Console.WriteLine("POST /login/doRegisterTourist" + string.Concat(fields.Select(n => $" {n}={Dec(body.GetValueOrDefault(n, ""))}")));
    string reply;
    lock (gate)
    {
        var token = body.GetValueOrDefault("token");
        var p = !string.IsNullOrEmpty(token) && players.TryGetValue(token, out var known) ? known : NewPlayer(null, c.Request);
        reply = Json(new { code = 200, data = PlayerView(p) });
    }
    await Answer(c, reply);
});

Api("/login/doBindWechat", ["code", "model", "realChannel"], (p, f, r) =>
{
    // Any non-empty code is taken as a WeChat login without exchanging it with WeChat. The
    // nickname and head image are built from the player's id, so player 10001 becomes 微信用户10001.
    if (string.IsNullOrEmpty(f["code"])) throw new Refusal("missing code");
    p.BindWechat = true;
    p.NickName = "微信用户" + p.Id;
    p.HeadImgUrl = $"{BaseUrl(r)}/answer/wx_{p.Id}.png";
    return PlayerView(p);
});

Api("/point/getEarnPointInfo", [], (p, f, r) => new
{
    continuityDays = ContinuityDays(p),
    signed = p.LastSign == Today() ? 1 : 0,
    doubleSigned = p.DoubleSignDate == Today() ? 1 : 0,
    doubleSignedSecret = p.LastSign == Today() ? p.SignSecret : "",
    signTaskList = signPoints.Select((pt, i) => new { day = i + 1, point = pt }),
});

Api("/point/doSign", [], (p, f, r) =>
{
    if (p.LastSign == Today()) throw new Refusal("already signed today");
    int day = ContinuityDays(p) + 1;
    p.SignReward = Scale(p.Point, signPoints[day - 1]);
    p.Streak = day;
    p.LastSign = Today();
    p.SignSecret = Guid.NewGuid().ToString("N");
    Add(p, p.SignReward);
    return new { point = p.Point, receivePoint = p.SignReward, continuityDays = day };
});

Api("/point/receiveDoubleSignPoint", [], (p, f, r) =>
{
    if (p.LastSign != Today()) throw new Refusal("not signed today");
    if (p.DoubleSignDate == Today()) throw new Refusal("double sign points already received today");
    p.DoubleSignDate = Today();
    return Earned(p, p.SignReward);
});

Api("/question/submitQuestion", ["questionId", "answer"], (p, f, r) =>
{
    if (!int.TryParse(f["questionId"], out var id) || !questions.TryGetValue(id, out var q))
        throw new Refusal("unknown question");
    bool right = f["answer"] == q.GetProperty("answer").GetString();
    int reward = 0;
    string secret = "";
    p.Level++;
    if (right)
    {
        p.Correct++;
        p.Continuous++;
        // base 1000-3000, scaled by balance, plus the client's streak bonus (AnswerResultPage.ContinuousCorrectRatio)
        float bonus = p.Continuous >= 20 ? 0.25f : p.Continuous >= 15 ? 0.2f : p.Continuous >= 10 ? 0.15f : p.Continuous >= 5 ? 0.1f : 0f;
        reward = (int)MathF.Ceiling(Scale(p.Point, rnd.Next(10, 31) * 100) * (1 + bonus));
        Add(p, reward);
        secret = NewSecret(p, reward);
    }
    else p.Continuous = 0;
    return new
    {
        right, rewardPoint = reward, point = p.Point, doublePointSecret = secret, isDouble = right,
        correctAnswer = p.Correct, continuousCorrectAnswer = p.Continuous, level = p.Level,
    };
});

Api("/point/receiveDoublePoint", ["doublePointSecret"], (p, f, r) =>
{
    if (!p.Secrets.Remove(f["doublePointSecret"], out var reward)) throw new Refusal("unknown or used secret");
    return Earned(p, reward);
});

Api("/point/receiveRedPacketPoint", [], (p, f, r) =>
{
    if (p.NoviceTaken) throw new Refusal("novice red packet already received");
    p.NoviceTaken = true;
    Add(p, (int)Math.Round(newGiftMoney * 10000));
    return new { receiveMoney = (float)newGiftMoney, point = p.Point };
});

Api("/removeRedPacket/redPacketList", [], (p, f, r) => p.Packets.Select((k, i) => PacketStatus(k) == 2
    ? (object)new { number = i + 1, status = 2, maxReceiveNum = k.Left, intervalCountdown = packetInterval, countdown = k.OpenAt.ToUnixTimeMilliseconds() }
    : new { number = i + 1, status = PacketStatus(k), maxReceiveNum = k.Left, intervalCountdown = packetInterval }));

Api("/removeRedPacket/removeRedPacket", ["number"], (p, f, r) =>
{
    int n = IntField(f, "number");
    if (n < 1 || n > p.Packets.Length) throw new Refusal("unknown red packet");
    var k = p.Packets[n - 1];
    int status = PacketStatus(k);
    if (status != 1) throw new Refusal(status == 2 ? "red packet counting down" : "red packet used up");
    k.Left--;
    if (k.Left > 0) k.OpenAt = DateTimeOffset.UtcNow.AddSeconds(packetInterval);
    return Earned(p, Scale(p.Point, rnd.Next(5, 16) * 100));
});

Api("/task/getTaskList", [], (p, f, r) =>
{
    var list = new List<object>();
    if (!p.CarveUpTaken) list.Add(new { totalNum = carveTotal, completeNum = p.Correct, rewardPoint = carveShown });
    // the first open targets of the chain that the client appends (TaskPage.AddTask): +10 under 100, +20 under 300, +120 after
    int open = 0;
    for (int total = 10; open < fixedTasks.Length; total += total < 100 ? 10 : total < 300 ? 20 : 120)
    {
        if (p.TasksTaken.Contains(total)) continue;
        list.Add(new { totalNum = total, completeNum = p.Correct, rewardPoint = TaskReward(total) });
        open++;
    }
    return list;
});

Api("/task/receiveQuestionTaskPoint", ["totalNum"], (p, f, r) =>
{
    int total = IntField(f, "totalNum");
    if (total <= 0) throw new Refusal("bad totalNum");
    if (p.Correct < total) throw new Refusal("task not complete");
    if (!p.TasksTaken.Add(total)) throw new Refusal("task reward already received");
    return EarnedWithSecret(p, Scale(p.Point, TaskReward(total)));
});

Api("/point/receiveCarveUpPoint", [], (p, f, r) =>
{
    if (p.Correct < carveTotal) throw new Refusal("not enough right answers");
    if (p.CarveUpTaken) throw new Refusal("carve-up already received");
    p.CarveUpTaken = true;
    return EarnedWithSecret(p, Scale(p.Point, carveShare));
});

Api("/center/queryWithdrawRecord", [], (p, f, r) => new { uniqueCodeList = p.Withdrawn.ToList() });

Api("/center/applyWithdraw", ["uniqueCode"], (p, f, r) =>
{
    // A withdrawal only takes the tier's coins off the balance and lists the tier as used; no
    // money is paid out. The cost is money × 10000, so w5 costs 50000 and w0.3 costs 3000.
    var tier = withdrawTiers.FirstOrDefault(t => t.code == f["uniqueCode"]);
    if (tier.code == null) throw new Refusal("unknown withdrawal tier");
    if (p.Withdrawn.Contains(tier.code)) throw new Refusal("tier already withdrawn");
    int coins = TierCoins(tier.money);
    if (p.Point < coins) throw new Refusal("balance too low");
    p.Point -= coins;
    p.Withdrawn.Add(tier.code);
    return new { point = p.Point };
});

Api("/turntable/info", [], (p, f, r) => turntable.Select(t => new { rewardType = t.type, rewardValue = t.value, title = t.title }));

Api("/turntable/draw", [], (p, f, r) =>
{
    int i = rnd.Next(turntable.Length);
    var t = turntable[i];
    if (t.type == 1)
    {
        int coins = t.value > 0 ? t.value : rnd.Next(10, 51) * 100;
        Add(p, coins);
        return new { rewardIndex = i, rewardType = 1, pointInfoVo = new { point = p.Point, receivePoint = coins } };
    }
    float[] unknownSums = { 0.5f, 1f, 2f };
    return (object)new { rewardIndex = i, rewardType = 2, withdrawMoney = t.value > 0 ? t.value : unknownSums[rnd.Next(unknownSums.Length)] };
});

app.MapPost("/adRequest/questionReportCpm", async (HttpContext c) =>
{
    var body = await ReadBody(c.Request);
    var rep = body.ToDictionary(kv => kv.Key, kv => kv.Key is "channel" or "version" ? kv.Value : Dec(kv.Value) ?? "?");
    lock (gate) reports.Add(rep);
    Console.WriteLine("POST /adRequest/questionReportCpm" + string.Concat(rep.Where(kv => kv.Key != "token").Select(kv => $" {kv.Key}={kv.Value}")));
    Console.WriteLine($"REPORT requestType={rep.GetValueOrDefault("requestType")} adPosition={rep.GetValueOrDefault("adPosition")} cpm={rep.GetValueOrDefault("cpm")}");
    await Answer(c, Json(new { code = 200 }));
});

// ---- resources: blank MP3s and PNG head images ----
var mp3 = Media.SilentMp3(40);
var png = Media.GreyPng(64, 64, 0xC0);
// Every .mp3 name gets the same silent 40-frame clip, and every .png name gets the same grey 64×64
// image, whatever question or player the name is for.
app.MapGet("/answer/{name}", (string name) =>
{
    Console.WriteLine($"GET /answer/{name}");
    if (name.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase)) return Results.Bytes(mp3, "audio/mpeg");
    if (name.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) return Results.Bytes(png, "image/png");
    return Results.NotFound();
});
app.MapFallback("{*path}", (HttpContext c) =>
{
    Console.WriteLine($"{c.Request.Method} {c.Request.Path} (unknown)");
    return Results.NotFound();
});

app.Run();
return 0;

class Refusal(string msg) : Exception(msg);

class Packet
{
    public int Left = 3; // opens left
    public DateTimeOffset OpenAt;
}

class Player
{
    public int Id, Point, Level, Correct, Continuous, TodayPoint, Streak, SignReward;
    public string Token, NickName = "", HeadImgUrl, InviteCode, SignSecret = "";
    public bool BindWechat, NoviceTaken, CarveUpTaken;
    public DateOnly TodayDate, LastSign, DoubleSignDate;
    public Dictionary<string, int> Secrets = new();
    public HashSet<int> TasksTaken = new();
    public List<string> Withdrawn = new();
    public Packet[] Packets = Enumerable.Range(0, 6).Select(_ => new Packet()).ToArray();
}

static class Media
{
    // MPEG-1 Layer III, 128 kbps, 44100 Hz, mono, no CRC: 417-byte frames; zeroed side info decodes as silence.
    public static byte[] SilentMp3(int frames)
    {
        var data = new byte[frames * 417];
        for (int i = 0; i < frames; i++) { data[i * 417] = 0xFF; data[i * 417 + 1] = 0xFB; data[i * 417 + 2] = 0x90; data[i * 417 + 3] = 0xC4; }
        return data;
    }

    public static byte[] GreyPng(int w, int h, byte grey)
    {
        var raw = new byte[h * (w + 1)];
        for (int y = 0; y < h; y++) Array.Fill(raw, grey, y * (w + 1) + 1, w); // filter byte 0 per row
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var ihdr = new byte[13];
        WriteBE(ihdr, 0, (uint)w); WriteBE(ihdr, 4, (uint)h);
        ihdr[8] = 8; // bit depth 8, colour type 0 (grey), compression/filter/interlace 0
        var png = new MemoryStream();
        png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var buf = new byte[data.Length + 12];
        WriteBE(buf, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
        data.CopyTo(buf, 8);
        WriteBE(buf, data.Length + 8, Crc32(buf.AsSpan(4, data.Length + 4)));
        s.Write(buf);
    }

    static uint Crc32(ReadOnlySpan<byte> bytes)
    {
        uint crc = 0xFFFFFFFF;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return ~crc;
    }

    static void WriteBE(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
}
