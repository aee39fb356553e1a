// Stands in for Norronor's online highscore service (Norronor, NorronorHighscoreRequest/Entry/Delegate, NorronorUIApplicationDelegate): nothing is sent; every request answers at once with an empty list, and saved scores are only remembered locally.
using System.Collections.Generic;

public interface NorronorUIApplicationDelegate
{
}

public interface NorronorHighscoreRequestDelegate
{
	void highscoreRequest(NorronorHighscoreRequest req, NSArray highscores);
	void highscoreRequestDidFailWithError(NSError error);
}

public class Norronor : NSObject
{
	static readonly Norronor shared = new Norronor();

	// Scores handed to NorronorHighscoreRequest.saveScore (kept in memory only).
	readonly List<int> savedScores = new List<int>();

	public static Norronor sharedNorronor()
	{
		return shared;
	}

	// True if the score beats every score saved so far.
	public bool isScoreHighest(NSNumber score)
	{
		foreach (int saved in savedScores)
		{
			if (saved >= score.intValue())
			{
				return false;
			}
		}
		return true;
	}

	public bool isScoreSaved(NSNumber score)
	{
		return savedScores.Contains(score.intValue());
	}

	public void clearMyScores()
	{
		savedScores.Clear();
	}

	internal void rememberSavedScore(int score)
	{
		savedScores.Add(score);
	}
}

public class NorronorHighscoreEntry : NSObject
{
	public string username { get; set; }
	public int score { get; set; }
	public int position { get; set; }

	public static NorronorHighscoreEntry entryWithName(string name, NSNumber score)
	{
		NorronorHighscoreEntry entry = new NorronorHighscoreEntry();
		entry.username = name;
		entry.score = score.intValue();
		return entry;
	}

	public bool isMyScore()
	{
		return false;
	}
}

public class NorronorHighscoreRequest : NSObject
{
	NorronorHighscoreRequestDelegate _delegate;

	public void setDelegate(NorronorHighscoreRequestDelegate d)
	{
		_delegate = d;
	}

	// The fetch* calls choose what sendRequest asks for; no list holds any entry here.
	public void fetchTopDailyHighscores()
	{
	}

	public void fetchTopWeeklyHighscores()
	{
	}

	public void fetchTopMonthlyHighscores()
	{
	}

	public void fetchDailyHighscoresComparedToBestSaved()
	{
	}

	public void fetchWeeklyHighscoresComparedToBestSaved()
	{
	}

	public void fetchMonthlyHighscoresComparedToBestSaved()
	{
	}

	// Nothing is sent: the delegate gets an empty highscore list.
	public void sendRequest()
	{
		answerEmpty();
	}

	// Nothing is sent: the score is remembered as saved and the delegate gets an empty highscore list.
	public void saveScore(NorronorHighscoreEntry entry)
	{
		Norronor.sharedNorronor().rememberSavedScore(entry.score);
		answerEmpty();
	}

	void answerEmpty()
	{
		if (_delegate != null)
		{
			_delegate.highscoreRequest(this, NSMutableArray.array());
		}
	}
}
