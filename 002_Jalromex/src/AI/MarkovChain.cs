using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;

// Contains the generic guts of the machine only - any specific kind of element should work with it

namespace Jalromex.AI
{
	class MarkovChainException : Exception
	{
		public MarkovChainException(string text) : base(text)
		{
		}
	}

	/// <summary>
	/// Records how often a given token apears in data
	/// For example - we train it by showing it that our training data contains the pattern "abc" 30 times, "abd" 20 times and "abe" 50 times.
	/// Then it should be able to generate a new string, abc-like and with the correct distribution of the last character.
	/// </summary>
	class OccuranceTableRow<ELEMENT> where ELEMENT : IComparable<ELEMENT>
	{
		/// <summary>
		/// Each occurrence adds a slice of weight 1, so spin odds follow the counts seen in
		/// training.
		/// </summary>
		RouletteWheel<ELEMENT> mRW;
		int mNumPatterns = 0;

		public OccuranceTableRow(WwRandom rng)
		{
			mRW = new RouletteWheel<ELEMENT>(rng);
		}

		public void Add(ELEMENT el)
		{
			mRW.AddOrGrowSlice(el, 1.0f);
			mNumPatterns++;
		}

		public ELEMENT Get()
		{
			return mRW.Spin();
		}

		public int NumPatterns
		{
			get { return mNumPatterns; }
		}

		public override string ToString()
		{
			return mRW.ToString();
		}
	}

	// A "pattern" is a list of elements
	// If we find a pattern like this in the input, we add an entry into the occurance table.
	// The pattern is our key into the dictionary, the OccuranceTableRow holds a list of all tokens

	class Pattern<ELEMENT> where ELEMENT : IComparable<ELEMENT>
	{
		List<ELEMENT> mList;

		public List<ELEMENT> List
		{
			get { return mList;}
		}

		public Pattern(List<ELEMENT> list)
		{
			mList = new List<ELEMENT>(list);
		}

		/// <summary>
		/// XOR ignores order, so permutations of the same elements hash alike. Equals still
		/// compares in order, so they stay separate keys.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 0;
			for (int i = 0; i < List.Count; i++)
			{
				if (i == 0)
				{
					hash = List[0].GetHashCode();
				}
				else
				{
					hash = hash ^ List[i].GetHashCode();
				}
			}
			return hash;
		}

		public override string ToString()
		{
			if (List.Count > 0)
			{
				String text = "<";
				for (int i = 0; i < List.Count; i++)
				{
					text += List[i].ToString();
					if (i < List.Count - 1)
					{
						text += ", ";
					}
				}
				text += ">";
				return text;
			}
			else
			{
				return "<empty>";
			}
		}

