// Stands in for XNA's Xbox LIVE leaderboards (LeaderboardIdentity, LeaderboardKey, LeaderboardWriter, LeaderboardEntry, PropertyDictionary, LeaderboardReader): entries written are kept in memory and read back, best rating first, page by page.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
	public enum LeaderboardKey
	{
		BestScoreLifeTime
	}

	public struct LeaderboardIdentity
	{
		public LeaderboardKey Key { get; set; }
		public int GameMode { get; set; }

		public static LeaderboardIdentity Create(LeaderboardKey key, int gameMode)
		{
			LeaderboardIdentity identity = new LeaderboardIdentity();
			identity.Key = key;
			identity.GameMode = gameMode;
			return identity;
		}
	}

	// A row's named columns. A column never written reads as its type's default.
	public class PropertyDictionary
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void SetValue(string key, DateTime value)
		{
			values[key] = value;
		}

		public DateTime GetValueDateTime(string key)
		{
			object value;
			return values.TryGetValue(key, out value) ? (DateTime)value : default(DateTime);
		}
	}

	public class LeaderboardEntry
	{
		internal LeaderboardEntry(Gamer gamer)
		{
			Gamer = gamer;
			Columns = new PropertyDictionary();
		}

		public Gamer Gamer { get; private set; }
		public long Rating { get; set; }
		public PropertyDictionary Columns { get; private set; }
	}

	// The in-memory leaderboards of the stand-in service.
	static class LeaderboardStore
	{
		static readonly Dictionary<LeaderboardIdentity, List<LeaderboardEntry>> boards = new Dictionary<LeaderboardIdentity, List<LeaderboardEntry>>();

		public static List<LeaderboardEntry> Board(LeaderboardIdentity identity)
		{
			List<LeaderboardEntry> board;
			if (!boards.TryGetValue(identity, out board))
			{
				board = new List<LeaderboardEntry>();
				boards[identity] = board;
			}
			return board;
		}

		// The board's entries, best rating first.
		public static List<LeaderboardEntry> Ranked(LeaderboardIdentity identity)
		{
			List<LeaderboardEntry> ranked = new List<LeaderboardEntry>(Board(identity));
			ranked.Sort((a, b) => b.Rating.CompareTo(a.Rating));
			return ranked;
		}
	}

	public class LeaderboardWriter
	{
		readonly Gamer gamer;

		internal LeaderboardWriter(Gamer gamer)
		{
			this.gamer = gamer;
		}

		// The gamer's own row on that leaderboard (created on first use); what is set on it is kept.
		public LeaderboardEntry GetLeaderboard(LeaderboardIdentity identity)
		{
			List<LeaderboardEntry> board = LeaderboardStore.Board(identity);
			foreach (LeaderboardEntry entry in board)
			{
				if (entry.Gamer == gamer)
				{
					return entry;
				}
			}
			LeaderboardEntry created = new LeaderboardEntry(gamer);
			board.Add(created);
			return created;
		}
	}

	public class LeaderboardReader
	{
		readonly LeaderboardIdentity identity;
		readonly int pageSize;
		int pageStart;
		List<LeaderboardEntry> entries = new List<LeaderboardEntry>();

		LeaderboardReader(LeaderboardIdentity identity, int pageSize)
		{
			this.identity = identity;
			this.pageSize = pageSize;
		}

		public IList<LeaderboardEntry> Entries
		{
			get { return entries.AsReadOnly(); }
		}

		public bool CanPageUp
		{
			get { return pageStart > 0; }
		}

		public bool CanPageDown
		{
			get { return pageStart + pageSize < LeaderboardStore.Board(identity).Count; }
		}

		// Reads the page that holds the pivot gamer's row (the first page if the gamer has none).
		public static IAsyncResult BeginRead(LeaderboardIdentity identity, Gamer pivotGamer, int pageSize, AsyncCallback callback, object state)
		{
			LeaderboardReader reader = new LeaderboardReader(identity, pageSize);
			List<LeaderboardEntry> ranked = LeaderboardStore.Ranked(identity);
			int index = ranked.FindIndex(e => e.Gamer == pivotGamer);
			reader.ReadPage(index < 0 ? 0 : index / pageSize * pageSize);
			return CompletedResult.Complete(callback, state, reader);
		}

		public static LeaderboardReader EndRead(IAsyncResult result)
		{
			return (LeaderboardReader)((CompletedResult)result).Value;
		}

		public IAsyncResult BeginPageUp(AsyncCallback callback, object state)
		{
			ReadPage(Math.Max(0, pageStart - pageSize));
			return CompletedResult.Complete(callback, state, null);
		}

		public void EndPageUp(IAsyncResult result)
		{
		}

		public IAsyncResult BeginPageDown(AsyncCallback callback, object state)
		{
			ReadPage(pageStart + pageSize);
			return CompletedResult.Complete(callback, state, null);
		}

		public void EndPageDown(IAsyncResult result)
		{
		}

		void ReadPage(int start)
		{
			List<LeaderboardEntry> ranked = LeaderboardStore.Ranked(identity);
			pageStart = start;
			entries = ranked.GetRange(Math.Min(start, ranked.Count), Math.Max(0, Math.Min(pageSize, ranked.Count - start)));
		}
	}
}
