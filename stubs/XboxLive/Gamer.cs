// Stands in for XNA's Gamer, SignedInGamer, SignedInGamerCollection and SignedInEventArgs (Xbox LIVE profiles): one local gamer who signs in through Guide.ShowSignIn; the title's achievements (from the game's AchievementDescription.plist), those awarded and leaderboard entries written are kept in memory.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class Gamer
	{
		static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

		public static SignedInGamerCollection SignedInGamers
		{
			get { return signedInGamers; }
		}

		public Gamer(string gamertag)
		{
			Gamertag = gamertag;
		}

		public string Gamertag { get; private set; }
	}

	public class SignedInGamerCollection
	{
		internal readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

		public int Count
		{
			get { return gamers.Count; }
		}

		public SignedInGamer this[int index]
		{
			get { return gamers[index]; }
		}

		// The gamer on that controller, or null.
		public SignedInGamer this[PlayerIndex index]
		{
			get { return (int)index < gamers.Count ? gamers[(int)index] : null; }
		}
	}

	public class SignedInEventArgs : EventArgs
	{
		public SignedInEventArgs(SignedInGamer gamer)
		{
			Gamer = gamer;
		}

		public SignedInGamer Gamer { get; private set; }
	}

	public class SignedInGamer : Gamer
	{
		const string LocalGamertag = "Player";

		// Achievements this stand-in service knows, by key, in the order they became known: the title's own,
		// configured as the game describes them (Content/AchievementDescription.plist), none earned yet.
		static readonly Dictionary<string, Achievement> achievements = TitleAchievements();

		LeaderboardWriter leaderboardWriter;

		public static event EventHandler<SignedInEventArgs> SignedIn;

		SignedInGamer(string gamertag)
			: base(gamertag)
		{
			leaderboardWriter = new LeaderboardWriter(this);
		}

		// Signs the local gamer in, if not signed in already, and raises SignedIn.
		internal static void SignIn()
		{
			if (SignedInGamers.Count > 0)
			{
				return;
			}
			SignedInGamer gamer = new SignedInGamer(LocalGamertag);
			SignedInGamers.gamers.Add(gamer);
			if (SignedIn != null)
			{
				SignedIn(null, new SignedInEventArgs(gamer));
			}
		}

		static Dictionary<string, Achievement> TitleAchievements()
		{
			Dictionary<string, Achievement> title = new Dictionary<string, Achievement>();
			using (System.IO.Stream stream = TitleContainer.OpenStream("Content/AchievementDescription.plist"))
			{
				Claunia.PropertyList.NSDictionary plist = (Claunia.PropertyList.NSDictionary)Claunia.PropertyList.PropertyListParser.Parse(stream);
				foreach (KeyValuePair<string, Claunia.PropertyList.NSObject> entry in plist)
				{
					Claunia.PropertyList.NSDictionary parameters = (Claunia.PropertyList.NSDictionary)((Claunia.PropertyList.NSDictionary)entry.Value)["params"];
					Achievement achievement = new Achievement(entry.Key);
					if (parameters.ContainsKey("name"))
					{
						achievement.Name = ((Claunia.PropertyList.NSString)parameters["name"]).Content;
					}
					title[entry.Key] = achievement;
				}
			}
			return title;
		}

		public bool IsSignedInToLive
		{
			get { return true; }
		}

		public LeaderboardWriter LeaderboardWriter
		{
			get { return leaderboardWriter; }
		}

		public IAsyncResult BeginGetAchievements(AsyncCallback callback, object state)
		{
			AchievementCollection collection = new AchievementCollection(new List<Achievement>(achievements.Values));
			return CompletedResult.Complete(callback, state, collection);
		}

		public AchievementCollection EndGetAchievements(IAsyncResult result)
		{
			return (AchievementCollection)((CompletedResult)result).Value;
		}

		// Marks the achievement earned (an unknown key becomes a new, earned achievement).
		public IAsyncResult BeginAwardAchievement(string achievementKey, AsyncCallback callback, object state)
		{
			Achievement achievement;
			if (!achievements.TryGetValue(achievementKey, out achievement))
			{
				achievement = new Achievement(achievementKey);
				achievements[achievementKey] = achievement;
			}
			achievement.IsEarned = true;
			return CompletedResult.Complete(callback, state, null);
		}

		public void EndAwardAchievement(IAsyncResult result)
		{
		}
	}

	public class Achievement
	{
		internal Achievement(string key)
		{
			Key = key;
			Name = key;
			Description = "";
		}

		public string Key { get; private set; }
		public string Name { get; internal set; }
		public string Description { get; private set; }
		public int GamerScore { get; private set; }
		public bool IsEarned { get; internal set; }
	}

	public class AchievementCollection
	{
		readonly List<Achievement> items;

		internal AchievementCollection(List<Achievement> items)
		{
			this.items = items;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public Achievement this[int index]
		{
			get { return items[index]; }
		}
	}

	// Xbox LIVE services for a game: nothing to run in the stand-in.
	public class GamerServicesComponent : GameComponent
	{
		public GamerServicesComponent(Game game)
			: base(game)
		{
		}
	}

	public class GameUpdateRequiredException : Exception
	{
	}
}
