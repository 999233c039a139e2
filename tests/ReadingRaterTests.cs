/*
 * Tests of ReadingRater that teach words, rate short texts and check the counts the rater reports,
 * then check how learned words persist. The constructor makes a fresh temporary folder current
 * before any rater is built, so every rater in a case reads and writes rr.dat there and starts
 * with nothing learned. Later cases export the lists from rr.dat, switch to a second folder and
 * import them back. Dispose restores the old folder and deletes both folders.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using telleza;
using Xunit;

// All cases sit in one class, so xunit runs them one at a time: each sets its own
// temporary folder as the current folder, where rr.dat and the exported lists land under Mono.
public class ReadingRaterTests : IDisposable
{
	private string oldDir;
	private string dir;
	/// <summary>
	/// Second folder, made only by ExportListsAndMove; it stays null otherwise, so Dispose deletes
	/// it only when set.
	/// </summary>
	private string other;

	public ReadingRaterTests()
	{
		oldDir = Environment.CurrentDirectory;
		dir = NewFolder();
		Environment.CurrentDirectory = dir;
	}

	public void Dispose()
	{
		// Restoring first means the process no longer sits in the folder it is about to delete.
		Environment.CurrentDirectory = oldDir;
		Directory.Delete(dir, true);
		if (other != null) Directory.Delete(other, true);
	}

	private static string NewFolder()
	{
		// The "N" format gives 32 hex digits with no hyphens, so every case gets its own folder
		// name.
		string d = Path.Combine(Path.GetTempPath(), "rr-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(d);
		return d;
	}

	// Sentences of 15 words, two of them "reading".
	private static string Sentences(int count)
	{
		string s = "";
		for (int i = 0; i < count; i++)
			s += "Reading reading is a way to see what men say and do in the days. ";
		// TrimEnd drops the space after the last sentence.
		return s.TrimEnd();
	}

	[Fact]
	public void RatesTextFromCounts()
	{
		ReadingRater rater = new ReadingRater();
		rater.LearnSinglePolyWord("reading");
		// Ten sentences give 150 words, and "reading" twice per sentence gives 20 poly words.
		Assert.Equal(8, rater.GetReadingLevel(Sentences(10)));
		Assert.Equal(10, rater.SentenceCount);
		Assert.Equal(150, rater.WordCount);
		Assert.Equal(20, rater.PCount);
		Assert.Equal(0, rater.ErrorCount);
	}

	[Fact]
	public void RatingRules()
	{
		ReadingRater rater = new ReadingRater();
		rater.LearnSinglePolyWord("reading");
		// From 30 sentences on only the averages count; averaged with the low level it would be 8.
		Assert.Equal(6, rater.GetReadingLevel(Sentences(30)));

		// Teaching "reading" as non-poly after poly overrides the first answer, so it no longer
		// counts as poly.
		rater.LearnSingleNonPolyWord("reading");
		rater.LearnSingleNonPolyWord("there");
		rater.GetReadingLevel("Reading there is fun.");
		Assert.Equal(1, rater.ErrorCount);
		Assert.Equal(0, rater.PCount);
		Assert.Equal(1, rater.NpCount);

		// An ellipsis ends one sentence, and whitespace or a newline after the last "!" adds no
		// empty sentence.
		rater.GetReadingLevel("Hello there... Once more words here!");
		Assert.Equal(2, rater.SentenceCount);
		rater.GetReadingLevel("Hello there. Once more words here! \n");
		Assert.Equal(2, rater.SentenceCount);

		// ErrorCount -1 marks text with no word longer than four letters; "The cat sat." then gets
		// level 0 and zero sentences despite its period.
		Assert.Equal(0, rater.GetReadingLevel(""));
		Assert.Equal(-1, rater.ErrorCount);
		Assert.Equal(0, rater.GetReadingLevel("The cat sat."));
		Assert.Equal(-1, rater.ErrorCount);
		Assert.Equal(0, rater.SentenceCount);
	}

	[Fact]
	public void CollectsUnlearnedWords()
	{
		ReadingRater rater = new ReadingRater();
		rater.LearningMode = true;
		// Unknown words are listed once in lower case, but every occurrence counts as a skip.
		rater.GetReadingLevel("Reading READING is fun.");
		Assert.Equal(new object[] { "reading" }, rater.UnlearnedWords.ToArray());
		Assert.Equal(2, rater.SkipCount);

		rater.LearningMode = false;
		rater.GetReadingLevel("Reading READING is fun.");
		Assert.Empty(rater.UnlearnedWords);
		Assert.Equal(2, rater.SkipCount);
	}

	[Fact]
	public void TeachesWordsByPattern()
	{
		ReadingRater rater = new ReadingRater();
		rater.LearnSinglePolyWord("parted");
		rater.LearnSingleNonPolyWord("there");
		rater.LearnThesePolyWords(new ArrayList(new string[] { "reading", "beautiful" }));
		rater.LearnTheseNonPolyWords(new ArrayList(new string[] { "house" }));
		rater.LearnThesePolyWords(new ArrayList());
		rater.LearnTheseNonPolyWords(new ArrayList());
		// "carted" was never taught, yet it counts as learned through its likeness to "parted";
		// "jumped" does not.
		Assert.True(rater.HaveLearned("carted"));
		Assert.False(rater.HaveLearned("jumped"));
		rater.GetReadingLevel("Parted there reading beautiful house.");
		Assert.Equal(3, rater.PCount);
		Assert.Equal(2, rater.NpCount);
		Assert.Equal(0, rater.SkipCount);
	}

	[Fact]
	public void ForgetsWords()
	{
		ReadingRater rater = new ReadingRater();
		rater.LearnSinglePolyWord("reading");
		rater.Forget("reading");
		Assert.False(rater.HaveLearned("reading"));

		// Teaching a word twice and forgetting it once still leaves it unlearned.
		rater.LearnSinglePolyWord("parted");
		rater.LearnSinglePolyWord("parted");
		rater.Forget("parted");
		Assert.False(rater.HaveLearned("parted"));
	}

	[Fact]
	public void KeepsLearnedDataInFile()
	{
		// A second rater sees what the first taught, so teaching writes rr.dat in the current
		// folder.
		new ReadingRater().LearnSinglePolyWord("reading");
		Assert.True(new ReadingRater().HaveLearned("reading"));

		// rr.dat holding a Hashtable instead of a RateData makes the constructor throw.
		using (FileStream fs = new FileStream("rr.dat", FileMode.Create))
			new BinaryFormatter().Serialize(fs, new Hashtable());
		Assert.Throws<SerializationException>(() => new ReadingRater());
	}

	// Exports the lists from the rr.dat of the test's folder, then makes a second folder current.
	private void ExportListsAndMove()
	{
		ReadingRater rater = new ReadingRater();
		rater.LearnSinglePolyWord("reading");
		rater.LearnSingleNonPolyWord("there");
		RateData data;
		using (FileStream fs = new FileStream("rr.dat", FileMode.Open))
			data = (RateData)new BinaryFormatter().Deserialize(fs);
		// ExportLists writes Poly.txt and NonPoly.txt into the test's own folder.
		data.ExportLists();
		other = NewFolder();
		Environment.CurrentDirectory = other;
	}

	[Fact]
	public void ExportsAndImportsLists()
	{
		ExportListsAndMove();
		ReadingRater rater = new ReadingRater();
		// A successful import writes rr.dat, so the next rater in this folder knows both words.
		Assert.True(rater.ImportLearnedData(Path.Combine(dir, "NonPoly.txt"), Path.Combine(dir, "Poly.txt")));
		rater = new ReadingRater();
		rater.GetReadingLevel("Reading there.");
		Assert.Equal(1, rater.PCount);
		Assert.Equal(1, rater.NpCount);
	}

	[Fact]
	public void ImportRules()
	{
		ExportListsAndMove();
		string poly = Path.Combine(dir, "Poly.txt");
		string nonPoly = Path.Combine(dir, "NonPoly.txt");
		ReadingRater rater = new ReadingRater();
		// The same file twice, or a list that does not exist, fails and writes no rr.dat.
		Assert.False(rater.ImportLearnedData(poly, poly));
		Assert.False(rater.ImportLearnedData(poly, Path.Combine(other, "NonPoly.txt")));
		Assert.False(File.Exists("rr.dat"));

		rater = new ReadingRater();
		Assert.True(rater.ImportLearnedData(poly, nonPoly));
		// Importing the same lists twice succeeds, and one Forget still removes the word.
		Assert.True(rater.ImportLearnedData(poly, nonPoly));
		rater.Forget("reading");
		Assert.False(rater.HaveLearned("reading"));
	}
}
