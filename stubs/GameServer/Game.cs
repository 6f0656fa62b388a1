// Stand-in for the game's HTTP server: the in-memory players and the api/method/* calls on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    // The fields below are filled by Json.NET from data/profile.json, which the compiler cannot see.
#pragma warning disable 0649

    /// <summary>An owned card.</summary>
    class Card
    {
        public int Id, Count, Level, Cost;
    }

    /// <summary>A trophy slot; times are unix ms. Left (seconds) is only read from the template.</summary>
    class Slot
    {
        [JsonProperty("slot")] public int Id;
        public string Type = "", Status = "Locked";
        public int Left, CurrentWin, NeedWin;
        public long Start, End;
    }

    /// <summary>A player; data/profile.json holds the template of a new one. Army is kept as get_army answers it.</summary>
    class Profile
    {
        public string Uid, Name;
        public int Gold, Metal, Xp, Rating, NoAds;
        public List<Card> Cards = new List<Card>();
        public JObject Army;
        public List<Slot> Trophies = new List<Slot>();
    }

#pragma warning restore 0649

    /// <summary>Devices, players and the game data they are built from; every call runs under one lock.</summary>
    class Game
    {
        const int SlotCount = 6;

        readonly object sync = new object();
        readonly Func<string> version;
        readonly string template;
        readonly JToken storeUrls, items, balance, shop;
        readonly JArray trophyInfo;
        readonly Dictionary<string, string> devices = new Dictionary<string, string>();
        readonly Dictionary<string, Profile> users = new Dictionary<string, Profile>();
        readonly Dictionary<string, Func<Profile, IDictionary<string, string>, JObject>> userCalls;
        readonly Random random = new Random();
        int counter;

        public Game(string dataDir, Func<string> version)
        {
            this.version = version;
            template = File.ReadAllText(Path.Combine(dataDir, "profile.json"));
            storeUrls = JObject.Parse(template)["store_urls"] ?? new JObject();
            items = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "cards.json")))["items"];
            balance = JToken.Parse(File.ReadAllText(Path.Combine(dataDir, "balance.json")));
            shop = JToken.Parse(File.ReadAllText(Path.Combine(dataDir, "shop.json")));
            trophyInfo = JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "trophy_info.json")));
            userCalls = new Dictionary<string, Func<Profile, IDictionary<string, string>, JObject>>
            {
                { "set_name", SetName },
                { "get_resources", (u, f) => Resources(u) },
                { "get_army", (u, f) => ArmyJson(u) },
                { "set_army", SetArmy },
                { "start_trophy", StartTrophy },
                { "open_trophy", OpenTrophy },
                { "battle_result", BattleResult },
            };
        }

        /// <summary>Runs one api method; null when the method is unknown.</summary>
        public JObject Call(string method, IDictionary<string, string> form)
        {
            lock (sync)
            {
                if (method == "get_current_version")
                {
                    return new JObject { { "current_version", version() }, { "urls", storeUrls.DeepClone() } };
                }
                if (method == "req_login")
                {
                    return Login(Get(form, "DEVICE_ID"));
                }
                Func<Profile, IDictionary<string, string>, JObject> call;
                if (!userCalls.TryGetValue(method, out call))
                {
                    return null;
                }
                Profile user;
                if (!users.TryGetValue(Get(form, "UID"), out user))
                {
                    return Error("unknown user");
                }
                return call(user, form);
            }
        }

        JObject Login(string device)
        {
            if (device == "")
            {
                return Error("no DEVICE_ID");
            }
            string uid;
            bool exist = devices.TryGetValue(device, out uid);
            if (!exist)
            {
                uid = NewUser();
                devices[device] = uid;
            }
            return new JObject { { "UID", uid }, { "EXIST", exist }, { "NAME", users[uid].Name } };
        }

        /// <summary>Makes a player from a fresh copy of the template, its trophy times counted from now.</summary>
        string NewUser()
        {
            counter++;
            Profile p = JsonConvert.DeserializeObject<Profile>(template);
            p.Uid = "u" + counter + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            p.Name = "user_" + counter;
            long now = Now();
            var slots = new List<Slot>();
            for (int i = 0; i < SlotCount; i++)
            {
                Slot s = p.Trophies.FirstOrDefault(t => t.Id == i) ?? new Slot { Id = i };
                s.Type = s.Type ?? "";
                if (s.Status == "InProgress")
                {
                    s.Start = now;
                    s.End = now + s.Left * 1000L;
                }
                slots.Add(s);
            }
            p.Trophies = slots;
            users[p.Uid] = p;
            return p.Uid;
        }

        JObject SetName(Profile user, IDictionary<string, string> form)
        {
            string name = Get(form, "NAME").Trim();
            if (name == "")
            {
                return Error("empty NAME");
            }
            user.Name = name;
            return new JObject { { "NEW_NAME", name } };
        }

        JObject Resources(Profile user)
        {
            long now = Now();
            var profile = new JArray
            {
                Resource("GOLD", user.Gold), Resource("METALL", user.Metal), Resource("XP", user.Xp),
                Resource("RATING", user.Rating), Resource("NOADS", user.NoAds),
            };
            foreach (Card c in user.Cards)
            {
                JObject card = Resource("CARD" + c.Id, c.Count);
                card["LEVEL"] = c.Level;
                card["COST"] = c.Cost;
                profile.Add(card);
            }
            var trophy = new JObject
            {
                { "server_time", Text(now) },
                { "items", new JArray(user.Trophies.Select(s => SlotJson(s, now))) },
            };
            return new JObject
            {
                { "profile", profile }, { "items", items.DeepClone() }, { "trophy", trophy },
                { "balance", balance.DeepClone() }, { "shop", shop.DeepClone() }, { "trophy_info", trophyInfo.DeepClone() },
            };
        }

        static JObject Resource(string type, int count)
        {
            return new JObject { { "TYPE", type }, { "COUNT", count } };
        }

        static JObject ArmyJson(Profile user)
        {
            return user.Army != null ? (JObject)user.Army.DeepClone() : new JObject { { "current", 1 }, { "items", new JArray() } };
        }

        JObject SetArmy(Profile user, IDictionary<string, string> form)
        {
            int current;
            List<List<int>> setups = null;
            try
            {
                setups = JsonConvert.DeserializeObject<List<List<int>>>(Get(form, "ITEMS"));
            }
            catch (JsonException)
            {
            }
            if (!int.TryParse(Get(form, "CURRENT"), out current) || setups == null || setups.Any(s => s == null))
            {
                return Error("bad CURRENT or ITEMS");
            }
            user.Army = new JObject { { "current", current }, { "items", JArray.FromObject(setups) } };
            return ArmyJson(user);
        }

        JObject StartTrophy(Profile user, IDictionary<string, string> form)
        {
            long now = Now();
            Slot s = SlotOf(user, form);
            JToken row = s == null ? null : TrophyRow(s.Type);
            string why = s == null ? "bad SLOT_ID"
                : s.Id < 2 ? "the free and win slots are not started by hand"
                : row == null || StatusOf(s, now) != "Locked" ? "no locked trophy in that slot"
                : user.Trophies.Skip(2).Any(t => StatusOf(t, now) == "InProgress") ? "another trophy is already opening"
                : null;
            if (why != null)
            {
                return Error(why);
            }
            Begin(s, row, now);
            JObject reply = SlotJson(s, now);
            reply["server_time"] = Text(now);
            return reply;
        }

        JObject OpenTrophy(Profile user, IDictionary<string, string> form)
        {
            long now = Now();
            Slot s = SlotOf(user, form);
            JToken row = s == null ? null : TrophyRow(s.Type);
            if (row == null || StatusOf(s, now) != "Ready")
            {
                return Error(s == null ? "bad SLOT_ID" : "trophy is not ready");
            }
            int gold = (int)row["gold"], metal = (int)row["metal"];
            user.Gold += gold;
            user.Metal += metal;
            var cards = new JArray();
            int count = (int)row["cards_count"];
            if (count > 0 && user.Cards.Count > 0)
            {
                // The cards go to 1..3 distinct random owned cards, each getting at least one.
                int k = random.Next(1, Math.Min(3, Math.Min(count, user.Cards.Count)) + 1);
                List<Card> picked = user.Cards.OrderBy(c => random.Next()).Take(k).ToList();
                int[] shares = Enumerable.Repeat(1, k).ToArray();
                for (int i = k; i < count; i++)
                {
                    shares[random.Next(k)]++;
                }
                for (int i = 0; i < k; i++)
                {
                    picked[i].Count += shares[i];
                    cards.Add(new JObject
                    {
                        { "ID", picked[i].Id.ToString(CultureInfo.InvariantCulture) },
                        { "user_value", picked[i].Count }, { "add_value", shares[i] },
                    });
                }
            }
            s.Start = s.End = 0;
            s.Status = "Locked";
            if (s.Id == 0)
            {
                Begin(s, row, now);
            }
            else if (s.Id == 1)
            {
                s.CurrentWin = 0;
            }
            else
            {
                s.Type = "";
            }
            return new JObject
            {
                { "gold", new JObject { { "user_value", user.Gold }, { "add_value", gold } } },
                { "metal", new JObject { { "user_value", user.Metal }, { "add_value", metal } } },
                { "cards", cards },
                { "trophy", SlotJson(s, now) },
            };
        }

        JObject BattleResult(Profile user, IDictionary<string, string> form)
        {
            int score, enemy;
            if (!int.TryParse(Get(form, "SCORE"), out score) || !int.TryParse(Get(form, "ENEMY_SCORE"), out enemy))
            {
                return Error("bad SCORE or ENEMY_SCORE");
            }
            if (score > enemy)
            {
                user.Rating += 30;
                user.Xp += 10;
                Slot win = user.Trophies[1];
                if (win.Type != "" && win.Status == "Locked" && ++win.CurrentWin >= win.NeedWin)
                {
                    win.Status = "Ready";
                }
            }
            else
            {
                user.Rating = score < enemy ? Math.Max(0, user.Rating - 20) : user.Rating;
                user.Xp += 5;
            }
            return new JObject { { "RATING", user.Rating }, { "XP", user.Xp } };
        }

        /// <summary>A slot as the game reads it; times only while it is opening.</summary>
        JObject SlotJson(Slot s, long now)
        {
            string status = StatusOf(s, now);
            bool running = status == "InProgress";
            JToken row = TrophyRow(s.Type);
            var o = new JObject
            {
                { "TYPE", s.Type }, { "SLOT_ID", s.Id },
                { "START_TIME", running ? Text(s.Start) : "" }, { "END_TIME", running ? Text(s.End) : "" },
                { "STATUS", status }, { "COUNT", row == null ? 0 : (int)row["cards_count"] },
            };
            if (s.Id == 1)
            {
                o["CURRENT_WIN"] = s.CurrentWin;
                o["NEED_WIN"] = s.NeedWin;
            }
            return o;
        }

        /// <summary>An opening trophy whose end time has passed is Ready.</summary>
        static string StatusOf(Slot s, long now)
        {
            return s.Status == "InProgress" && now >= s.End ? "Ready" : s.Status;
        }

        static void Begin(Slot s, JToken row, long now)
        {
            s.Status = "InProgress";
            s.Start = now;
            s.End = now + (long)row["time"] * 1000L;
        }

        static Slot SlotOf(Profile user, IDictionary<string, string> form)
        {
            int id;
            return int.TryParse(Get(form, "SLOT_ID"), out id) && id >= 0 && id < user.Trophies.Count ? user.Trophies[id] : null;
        }

        JToken TrophyRow(string type)
        {
            return trophyInfo.FirstOrDefault(r => (string)r["trophy_id"] == type && type != "");
        }

        static string Get(IDictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) ? value : "";
        }

        static JObject Error(string message)
        {
            return new JObject { { "error", message } };
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        static string Text(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
