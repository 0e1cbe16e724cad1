/*
 * Keeps a bag of values in a list and returns one chosen uniformly at random. PeekCard leaves the
 * chosen value in place and TakeCard removes it. Each copy is a separate entry, so a value's
 * chance grows with its copy count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalromex.AI
{
    public class RandomDeck<T>
    {
        private class RandomCard
        {
            private T mValue;

            public T Value
            {
                get
                {
                    return mValue;
                }
            }

            public RandomCard(T value)
            {
                mValue = value;
            }
        }

        private Random mRandom;

        private List<RandomCard> mCards;


        public int Count
        {
            get
            {
                return mCards.Count;
            }
        }

        public RandomDeck()
        {
            mRandom = new Random();
            Init();
        }

        /// <summary>
        /// A shared or seeded Random lets callers reproduce or coordinate draws; the default
        /// constructor makes its own.
        /// </summary>
        public RandomDeck(Random rng)
        {
            mRandom = rng;
            Init();
        }


        public void Init()
        {
            mCards = new List<RandomCard>();
        }

        public void AddCard(T value)
        {
            AddCard(value, 1);
        }

        /// <summary>
        /// Zero or negative copies add nothing. Example: three copies of A and one of B give A a 3
        /// in 4 chance per draw.
        /// </summary>
        public void AddCard(T value, int copies)
        {
            for (int i = 0; i < copies; i++)
            {
                mCards.Add(new RandomCard(value));
            }
        }

        public T PeekCard()
        {
            return GetRandomCard(false);
        }

        public T TakeCard()
        {
            return GetRandomCard(true);
        }

        private T GetRandomCard(bool remove)
        {

            // Next(Count) yields 0..Count-1. On an empty deck it yields 0 and the indexer then
            // throws, so callers must check Count first.
            int bet = mRandom.Next(mCards.Count);
            RandomCard card = mCards[bet];

            if (remove)
            {
                mCards.RemoveAt(bet);
            }

            return card.Value;
        }

    }
}
