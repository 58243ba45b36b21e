// Plain stand-in for Facepunch.Steamworks: no Steam client. The user is this process (its id comes from the
// process id), and lobbies are files in the folder named by STEAM_DATA_PATH, so processes on this machine see them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public struct SteamId : IEquatable<SteamId>
    {
        public ulong Value;
        public static implicit operator ulong(SteamId id) => id.Value;
        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public static bool operator ==(SteamId a, SteamId b) => a.Value == b.Value;
        public static bool operator !=(SteamId a, SteamId b) => a.Value != b.Value;
        public bool Equals(SteamId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SteamId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public enum RoomEnter { Success = 1, Full = 4 }

    public struct Friend
    {
        public SteamId Id;
        public Friend(SteamId id) { Id = id; }
    }

    public static class SteamClient
    {
        public static bool IsValid { get; private set; }
        public static SteamId SteamId => 76561197960265728UL + (ulong)Environment.ProcessId;
        public static string Name => Environment.UserName;

        internal static string Folder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("STEAM_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "steam-standin");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Ignores both arguments and only sets IsValid; Facepunch's Init starts the Steam API and
        /// throws when Steam isn't running.
        /// </summary>
        public static void Init(uint appid, bool asyncCallbacks = true) => IsValid = true;
        public static void Shutdown() => IsValid = false;
        public static void RunCallbacks() => SteamMatchmaking.RunCallbacks();

        static string PortFile(ulong steamId) => Path.Combine(Folder, "port_" + steamId);

        internal static void PublishPort(int port)
        {
            if (port == 0) File.Delete(PortFile(SteamId));
            else File.WriteAllText(PortFile(SteamId), port.ToString());
        }

        internal static int PublishedPort(ulong steamId) => File.Exists(PortFile(steamId))
            ? int.Parse(File.ReadAllText(PortFile(steamId)))
            : throw new InvalidOperationException("no host is running under Steam id " + steamId);

        internal static bool IsRunning(int processId)
        {
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }

    public class LobbyQuery
    {
        int maxResults = 50;

        public LobbyQuery WithMaxResults(int max)
        {
            maxResults = max;
            return this;
        }

        /// <summary>Public lobbies whose owning process still runs; null when there are none, as the library gives.</summary>
        public Task<Lobby[]> RequestAsync()
        {
            Lobby[] found = Directory.GetFiles(SteamClient.Folder, "lobby_*")
                .Select(f => new Lobby(ulong.Parse(Path.GetFileName(f).Substring(6))))
                .Where(l => l.Get("public") == "True" && SteamClient.IsRunning(int.Parse(l.Get("process"))))
                .Take(maxResults).ToArray();
            return Task.FromResult(found.Length == 0 ? null : found);
        }
    }

    public static class SteamMatchmaking
    {
        public static event Action<Lobby, Friend> OnLobbyMemberJoined;
        public static LobbyQuery LobbyList => new LobbyQuery();
        static readonly Dictionary<ulong, ulong[]> owned = new Dictionary<ulong, ulong[]>();

        public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100)
        {
            // Never fails, and ids come from the process: process 1234's first lobby is (1234 <<
            // 16) + 0 + 1 = 80871425, whereas Facepunch gives null when Steam cannot create one.
            var lobby = new Lobby(((ulong)Environment.ProcessId << 16) + (ulong)owned.Count + 1);
            lobby.Set("owner", SteamClient.SteamId.ToString());
            lobby.Set("process", Environment.ProcessId.ToString());
            lobby.MaxMembers = maxMembers;
            lobby.Set("members", SteamClient.SteamId.ToString());
            owned[lobby.Id] = lobby.Members;
            return Task.FromResult<Lobby?>(lobby);
        }

        internal static void RunCallbacks()
        {
            foreach (ulong id in owned.Keys.ToList())
            {
                var lobby = new Lobby(id);
                ulong[] members = lobby.Members;
                // Joins are found by polling member lists, and only for lobbies this process
                // created; Steam also reports joins in lobbies the user entered.
                foreach (ulong member in members.Except(owned[id])) OnLobbyMemberJoined?.Invoke(lobby, new Friend(member));
                owned[id] = members;
            }
        }
    }
}

namespace Steamworks.Data
{
    public struct Lobby
    {
        public SteamId Id { get; }
        public Lobby(SteamId id) { Id = id; }

        string FilePath => Path.Combine(SteamClient.Folder, "lobby_" + Id.Value);

        Dictionary<string, string> Read() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        internal string Get(string key) => Read().TryGetValue(key, out string value) ? value : "";

        internal void Set(string key, string value)
        {
            Dictionary<string, string> all = Read();
            all[key] = value;
            // written aside and moved in whole, so another process never reads it half written
            string written = Path.Combine(SteamClient.Folder, "writing_" + Guid.NewGuid().ToString("N"));
            File.WriteAllLines(written, all.Select(p => p.Key + "=" + p.Value));
            File.Move(written, FilePath, true);
        }

        internal ulong[] Members => Get("members").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(ulong.Parse).ToArray();

        public int MemberCount => Members.Length;
        public int MaxMembers { get => int.TryParse(Get("max"), out int max) ? max : 0; set => Set("max", value.ToString()); }
        public Friend Owner => new Friend(ulong.TryParse(Get("owner"), out ulong owner) ? owner : 0);

        public void SetPublic() => Set("public", "True");
        public bool SetJoinable(bool joinable)
        {
            Set("joinable", joinable.ToString());
            return true;
        }
        /// <summary>
        /// Always true, and any process may write; Steam lets only the lobby owner set lobby data.
        /// </summary>
        public bool SetData(string key, string value)
        {
            Set("data." + key, value);
            return true;
        }
        public string GetData(string key) => Get("data." + key);

        public Task<RoomEnter> Join()
        {
            if (Members.Contains(SteamClient.SteamId.Value)) return Task.FromResult(RoomEnter.Success);
            // The joinable flag is never checked, unlike Steam, which turns away joins to an
            // unjoinable lobby; with no max stored, MaxMembers is 0 and every newcomer gets Full.
            if (MemberCount >= MaxMembers) return Task.FromResult(RoomEnter.Full);
            Set("members", string.Join(",", Members.Append(SteamClient.SteamId.Value)));
            return Task.FromResult(RoomEnter.Success);
        }
    }
}
