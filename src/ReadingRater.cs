/*
 * Rates how hard a text is to read. Each word longer than four characters becomes a letter-class
 * pattern, which is hashed with MD5 and looked up in two learned lists: one for poly words and one
 * for non-poly words. ReadingRater loads a RateData from rr.dat beside the executable when it is
 * constructed. It writes the data back after each learning call, after Forget, after a successful
 * import and after any rating that finds words. GetReadingLevel splits the text first, then counts
 * list hits and combines them with the sentence and word counts into a level.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace telleza
{
	[Serializable()]
	public class RateData
	{
		/// <summary>
		/// When filled by ReadingRater these lists hold 32-character MD5 hex strings of
		/// fingerprints, not plain words. AddData does not check for duplicates.
		/// </summary>
		private ArrayList polylist;
		private ArrayList nonpolylist;
		public RateData()
		{
			polylist = new ArrayList();
			nonpolylist = new ArrayList();
		}
		public void AddData(string word, bool isPolyWord)
		{
			if (isPolyWord) polylist.Add(word);
			else nonpolylist.Add(word);
		}
		public void RemoveData(string word)
		{
			// ArrayList.Remove drops only the first match, so it repeats until no copy of an entry added
			// twice is left.
			while (polylist.Contains(word)) polylist.Remove(word);
			while (nonpolylist.Contains(word)) nonpolylist.Remove(word);
		}
		/// <summary>
		/// A word counts as learned if it is in either list.
		/// </summary>
		public bool IsLearned(string word)
		{
			if (polylist.Contains(word)) return true;
			if (nonpolylist.Contains(word)) return true;
			return false;
		}
		/// <summary>
		/// Returns the live list, so changes a caller makes to it change the stored data.
		/// </summary>
		public ArrayList GetPolyData()
		{
			return polylist;
		}
		public ArrayList GetNonPolyData()
		{
			return nonpolylist;
		}
		/// <summary>
		/// Writes each list to NonPoly.txt and Poly.txt in the current working directory, one entry
		/// per line ending in "\n", replacing any existing file.
		/// </summary>
		public void ExportLists()
		{
			FileStream fs = new FileStream("NonPoly.txt", FileMode.Create);
			StreamWriter sw = new StreamWriter(fs);
			foreach (Object o in nonpolylist)
			{
				sw.Write(o.ToString() + "\n");
			}
			sw.Close();
			fs = new FileStream("Poly.txt", FileMode.Create);
			sw = new StreamWriter(fs);
			foreach (Object o in polylist)
			{
				sw.Write(o.ToString() + "\n");
			}
			sw.Close();
		}
		/// <summary>
		/// Reads one entry per line, detecting the encoding from a byte order mark, and appends
		/// only lines not already in the list. A missing file is ignored.
		/// </summary>
		public void ImportPolyList(string filename)
		{
			if (File.Exists(filename))
			{
				FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
				StreamReader tr = new StreamReader(fs, true);
				ArrayList tempList = new ArrayList();
				String line = tr.ReadLine();
				while (line != null)
				{
					tempList.Add(line);
					line = tr.ReadLine();
				}
				tr.Close();
				tempList.TrimToSize();
				for (int i = 0; i < tempList.Count; i++)
				{
					if (!polylist.Contains(tempList[i].ToString())) polylist.Add(tempList[i].ToString());
				}
				polylist.TrimToSize();
			}
		}
		/// <summary>
		/// Works like ImportPolyList but merges into the non-poly list.
		/// </summary>
		public void ImportNonPolyList(string filename)
		{
			if (File.Exists(filename))
			{
				FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
				StreamReader tr = new StreamReader(fs, true);
				ArrayList tempList = new ArrayList();
				String line = tr.ReadLine();
				while (line != null)
				{
					tempList.Add(line);
					line = tr.ReadLine();
				}
				tr.Close();
				tempList.TrimToSize();
				for (int i = 0; i < tempList.Count; i++)
				{
					if (!nonpolylist.Contains(tempList[i].ToString())) nonpolylist.Add(tempList[i].ToString());
				}
				nonpolylist.TrimToSize();
			}
		}
	}
	public class ReadingRater
	{
		private sealed class RateDataBinder : SerializationBinder
		{
			/// <summary>
			/// The assembly name is ignored. Only these four type names resolve and any other
			/// throws, so rr.dat can only rebuild a RateData made of ArrayLists of strings.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(RateData).FullName) return typeof(RateData);
				if (typeName == typeof(ArrayList).FullName) return typeof(ArrayList);
				if (typeName == typeof(string).FullName) return typeof(string);
				if (typeName == typeof(object[]).FullName) return typeof(object[]);
				throw new SerializationException("Unexpected type in data file: " + typeName);
			}
		}
		/// <summary>
		/// GetWordList sets sentenceCount and wordCount. GetReadingLevel sets the four tallies
		/// below, which callers read through the properties after a rating.
		/// </summary>
		private int sentenceCount;
		private int wordCount;
		private RateData rData;
		private int pCount;
		private int npCount;
		/// <summary>
		/// Set to -1 after a rating in which no word had more than four characters.
		/// </summary>
		private int errorCount;
		private int skipCount;
		private ArrayList unlearnedWords;
		public bool LearningMode;
		public ArrayList UnlearnedWords
		{
			get{return unlearnedWords;}
		}
		public int PCount
		{
			get{return pCount;}
		}
		public int NpCount
		{
			get{return npCount;}
		}
		public int ErrorCount
		{
			get{return errorCount;}
		}
		public int SkipCount
		{
			get{return skipCount;}
		}
		public int WordCount
		{
			get{return wordCount;}
		}
		public int SentenceCount
		{
			get{return sentenceCount;}
		}
		public ReadingRater()
		{
			unlearnedWords = new ArrayList();
			sentenceCount = 0;
			wordCount = 0;
			skipCount = 0;
			errorCount = 0;
			pCount = 0;
			npCount = 0;
			// Without rr.dat the rater starts with empty lists.
			if (File.Exists(GetPath() + "rr.dat"))
			{
				IFormatter formatter = new BinaryFormatter();
				formatter.Binder = new RateDataBinder();
				Stream stream = new FileStream(GetPath() + "rr.dat", FileMode.Open, FileAccess.Read, FileShare.Read);
				rData = (RateData)formatter.Deserialize(stream);
				stream.Close();
			}
			else
			{
				rData = new RateData();
			}
		}
		/// <summary>
		/// Splits the executable path on backslashes, then trims from its end every character that
		/// occurs in the file name, leaving the folder that rr.dat is joined to.
		/// </summary>
		public string GetPath()
		{
			String s = Application.ExecutablePath;
			String[] mods = s.Split(new Char [] {'\\'});
			String file = mods[mods.Length - 1];
			return Application.ExecutablePath.TrimEnd(file.ToCharArray());
		}
		private void SerializeData()
		{
			IFormatter formatter = new BinaryFormatter();
			Stream stream = new FileStream(GetPath() + "rr.dat", FileMode.Create, FileAccess.Write, FileShare.None);
			formatter.Serialize(stream, rData);
			stream.Close();
		}
		private RegexOptions GetOptions()
		{
			RegexOptions options = new RegexOptions();
			options = options | RegexOptions.Singleline | RegexOptions.IgnoreCase;
			return options;
		}
		/// <summary>
		/// Hashes the ASCII bytes and writes each of the 16 hash bytes as two lowercase hex digits,
		/// giving the 32-character key stored in the lists.
		/// </summary>
		private string md5(string input)
		{
			MD5 md5Hash = MD5.Create();
     
			byte[] data = Encoding.ASCII.GetBytes(input);
			byte[] hash = md5Hash.ComputeHash(data);
     
			string returnString = "";
			for (int i=0; i<hash.Length; i++)
				returnString += string.Format("{0:x2}", hash[i]);
			return returnString;
		}
		public int GetReadingLevel(string txt)
		{
			unlearnedWords.Clear();
			int level = 0;
			ArrayList wordlist = GetWordList(txt);
			ArrayList fingerPrintlist = GetFingerPrints(wordlist);
			errorCount = 0;
			skipCount = 0;
			pCount = 0;
			npCount = 0;
			// Null means the text had no word longer than four characters.
			if (null == fingerPrintlist)
			{
				this.sentenceCount = 0;
				errorCount = -1;
				return 0;
			}
			// TrimToSize in GetFingerPrints makes Capacity equal Count. Fingerprints line up index
			// for index with wordlist, so wordlist[i] is the word behind each hash.
			for (int i = 0; i < fingerPrintlist.Capacity; i++)
			{
				// A hash found in both lists counts as an error rather than as either kind.
				if (this.rData.GetPolyData().Contains(md5(fingerPrintlist[i].ToString())) && this.rData.GetNonPolyData().Contains(md5(fingerPrintlist[i].ToString())))
					errorCount++;
				else if (this.rData.GetNonPolyData().Contains(md5(fingerPrintlist[i].ToString())))
					npCount++;
				else if (this.rData.GetPolyData().Contains(md5(fingerPrintlist[i].ToString())))
					pCount++;
				else if (LearningMode)
				{
					// Unknown words are collected once each, in lower case, and only in learning
					// mode. skipCount counts every unknown word either way.
					if (!unlearnedWords.Contains(wordlist[i].ToString().ToLower())) unlearnedWords.Add(wordlist[i].ToString().ToLower());
					skipCount++;
				}
				else if (!LearningMode)
					skipCount++;
			}
			// All divisions are integer. sentenceCount is at least 1 because Split always returns
			// one element or more. Example: 10 sentences, 150 words and 20 poly hits give
			// wordsPerPoly 2 and toIgnore 20. Then extraLevel = sqrt(40 + 20) ≈ 7.75, so lowLevel
			// is 10. wordsPerSentence is 15, so midLevel is (int)(17 * .4) = 6, and the level is
			// (10 + 6) / 2 = 8.
			int wordsPerPoly = pCount / sentenceCount;
			int toIgnore = 30 - sentenceCount;
			double extraLevel = toIgnore * wordsPerPoly;
			extraLevel += pCount;
			extraLevel = Math.Sqrt(extraLevel);
			int lowLevel = (int)extraLevel + 3;
			int wordsPerSentence = wordCount / sentenceCount;
			int midLevel = wordsPerSentence + wordsPerPoly;
			midLevel = (int)(midLevel * .4);
			// lowLevel only matters below 30 sentences; from 30 on, the level rests on midLevel
			// alone.
			if (this.sentenceCount >= 30)
				level = midLevel;
			else
			{
				level = lowLevel + midLevel;
				level = level /2;
			}
			SerializeData();
			return level;
		}
		private ArrayList GetWordList(string text)
		{
			// wordCount counts every \w+ match, but only matches longer than four characters are
			// returned.
			wordCount = 0;
			// Runs of two to four dots collapse to one, so an ellipsis adds one sentence break
			// instead of empty sentences. The longest run is replaced first.
			text = text.Replace("....", ".");
			text = text.Replace("...", ".");
			text = text.Replace("..", ".");
			text = text.TrimEnd();
			try
			{
				// With trailing whitespace trimmed, a final terminator is dropped so Split does not count an
				// empty last sentence.
				// The catch covers empty text.
				if (text.Substring(text.Length - 1, 1) == "." || text.Substring(text.Length - 1, 1) == "!" ||
					text.Substring(text.Length - 1, 1) == "?") 
					text = text.Remove(text.Length - 1, 1);
				// A leading dot would otherwise count an empty first sentence.
				if (text.Substring(0, 1) == ".")
					text = text.Remove(0, 1);
			} catch (ArgumentOutOfRangeException) {}
			//number the sentences
			string[] sentences = text.Split(new Char [] {'.','?','!'});
			// Text without any terminator still counts as one sentence; "Hi. Go" counts as two.
			this.sentenceCount = sentences.Length;

			ArrayList list = new ArrayList();
			Regex r = new Regex(@"\w+");
			MatchCollection m = r.Matches(text);
			foreach (Match mt in m)
			{
				wordCount++;
				if (mt.ToString().Length > 4)
					list.Add(mt.Value);
			}
			list.TrimToSize();
			return list;
		}
		/// <summary>
		/// Returns null rather than an empty list for no words, and every caller tests for null.
		/// </summary>
		private ArrayList GetFingerPrints(ArrayList wlist)
		{
			if (wlist.Count <= 0) return null;
			ArrayList returnList = new ArrayList();
			for (int i = 0; i < wlist.Count; i++)
			{
				returnList.Add(getSingleFingerPrint(wlist[i].ToString()));
			}
			returnList.TrimToSize();
			return returnList;
		}
		private string getSingleFingerPrint(string wd)
		{
			char[] c = wd.ToLower().ToCharArray();
			// Each letter becomes a sound-class code: 'v' for a vowel, 'c' for a consonant, 'y' is
			// kept, and 'e', 't' and 'd' depend on their position from the end. For example,
			// "reading" becomes "cvvcvcc", and "parted" becomes "cvctec".
			for (int i = 0; i < c.Length; i++)
			{
				switch (c[i])
				{
					case 'a':
					case 'A':
						//very common vowel
						c[i] = 'v';
						break;
					case 'I':
					case 'i':
						//very common vowel
						c[i] = 'v';
						break;
					case 'o':
					case 'O':
						//very common vowel
						c[i] = 'v';
						break;
					case 'U':
					case 'u':
						//very common vowel
						c[i] = 'v';
						break;
					case 'e':
					case 'E':
						//die,use,tree
						if (i + 1 == c.Length) c[i] = 'e';
						else if (i + 2 == c.Length)
						{
							if (c[i +1] == 'd' || c[i + 1] == 'D') c[i] = 'e'; 
							else if (c[i +1] == 's' || c[i + 1] == 'S') c[i] = 'c'; 
							else c[i] = 'v';
						}
						else c[i] = 'v';
						break;
					case 'Y':
					case 'y':
						c[i] = 'y';
						break;
					case 't':
					case 'T':
						if (i + 3 == c.Length)
							c[i] = 't';
						else
							c[i] = 'c';
						break;
					case 'D':
					case 'd':
						if (i + 3 == c.Length)
							c[i] = 'd';
						else
							c[i] = 'c';
						break;
					default:
						c[i] = 'c';
						break;
				}
			}
			string cs = "";
			for (int i = 0; i < c.Length; i++)
				cs += c[i].ToString();
			return cs;
		}
		/// <summary>
		/// Looks up the hash of the word's fingerprint, so all words sharing a pattern share their
		/// learned status.
		/// </summary>
		public bool HaveLearned(string word)
		{
			word = getSingleFingerPrint(word);
			return rData.IsLearned(md5(word));
		}
		/// <summary>
		/// Unlike rating, this fingerprints every word given, whatever its length. It adds each
		/// hash to the poly list and saves once at the end.
		/// </summary>
		public void LearnThesePolyWords(ArrayList words)
		{
			ArrayList fingerPrints = GetFingerPrints(words);
			if (null == fingerPrints) return;
			foreach (string w in fingerPrints)
			{
				rData.AddData(md5(w), true);
			}
			SerializeData();
		}
		public void LearnTheseNonPolyWords(ArrayList nonPolyWords)
		{
			ArrayList fingerPrints = GetFingerPrints(nonPolyWords);
			if (null == fingerPrints) return;
			foreach (string w in fingerPrints)
			{
				rData.AddData(md5(w), false);
			}
			SerializeData();
		}
		/// <summary>
		/// Stores only the hash of the word's fingerprint, so learning one word also covers every
		/// other word with the same letter-class pattern.
		/// </summary>
		public void LearnSinglePolyWord(string word)
		{
			word = getSingleFingerPrint(word);
			rData.AddData(md5(word), true);
			SerializeData();
		}
		public void LearnSingleNonPolyWord(string word)
		{
			word = getSingleFingerPrint(word);
			rData.AddData(md5(word), false);
			SerializeData();
		}
		/// <summary>
		/// Removes every copy of the word's hash from both lists.
		/// </summary>
		public void Forget(string word)
		{
			word = getSingleFingerPrint(word);
			rData.RemoveData(md5(word));
			SerializeData();
		}
		/// <summary>
		/// Identical paths are rejected. The NonPoly.txt suffix is checked first because such a
		/// name also ends in Poly.txt.
		/// </summary>
		public bool ImportLearnedData(string file1, string file2)
		{
			if (file1.Equals(file2)) return false;
			int tally = 0;
			try
			{
				if (file1.EndsWith("NonPoly.txt") && File.Exists(file1))
				{
					rData.ImportNonPolyList(file1);
					tally++;
				}
				else if (file1.EndsWith("Poly.txt") && File.Exists(file1))
				{
					rData.ImportPolyList(file1);
					tally++;
				}
				if (file2.EndsWith("NonPoly.txt") && File.Exists(file2))
				{
					rData.ImportNonPolyList(file2);
					tally++;
				}
				else if (file2.EndsWith("Poly.txt") && File.Exists(file2))
				{
					rData.ImportPolyList(file2);
					tally++;
				}
			}
			catch (Exception)
			{
				return false;
			}
			// Returns true, and saves, only when both files were imported. After a single import
			// the merged entries stay in memory unsaved until a later save, and any exception
			// returns false.
			if (tally == 2) 
			{
				SerializeData();
				return true;
			}
			return false;
		}
	}
}
