using System;
using System.IO;
using telleza;

// Rates the text file named as the one argument, asks about each word it does not know,
// teaches the answers and rates the text again.
class Program
{
	static void Rate(ReadingRater rater, string text)
	{
		int level = rater.GetReadingLevel(text);
		Console.WriteLine("Level {0}: {1} sentences, {2} words, {3} poly, {4} non-poly, {5} errors, {6} skipped",
			level, rater.SentenceCount, rater.WordCount, rater.PCount, rater.NpCount, rater.ErrorCount, rater.SkipCount);
		if (rater.ErrorCount == -1)
			Console.WriteLine("The text has no word longer than four letters.");
	}

	static void Main(string[] args)
	{
		string text = File.ReadAllText(args[0]);
		ReadingRater rater = new ReadingRater();
		rater.LearningMode = true;
		Rate(rater, text);
		foreach (string word in rater.UnlearnedWords)
		{
			Console.Write("Does \"{0}\" have three or more syllables? (y/n) ", word);
			string answer = Console.ReadLine();
			if (answer == "y") rater.LearnSinglePolyWord(word);
			else if (answer == "n") rater.LearnSingleNonPolyWord(word);
		}
		Rate(rater, text);
	}
}