		public override bool Equals(object obj)
		{
			if (obj is Pattern<ELEMENT>)
			{
				Pattern<ELEMENT> other = (Pattern<ELEMENT>)obj;
				if (this.List.Count == other.List.Count)
				{
					for (int i = 0; i < List.Count; i++)
					{
						if (!List[i].Equals(other.List[i]))
							return false;
					}
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Calls Equals on the left operand, so a null left side throws.
		/// </summary>
		public static bool operator ==(Pattern<ELEMENT> lhs, Pattern<ELEMENT> rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(Pattern<ELEMENT> lhs, Pattern<ELEMENT> rhs)
		{
			return !lhs.Equals(rhs);
		}
	}


	//Stores all of the patterns and the tokens that follow them, 
	class OccuranceTable<ELEMENT> where ELEMENT : IComparable<ELEMENT>
	{
		Dictionary<Pattern<ELEMENT>,OccuranceTableRow<ELEMENT>> mTable;
		WwRandom mRNG;

		int mNumPatternsRecorded = 0;
		int mOrder;

		public OccuranceTable(WwRandom rng, int order)
		{
			mOrder = order;
			mRNG = rng;
			mTable = new Dictionary<Pattern<ELEMENT>, OccuranceTableRow<ELEMENT>>();
			mNumPatternsRecorded = 0;
		}

		public void RecordPattern(List<ELEMENT> pattern, ELEMENT next)
		{
			OccuranceTableRow<ELEMENT> row;

			// The list is copied into the key, so later changes to the caller's list cannot alter
			// stored keys.
			if(!mTable.TryGetValue(new Pattern<ELEMENT>(pattern), out row))
			{
				row = new OccuranceTableRow<ELEMENT>(mRNG);

				mTable.Add(new Pattern<ELEMENT>(pattern), row);
			}

			row.Add(next);
			mNumPatternsRecorded++;
		}

		/// <summary>
		/// A mismatch only triggers DebugDump. Nothing is thrown or corrected.
		/// </summary>
		public void CheckAllPatternsHaveCorrectLength()
		{
			foreach(KeyValuePair<Pattern<ELEMENT>, OccuranceTableRow<ELEMENT>> kv in mTable)
			{
				if(kv.Key.List.Count != mOrder)
				{
					DebugDump();
				}
			}
		}
		
		/// <summary>
		/// Weighted by how often each pattern was recorded. With counts 30, 20 and 50 and r = 45,
		/// the second pattern is picked. An empty table throws.
		/// </summary>
		public List<ELEMENT> PickRandomPattern()
		{
			double r = mRNG.NextDouble() * mNumPatternsRecorded;
			foreach (KeyValuePair<Pattern<ELEMENT>, OccuranceTableRow<ELEMENT>> kv in mTable)
			{
				r -= kv.Value.NumPatterns;
				if(r <= 0)
				{
					return new List<ELEMENT>(kv.Key.List);
				}
			}

			throw new MarkovChainException("Empty table?");
		}

		/// <summary>
		/// Returns false, with next set to default, when the pattern was never seen, meaning it has
		/// no known successor.
		/// </summary>
		public bool GetNextElement(List<ELEMENT> pattern, out ELEMENT next)
		{
			OccuranceTableRow<ELEMENT> row;
			
			if (mTable.TryGetValue(new Pattern<ELEMENT>(pattern), out row))
			{
				next = row.Get();
				return true;
			}
			else
			{
				next = default(ELEMENT);
				return false;
			}
		}

		public void DebugDump()
		{
			foreach (KeyValuePair<Pattern<ELEMENT>, OccuranceTableRow<ELEMENT>> kv in mTable)
			{
			}
		}
	}

	/// <summary>
	/// A Markov Chain is an 'order n' chain that stores the likelihood of a sequence of a certain length being followed by another.
	/// So if you set it's Training Pattern Length to 2, and then train with the word "hello", it would store that
	/// "he" is followed by "l", "el" is followed by "l" and "ll" is followed by "o".
	/// </summary>
	 public class MarkovChain<ELEMENT> where ELEMENT : IComparable<ELEMENT>
	{
		WwRandom mRNG;
		int mOrder;
		OccuranceTable<ELEMENT> mElementOccuranceTable;

		int Order
		{
			get { return mOrder; }
		}

		public MarkovChain(int order, WwRandom rng)
		{
			mRNG = rng;
			mOrder = order;

			Init();
		}
		public MarkovChain(int order)
		{
			mRNG = new WwRandom();
			mOrder = order;

			Init();
		}

		public void Init()
		{
			mElementOccuranceTable = new OccuranceTable<ELEMENT>(mRNG, Order);
		}

		public bool Train(ELEMENT[][] arrayOfArrays)
		{
			for (int i = 0; i < arrayOfArrays.Length; i++)
			{
				bool v = Train(new List<ELEMENT>(arrayOfArrays[i]));
			}
			return true; 
		}

		public bool Train(ELEMENT[] array)
		{
			return Train(new List<ELEMENT>(array));
		}

		/// <summary>
		/// An input needs at least Order + 1 elements to yield one pattern/next pair. Shorter
		/// inputs are ignored and return false.
		/// </summary>
		public bool Train(List<ELEMENT> inputStream)
		{
			if(inputStream.Count <= Order)
			{
				return false;
			}

			// Slides a window of Order elements. For "hello" with order 2 this gives he→l, el→l,
			// ll→o.
			for(int n = Order; n < inputStream.Count; n++)
			{
				List<ELEMENT> pattern = inputStream.GetRange(n - Order, Order);
				mElementOccuranceTable.RecordPattern(pattern, inputStream[n]);
			}

			return true;
		}

		/// <summary>
		/// Generally, the longer the element list you have, the more likely outputLength needs to be.
		/// A URL for example should be around mOrder * maximumWordLength.
		/// Because of the probability generated, too large a number will increase the likelihood of getting no full output.
		/// </summary>
		public List<ELEMENT> Generate(int outputLength)
		{
			// The seed is a full pattern, so output starts with Order elements.
			List<ELEMENT> genSequence = mElementOccuranceTable.PickRandomPattern();
			if(outputLength > Order)
			{
				int numElementsRequired = outputLength - Order;

				while (numElementsRequired > 0)
				{
					ELEMENT el;
					// The last Order elements are the lookup key. Generation stops early when that
					// key has no recorded successor, so output can be shorter than requested.
					if (mElementOccuranceTable.GetNextElement(genSequence.GetRange(genSequence.Count - Order, Order), out el))
					{
						genSequence.Add(el);
						numElementsRequired--;
					}
					else
					{
						//Ran out of options
						break;
					}
				}
			}
			else
			{
				// For lengths up to Order, the seed is trimmed. Negative lengths give an empty
				// list.
				int keep = Math.Max(outputLength, 0);
				if (genSequence.Count > keep)
					genSequence.RemoveRange(keep, genSequence.Count - keep);
				genSequence.Capacity = keep;
			}

			return genSequence;
		}

		public void DebugDump()
		{
			mElementOccuranceTable.DebugDump();
		}



		/// <summary>
		/// This is a crappy hack job because I'm lazy!
		/// </summary>
		public static void Test(string filename)
		{
			int order = 3;
			MarkovChain<string> mc = new MarkovChain<string>(order);
			String txt = "";

			string line;
			using (StreamReader sr = new StreamReader(@filename))
			{
				while ((line = sr.ReadLine()) != null)
				{
					txt += line;
					txt += " ";
				}
			}

			// Newlines were already replaced by spaces while reading, so words are split on
			// whitespace only.
			string[] delims = new string[] {" ", "\t", "\r"};
			string[] words = txt.Split(delims, StringSplitOptions.RemoveEmptyEntries);
			List<String> texts = new List<string>(words);

			mc.Train(texts);

			List<string> generated = mc.Generate(100);
			String outText = "";

			foreach (String g in generated)
			{
				outText += g;
				outText += " ";
			}
		}

	}
}
